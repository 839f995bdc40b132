/*
 * On death, awards a score, picks one packet by weighted chance, and drops that packet's count
 * copies of its object. Awake sums every packet chance so each chance can be normalised. OnDeath
 * adds up the normalised shares until they reach the roll. Each copy goes to the next TargetMarker
 * point, taken from the end of the list, and then to random walkable points between minRadius and
 * maxRadius.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomChest : OnDeathBase
{
	[GameVar(description = "Maximális sugár amin belül leteheti az itemeket(m)")]
	public DetatchedSerialization.DetachableFloat maxRadius = 3f;
	[GameVar(description = "Minimális sugár amin belül leteheti az itemeket (m)")]
	public float minRadius = 1f;
	[GameVar(useDefault = false)]
	public float playerScore = 100;
	private const int PlacementTries = 100;

	private TargetMarker tm;
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, minRadius);
		
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, this.maxRadius);
	}
	
	void Awake()
	{
		// This runs in Awake, so totalChance is ready before OnDeath. Packets added later are not
		// counted.
		totalChance = 0;
		for (int i = 0; i < packets.Count; i++)
		{
			totalChance += packets[i].chance;
		}
	}
	
	private void Start()
	{
		tm = GetComponent<TargetMarker>();
	}
	
	[System.Serializable]
	public class Packet
	{
		public GameObject obj;
		public int count = 1;
		public float chance;
	}
	
	private float totalChance;
	
	public List<Packet> packets;
	
	
	public void OnDeath()
	{
		ShmUtils.Singleton<RewardManager>.Instance.AddReward(this.playerScore, RewardManager.ScoreType.pickupScore);

		int tmCount = 0;
		
		if (tm)
		{
			tmCount = tm.targets.Count;
		}

        Vector2 localPos = TileBase.WorldToLocal(transform.position);
		
		Packet p = null;
		
		float roll = UnityEngine.Random.value;
		float totalRoll = 0;
		for (int i = 0; i < packets.Count; i++)
		{
			p = packets[i];
			// Chances act as relative weights. Weights 1 and 3 give running totals 0.25 and 1.0,
			// so a roll of 0.3 picks the second packet. If rounding leaves the final total below
			// the roll, the loop ends with p on the last packet.
			totalRoll += p.chance / totalChance;
			
			if (roll <= totalRoll) break;
		}
		
		GameObject toSpawn = p.obj;
		
		// The replacement check is done once, for the chosen packet.
		CollectableReplace replace = toSpawn.GetComponent<CollectableReplace>();
		if (replace && replace.ShouldBeReplaced())
		{
			toSpawn = replace.switchTo;
		}
		
		// Unlike Chest, every copy is dropped in the same frame with no delay.
		for (int j = 0; j < p.count; j++)
		{
			Vector2 target = localPos;

			// Without a TargetMarker, tmCount stays zero and every copy takes a random point.
			if (tmCount > 0)
			{
				target = tm.targets[tmCount - 1];
				tmCount--;
			}
			else 
			{
				target = NTDSettings.GetRandomWalkablePointInRadius(localPos, minRadius, maxRadius);
			}
			
			// Shot prefabs are fired along the Trajectory, and other objects are spawned from the
			// pool with a OneTimeTrajectory.
			if (toSpawn.GetComponent<Shot>())
			{
				Shot.Fire(localPos, target, 
				          toSpawn.GetComponent<Shot>(),
				          GetComponent<Trajectory>().GetTrajectoryPositions(target),
				          null,
				          false,
				          1);
			}
			else 
			{
                GameObject go = ShmPool.Spawn(toSpawn, localPos, Quaternion.identity);
				OneTimeTrajectory ott = go.AddComponent<OneTimeTrajectory>();
				ott.trajectory = GetComponent<Trajectory>().GetTrajectoryPositions(target);
			}
		}
	}
}
