/*
 * Drains enemies with lightning. MineGold finds hitables of the MineGoldableTeam within radius and
 * line of sight, and starts one HandleTarget coroutine each. Each coroutine draws a bolt, deals
 * damage every frame until either side dies, and may spawn an object where the target died.
 */
using UnityEngine;
using System.Collections;

public class MineGolder : MonoBehaviour {

	public Damager dpsDamager;
	public GameObject spawnOnDeath;
	public GameObject lightning;
	[GameVar(true, "Milyen sugárban támadja az ellenségeket")]	
	public float radius = 5;
	public float lightningHeight = 0.5f;

	private void OnDrawGizmosSelected() {
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, radius);
		Gizmos.color = Color.white;
	}

	private void MineGold(float enemyCount)
	{
		Vector2 mypos = TileBase.WorldToLocal (transform.position);
		var myHitable = GetComponent<Hitable> ();
		var hitables = Hitable.FindHitablesInLineOfSight (mypos, radius, Hitable.MineGoldableTeam, myHitable, mypos);
		
		// The float cap lets fractions round up; for example, enemyCount 2.5 with four targets
		// runs i = 0, 1, 2, giving three bolts.
		for (int i = 0; i < Mathf.Min (hitables.Count, enemyCount); ++i)
		{
			StartCoroutine(HandleTarget(hitables[i]));
		}	

		Hitable.AddListToPool (hitables);
	}

	private IEnumerator HandleTarget (Hitable target)
	{
		var myHitable = GetComponent<Hitable> ();

		var bolt = LightningBolt.CreateLightningBolt(lightning, myHitable.lastPos, target.lastPos, lightningHeight, lightningHeight);
		var lr = bolt.GetComponent<LineRenderer>();

		// Damage starts one frame after the bolt appears.
		yield return null;

		var curDmg = ZalvovexObjectPool<Damager>.Get ();
		curDmg.damageType = dpsDamager.damageType;

		while (!target.IsDead() && !myHitable.IsDead())
		{
			lr.SetPosition(0, TileBase.LocalToWorldHeightMapped(myHitable.lastPos, lightningHeight));
			lr.SetPosition(1, TileBase.LocalToWorldHeightMapped(target.lastPos, lightningHeight));

			// Scaling by frame time makes damage a per-second rate; for example, damage 10 at 0.02
			// s per frame deals 0.2 per frame.
			curDmg.damage = dpsDamager.damage * ZalvovexTime.deltaTime;

			target.GotHit(curDmg);
			yield return null;
		}
		ZalvovexObjectPool<Damager>.Put (curDmg);

		ZalvovexPool.Despawn (bolt);

		// The spawn happens only if the target died, not if this object died first.
		if (spawnOnDeath && target.IsDead())
		{
			ZalvovexPool.Spawn(spawnOnDeath, TileBase.LocalToWorldHeightMapped(target.lastPos), Quaternion.identity);
		}
	}
}
