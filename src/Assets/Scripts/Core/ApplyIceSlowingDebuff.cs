/*
 * In OnDeath, runs an area query around this object with Hitable.AOETeam as the team argument, and
 * Collect is called back for each Hitable found. If a Hitable lets ice break fire and has an
 * enabled fire debuff, that debuff is removed. Otherwise the Hitable gets this component's ice
 * slowing debuff, or has it restarted.
 */
using UnityEngine;

public class ApplyIceSlowingDebuff : OnDeathBase, QuadTree.Collector 
{
	[GameVar( description = "Milyen közel lévő egységekre hat (m)" )]
	public float radius = 1f;
	[GameVar(useDefault = false)]
	public bool scaleWithImpactRadius = true;
	[GameVar( description = "Hány mp-ig tart a debuff" )]
	public float duration = 1f;
	[GameVar( description = "Hányszorosa lesz a mozgási sebesség az eredetinek" )]
	public float speedRatio = 0.5f;
	public Color colorMultiplier = Color.white;

	public void Collect(QuadTree.QuadTreeElement elem) 
	{
		Hitable h = elem as Hitable;
		
		// A target like this only loses its fire debuff and is not slowed by this hit.
		if (h.iceBreaksFire && h.fireDebuff && h.fireDebuff.enabled)
		{
			h.fireDebuff.Remove();
		}
		else 
		{
	
			IceSlowingDebuff d = h.iceSlowingDebuff;
			// The debuff component is added once per object and cached on the Hitable, so later
			// hits reuse and restart it.
			if (d == null)
			{
				d = h.gameObject.AddComponent<IceSlowingDebuff>();
				h.iceSlowingDebuff = d;
			}
	
			d.duration = this.duration;
			d.speedRatio = this.speedRatio;
			d.colorMultiplier = this.colorMultiplier;
			// The settings are copied before Reset, so the restart uses this source's duration,
			// ratio and colour.
			d.Reset();
		}
	}
	
	private void OnDeath()
	{
		// The radius is multiplied by the Shot's impactRadius only when scaleWithImpactRadius is
		// set. For example, radius 1 with impactRadius 2.5 queries 2.5.
		Hitable.ApplyCollector(
			TileBase.WorldToLocal(transform.position),
			this.radius * (scaleWithImpactRadius ? this.GetComponent<Shot>().impactRadius : 1f),
			Hitable.AOETeam, this, GetComponent<Hitable>());
	}
}
