/*
 * Burns a Hitable: Reset arms it with the damager's total damage and attaches a pooled effect, and
 * each timed rare update deals damageRate times dt until that total is spent, then removes itself.
 * A player with FireResistance of 100 or more is cleared at once.
 */
using UnityEngine;

public class FireDebuff : RareUpdateable
{
	public GameObject effectPrefab;
	GameObject effect;
	
	float damageLeft;
	public Damager damager;
	public float damageRate;
	
	bool isPlayer = false;
	
	public void Reset()
	{
		damageLeft = damager.damage;
		
		enabled = true;
		
		// Spawned only when no effect is attached, so repeated Reset calls refill damageLeft
		// without stacking effects; it is parented to the Hitable's fireTarget when one is set.
		if(effect == null)
		{
			effect = ZalvovexPool.Spawn(effectPrefab);
			effect.transform.parent = transform;
			
			if(GetComponent<Hitable>().fireTarget)
			{
				effect.transform.parent = GetComponent<Hitable>().fireTarget;	
			}
			
			effect.transform.localPosition = Vector3.zero;
		}
		
		isPlayer = hitable == PlayerMover.GetPlayerHitable();
		
		if(isPlayer && ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource("FireResistance") >= 100)
		{
			Remove();
		}
	}
	
	void OnDeath()
	{
		Remove();
	}
	
	public void Remove()
	{
		ZalvovexPool.Despawn(effect);
		effect = null;
		
		enabled = false;
	}

	protected override void RareTimedUpdate (float dt)
	{
		if(!ZalvovexTime.paused)
		{
			if(damageLeft > 0)
			{
				if(isPlayer && ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource("FireResistance") >= 100)
				{
					Remove();
				}
				else
				{
					// Each tick sends its share through a pooled Damager, so a rate of 10 with dt
					// 0.2 deals 2.
					float damageThisFrame = damageRate * dt;
					Damager d = ZalvovexObjectPool<Damager>.Get();
					d.damage = damageThisFrame;
					d.damageType = damager.damageType;
					hitable.GotHit(d);
					ZalvovexObjectPool<Damager>.Put(d);
					damageLeft -= damageThisFrame;
				}
			}
			else
			{
				Remove();
			}
		}
	}
}
