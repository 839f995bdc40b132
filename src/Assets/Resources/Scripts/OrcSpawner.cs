/*
 * Spawns pooled orcs at a fixed interval and gives each one a random target from this object's
 * TargetMarker, jittered within targetRadius. All spawners share one static list of spawned orcs,
 * which caps the total at TileBase's maxOrcCount. With triggeredByPlayer set, only the spawner the
 * player most recently came near (in range and in line of sight) spawns, because lastTouched is a
 * single static shared by every spawner. Both statics are reset when a level loads.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(TargetMarker))]
public class OrcSpawner : RareUpdateable 
{
	[GameVar(true, "Hány másodpercenként spawnol egy orkot")]
	public DetatchedSerialization.DetachableFloat interval = 3.0f;
	
	private float lastSpawn;
	
	public Orc orcToSpawn;

	public DetatchedSerialization.DetachedBool triggeredByPlayer = true;
	public float triggerRadius = 1.5f;

	static OrcSpawner lastTouched = null;

	static ZalvovexList<Orc> spawnedOrcs = new ZalvovexList<Orc>();

	/// <summary>
	/// Prunes destroyed, disabled, inactive or dead orcs before counting, so the count covers only
	/// live orcs from every spawner.
	/// </summary>
	public static int orcCount
	{
		get
		{
			spawnedOrcs.RemoveAll(o => !o || o.enabled == false || o.gameObject.activeSelf == false || o.hitable.IsDead());
			return spawnedOrcs.Count;
		}
	}

	void OnLevelWasLoaded(int level)
	{
		spawnedOrcs.Clear();
		lastTouched = null;
	}

	void Start() 
	{
		lastSpawn = ZalvovexTime.time;
	}

	override protected void OnDisable()
	{
		base.OnDisable();
	}

	protected override void RareUpdate()
	{
		if (!triggeredByPlayer || lastTouched == this)
		{
			// Example: with interval 3 and lastSpawn 10, a spawn is allowed once time passes 13,
			// provided fewer than maxOrcCount orcs are alive.
			if (orcCount < ZalvovexUtils.Singleton<TileBase>.Instance.maxOrcCount && lastSpawn + interval < ZalvovexTime.time)
			{
				TargetMarker targetMarker = GetComponent<TargetMarker>();

				if (targetMarker.targets.Count > 0)
				{				
					Vector2 orcTarget = targetMarker.GetRandomTarget();
					
					// Converting to local and back places the orc at this spawner's position at
					// height 0.
					Orc myOrc = ZalvovexPool.Spawn(orcToSpawn.gameObject, TileBase.LocalToWorld(TileBase.WorldToLocal(transform.position), 0.0f), Quaternion.identity).GetComponent<Orc>();
					// Gives the orc a new list rather than adding to whatever list the pooled
					// instance already holds.
					myOrc.GetComponent<TargetMarker>().targets = new List<Vector2>();
					myOrc.GetComponent<TargetMarker>().AddTarget(orcTarget + Random.insideUnitCircle * targetMarker.targetRadius);

					spawnedOrcs.Add(myOrc);
				}

				// Reset even when there are no targets, so the next attempt waits another full
				// interval.
				lastSpawn = ZalvovexTime.time;
			}
		}

		// The player trigger test only runs in Normal update mode.
		if (currentUpdateMode == UpdateMode.Normal)
		{
			if (triggeredByPlayer && lastTouched != this)
			{
				Vector2 pos = TileBase.WorldToLocal(cachedTransform.position);
				Vector2 playerPos = PlayerMover.cachedPlayerLastPos;

				if (ZalvovexMath.CircleContainsPoint(pos, triggerRadius, playerPos) && NTDSettings.IsInLineOfSightNoCollider(pos, playerPos, false, true))
				{
					lastTouched = this;
				}
			}
		}
	}

	void OnDrawGizmos()
	{
		Color old = Gizmos.color;
		Gizmos.color = Color.red;
		Gizmos.DrawCube(transform.position, Vector3.one * 0.2f);
		Gizmos.color = old;
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(transform.position, triggerRadius);
	}
}
