/*
 * On death, calls Hitable.GlobalHit with this damager for all teams around this object. The radius
 * is scaled by the Shot's impactRadius when scaleWithImpactRadius is set.
 */
using UnityEngine;

public class DamageInRadius : OnDeathBase 
{
	[GameVar( description = "Hány méterre lévő ellenségeket sebzi" )]
	public float radius = 1f;
	[GameVar(useDefault = false)]
	public bool scaleWithImpactRadius;
	public Damager damager;

	private void OnDeath()
	{
		Hitable.GlobalHit(TileBase.WorldToLocal(transform.position), this.radius * (scaleWithImpactRadius ? this.GetComponent<Shot>().impactRadius : 1f), this.damager, Hitable.AllTeams, GetComponent<Hitable>());
	}
}
