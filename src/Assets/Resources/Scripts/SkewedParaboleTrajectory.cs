/*
 * Builds a pooled list of segmentsCount + 1 points. The points run in a straight line from this
 * object's position, raised by startYOffset, to the end point, with a quadratic height offset
 * added. The arc height scales with the shot distance relative to targetDistance, and the caller
 * receives the list.
 */
using UnityEngine;

public class SkewedParaboleTrajectory : Trajectory
{
	public float maxHeight;
	public float targetDistance;

	public override ZalvovexList<Vector3> GetTrajectoryPositions(Vector2 end)
	{
		ZalvovexList<Vector3> trajectory = ZalvovexObjectPool<ZalvovexList<Vector3>>.Get();

		Vector3 start = transform.position + Vector3.up * startYOffset;
		Vector3 dEnd;

		if (!useHeightMap)
		{
			dEnd = TileBase.LocalToWorld(end, 0.0f);
		}
		else
		{
			dEnd = TileBase.LocalToWorldHeightMapped(end, 0.0f, true);
		}



		float heightOffset = maxHeight;
		float dist = (dEnd - start).magnitude;
		// Example: maxHeight 2, targetDistance 10 and a 5 m shot give a heightOffset of 1. A
		// targetDistance of 0 keeps maxHeight at every distance.
		if (targetDistance != 0.0f)
		{
			heightOffset = maxHeight * (dist / targetDistance);
		}

		float verticalSpeed = heightOffset;
		float verticalPosition = 0.0f;
		
		// Example: a heightOffset of 1 over 5 m gives a gravity of -0.04.
		float gravity = -heightOffset / ZalvovexMath.Sqr(dist);
		
		int segmentsCount = ZalvovexUtils.Singleton<NTDSettings>.Instance.towerSettings.trajectorySegmentsCount;
		float invSegmentsCount = 1.0f / segmentsCount;
		
		for (int i = 0; i <= segmentsCount; ++i)
		{
			float iRatio = i * invSegmentsCount;
			// Runs from -dist at the first sample, through 0 at the middle, to +dist at the last.
			float dIter = (iRatio * 2.0f - 1.0f) * dist;
			
			float yPositionOffset = ZalvovexMath.EvaluateQuadratic(gravity, verticalPosition, verticalSpeed, dIter);
			
			float x = Mathf.Lerp(start.x, dEnd.x, iRatio);
			float y = Mathf.Lerp(start.y, dEnd.y, iRatio);
			float z = Mathf.Lerp(start.z, dEnd.z, iRatio);
			
			Vector3 pos = new Vector3(x, y + yPositionOffset, z);
			trajectory.Add(pos);
		}

		return trajectory;
	}

}
