/*
 * Builds a straight path from the object, raised by startYOffset, to the world point for the given
 * tile position, optionally height-mapped, in a pooled list. With pointCount 1 the loop yields
 * just two points, at ratio 0 (start) and 1 (end).
 */
using UnityEngine;

public class LinearTrajectory: Trajectory {
	public override ZalvovexList<Vector3> GetTrajectoryPositions(Vector2 end) {

		ZalvovexList<Vector3> result = ShmObjectPool<ZalvovexList<Vector3>>.Get();

		Vector3 actualStart = transform.position+Vector3.up*startYOffset;
		Vector3 actualEnd;
		if(!useHeightMap) {
			actualEnd = TileBase.LocalToWorld(end, 0);
		} else {
			actualEnd = TileBase.LocalToWorldHeightMapped(end, 0, false);
		}

		int pointCount = 1;
		for(int i = 0; i <= pointCount; ++i) {
			float ratio = i*(1.0f/pointCount);

			float x = Mathf.Lerp(actualStart.x, actualEnd.x, ratio);
			float y = Mathf.Lerp(actualStart.y, actualEnd.y, ratio);
			float z = Mathf.Lerp(actualStart.z, actualEnd.z, ratio);

			Vector3 myPos = new Vector3(x, y, z);

			result.Add(myPos);
		}

		return result;
	}
}
