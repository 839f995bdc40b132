/*
 * Gathers orcs around this point and, once enough of them stand within the radius, hands each of
 * them this point's own TargetMarker targets. Every rare update rebuilds the orc list through a
 * quad tree query on the orc team, passing this object as the collector so that Collect receives
 * each element found. Orcs under Orcontrolable control, or sent within the last removeFromSentTime
 * seconds, are skipped. While the count is still short, the orcs found have their targets cleared,
 * so they wait at the point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(TargetMarker))]
public class OrcRallyPoint : RareUpdateable, QuadTree.Collector
{
	[GameVar(true, "Milyen sugárban találja meg az orkokat")]
	public float radius = 2;
	[GameVar(true, "Hány ork jelenlétére vár")]
	public DetatchedSerialization.DetachableInt numOrcs = 1;

	/// <summary>
	/// Rebuilt on each RareUpdate by Collect and only read during that same update.
	/// </summary>
	ZalvovexList<Orc> orcs = new ZalvovexList<Orc>();
	/// <summary>
	/// Orcs sent onward recently. ManageSent keeps each one here for removeFromSentTime seconds, so
	/// its fresh targets are not cleared again while it is still inside the radius.
	/// </summary>
	HashSet<Orc> sentOrcs = new HashSet<Orc>();

	[GameVar(false, "")]
	public float removeFromSentTime = 2;

	public void Collect(QuadTree.QuadTreeElement elem)
	{
		Hitable hitable = elem as Hitable;
		Orc orc = hitable.GetComponent<Orc>();
		if (orc)
		{
			Orcontrolable orcontrolable = orc.GetComponent<Orcontrolable>();

			bool notOrcontrolled = !orcontrolable || !orcontrolable.IsOrcontroling();

			if (notOrcontrolled)
			{
				if (!sentOrcs.Contains(orc))
				{
					orcs.Add(orc);
				}
			}
		}
	}

	IEnumerator ManageSent(Orc orc)
	{
		sentOrcs.Add(orc);
		yield return new WaitForSeconds(removeFromSentTime);
		sentOrcs.Remove(orc);
	}

	protected override void RareUpdate() 
	{
		orcs.Clear();

		Hitable.ApplyCollector(TileBase.WorldToLocal(transform.position), radius, (int)HitableTeam.Orc, this, null);

		for (int i = 0; i < orcs.Count; ++i)
		{
			Orc orc = orcs[i];

			TargetMarker targetMarker = orc.GetComponent<TargetMarker>();
			// Cleared for every collected orc, even when the count is short, which holds them in
			// place. Example: with numOrcs 3 and two orcs present, both are left without targets;
			// a third arrival sends all three.
			targetMarker.targets.Clear();

			if (orcs.Count >= numOrcs)
			{
				targetMarker.targets.AddRange(GetComponent<TargetMarker>().targets);
				StartCoroutine(ManageSent(orc));
			}
		}
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(transform.position, radius);
	}

	void OnDrawGizmos()
	{
		Color old = Gizmos.color;
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(transform.position, 1.0f);
		Gizmos.color = old;
	}
}
