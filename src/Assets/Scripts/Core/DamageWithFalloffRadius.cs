/*
 * On death, deals the damager's full damage near the centre and linearly less toward the outer
 * radius. Start fixes both radii, scaled by the Shot's impactRadius if asked. OnDeath stores the
 * centre and starts the area query. Collect, called for each Hitable found, measures from that
 * stored centre.
 */
using UnityEngine;

public class DamageWithFalloffRadius : OnDeathBase, QuadTree.Collector
{
	[GameVar( description = "Hány méterre lévő ellenségeket sebzi" )]
	public float radius = 1f;
	[GameVar( description = "Hány méterre lévő ellenségeket sebzi teljes sebzéssel" )]
	public float fullDamageRadius = 0.5f;
	[GameVar(useDefault = false)]
	public bool scaleWithImpactRadius;
	public Damager damager;

	private Vector2 pos;
	private float fullDamageTotalRadius;
	private float totalRadius;

	private void Start()
	{
		this.totalRadius = this.radius * (scaleWithImpactRadius ? this.GetComponent<Shot>().impactRadius : 1f);
		this.fullDamageTotalRadius = this.fullDamageRadius * (scaleWithImpactRadius ? this.GetComponent<Shot>().impactRadius : 1f);
	}

    private void OnDeath()
    {
        this.pos = TileBase.WorldToLocal(transform.position);

        Hitable.ApplyCollector(this.pos, this.totalRadius, Hitable.AllTeams, this, GetComponent<Hitable>());
	}
	
	public void Collect(QuadTree.QuadTreeElement element)
	{
		Hitable h = element as Hitable;

        float distance = (h.lastPos - this.pos).magnitude;
		
		// Targets inside the inner radius receive the original damager unchanged.
		if (distance <= this.fullDamageTotalRadius)
		{
			h.GotHit(this.damager);
			return;
		}

        // This is a linear falloff between the two radii. With 0.5 and 1, a target at 0.75 gets a
        // ratio of 0.5 and so half damage.
        float damageRatio = (distance - this.fullDamageTotalRadius) / (this.totalRadius - this.fullDamageTotalRadius);
		
		// Reduced hits use a pooled Damager that carries only damage and damageType, and it is
		// returned to the pool after GotHit.
		Damager dmgCopy = ShmObjectPool<Damager>.Get();
		dmgCopy.damage = damager.damage * (1 - damageRatio);
		dmgCopy.damageType = damager.damageType;
		h.GotHit(dmgCopy);
		ShmObjectPool<Damager>.Put(dmgCopy);
	}
}
