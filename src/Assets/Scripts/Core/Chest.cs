/*
 * On death, awards the chest's score and then spawns its loot one item at a time, with a delay
 * between items. Start builds a list of (prefab, count) pairs for gold and keys once and sums
 * their counts. DropCoroutine walks that list. Each item lands on a TargetMarker point while any
 * remain and dropOnlyInRadius is off; otherwise it lands on a random walkable point between
 * minRadius and maxRadius. Start has to run before OnDeath, because the coroutine reads the list
 * and the marker that Start fills.
 */
using UnityEngine;
using System.Collections;

public class Chest : OnDeathBase
{
	[GameVar(description = "Maximális sugár amin belül leteheti az itemeket(m)")]
	public DetatchedSerialization.DetachableFloat maxRadius = 3f;
	[GameVar(description = "Minimális sugár amin belül leteheti az itemeket (m)")]
	public float minRadius = 1f;
	[GameVar(useDefault = false)]
	public float playerScore = 100;
	private const int PlacementTries = 100;
	
	
	public GameObject gold;
	[GameVar(description = "Minimum hány arany objektumot dobjon")]
	public DetatchedSerialization.DetachableInt goldMinDrops = 3;
	[GameVar(description = "Maximum hány arany objektumot dobjon")]
	public DetatchedSerialization.DetachableInt goldMaxDrops = 5;
	
	public GameObject key;
	public DetatchedSerialization.DetachedInt keyDrops = 0;
	
	[GameVar]
	public float delayBetweenDrops = 0.05f;
	
	public bool dropOnlyInRadius = false;
	
	
	/// <summary>
	/// Pairs a prefab with the number of copies of it to drop.
	/// </summary>
	struct DropInfoCount
	{
		public GameObject go;
		public int count;
		
		public DropInfoCount(GameObject obj, int c)
		{
			go = obj;
			count = c;
		}
	}
	
	private ZalvovexList<DropInfoCount> dropCounts;
	/// <summary>
	/// The sum of every count in dropCounts, filled in Start.
	/// </summary>
	private int totalDrops;
	
	private TargetMarker tm;
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, minRadius);
		
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, this.maxRadius);
	}
	
	private void Start()
	{
		// The list is built only once, so a later Start keeps the gold count already rolled.
		if (dropCounts == null)
		{
			dropCounts = new ZalvovexList<DropInfoCount>();
			
			// Random.Range on ints excludes the upper bound, hence the +1. Min 3 and max 5 rolls
			// 3, 4 or 5 gold. No gold is added when min exceeds max or max is not positive.
			if (goldMinDrops <= goldMaxDrops && goldMaxDrops > 0)	
			{
				dropCounts.Add(new DropInfoCount(gold, Random.Range(goldMinDrops, goldMaxDrops + 1)));
			}
			
			if (keyDrops > 0)
			{
				dropCounts.Add(new DropInfoCount(key, keyDrops));
			}
			
			totalDrops = 0;
			for (int i = 0; i < dropCounts.Count; i++)
			{
				totalDrops += dropCounts[i].count;
			}
		}
		
		tm = GetComponent<TargetMarker>();
	}

	
	IEnumerator DropCoroutine()
	{
		PreciseTimer pt = new PreciseTimer(this, false);
		int tmCount = 0;
		
		if (tm && !dropOnlyInRadius)
		{
			// Marker points are consumed from the end of the list, one per item, across all
			// entries.
			tmCount = tm.targets.Count;
		}

        Vector2 position = TileBase.WorldToLocal(this.transform.position);
		
		for (int i = 0; i < dropCounts.Count; i++)
		{		
			GameObject toSpawn = dropCounts[i].go; 
			
			// A CollectableReplace on the prefab may swap it for its switchTo object. This is
			// checked once per entry, not once per copy.
			CollectableReplace replace = toSpawn.GetComponent<CollectableReplace>();
			if (replace && replace.ShouldBeReplaced())
			{
				toSpawn = replace.switchTo;
			}
			
			for (int j = 0; j < dropCounts[i].count; j++)
			{
				// The delay comes before each item, so the first item also waits
				// delayBetweenDrops.
				yield return pt.WaitForSeconds(delayBetweenDrops);
				
				Vector2 target = position;
				
				if (tmCount > 0 && !dropOnlyInRadius)
				{
					target = tm.targets[tmCount - 1];
					tmCount--;
				}
				else 
				{
					target = NTDSettings.GetRandomWalkablePointInRadius(position, minRadius, maxRadius);
                }
                
                // Prefabs with a Shot are launched through Shot.Fire along this object's
                // Trajectory toward the target. Anything else is spawned from the pool and moved
                // by a OneTimeTrajectory.
                if (toSpawn.GetComponent<Shot>())
				{
					Shot.Fire(position, target, 
							toSpawn.GetComponent<Shot>(),
							GetComponent<Trajectory>().GetTrajectoryPositions(target),
							null,
							false,
							1);
				}
				else 
				{
					GameObject go = ShmPool.Spawn(toSpawn, position, Quaternion.identity);
					OneTimeTrajectory ott = go.AddComponent<OneTimeTrajectory>();
					ott.trajectory = GetComponent<Trajectory>().GetTrajectoryPositions(target);
				}
			}
		}
	}
	
	public void OnDeath()
	{
		// The score is granted at once, before any item appears.
		ShmUtils.Singleton<RewardManager>.Instance.AddReward(this.playerScore, RewardManager.ScoreType.pickupScore);

		StartCoroutine(DropCoroutine());
	}
}
