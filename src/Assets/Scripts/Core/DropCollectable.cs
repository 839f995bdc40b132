/*
 * On death, rolls once and may spawn one collectable from a weighted list. Each entry's chance
 * takes the next slice after those before it. The first slice holding the roll wins, and a roll
 * past all slices drops nothing. The drop lands at a random nearby point, falling back to the
 * object's own spot when that point or the height step to it is not walkable.
 */
using UnityEngine;
using System.Collections.Generic;

public class DropCollectable : OnDeathBase
{
	[System.Serializable]
	public class DropableData
	{
		public GameObject collectable;
		
		public float chance;
	}
	
	public List<DropableData> drops; 
	public float randomDropRadius = 0.5f;
	public bool createTrajectory = false;
	
	public void OnDeath()
	{
		float dropRoll = UnityEngine.Random.value;
		
		float crtPos = 0;
		
		foreach (DropableData elem in drops)
		{
			// Example: chances 0.2 and 0.3 give slices 0 to 0.2 and 0.2 to 0.5. A roll of 0.35
			// picks the second entry, and a roll of 0.7 drops nothing.
			if (dropRoll < elem.chance + crtPos && dropRoll > crtPos)
			{
				Vector2 dropPos = TileBase.WorldToLocal(transform.position) + UnityEngine.Random.insideUnitCircle * randomDropRadius;
				
				Vector2 originalDropPos = TileBase.WorldToLocal(transform.position);
				
				// Walkability is tested with the player's radius from NTDSettings.
				if (!NTDSettings.IsPointWalkable(dropPos, ShmUtils.Singleton<NTDSettings>.Instance.playerSettings.playerRadius, true) ||
					!NTDSettings.IsHeightDiffWalkable(originalDropPos, dropPos, true, false))
				{
					dropPos = originalDropPos;
				}

				GameObject toSpawn = elem.collectable;
				
				CollectableReplace replace = toSpawn.GetComponent<CollectableReplace>();
				if (replace && replace.ShouldBeReplaced())
				{
					toSpawn = replace.switchTo;
				}
				
				GameObject spawned = ShmPool.Spawn(toSpawn, 
                                                                TileBase.LocalToWorldHeightMapped(dropPos, 0, false), 
                                                                Quaternion.identity);

				// A trajectory is added only when createTrajectory is set and this object has a
				// Trajectory.
				if (createTrajectory && GetComponent<Trajectory>())
				{
					OneTimeTrajectory ott = spawned.AddComponent<OneTimeTrajectory>();
					ott.trajectory = GetComponent<Trajectory>().GetTrajectoryPositions(dropPos);
				}
				
				// At most one item is dropped per death.
				return;
			}
			
			crtPos += elem.chance;
		}
	}
}
