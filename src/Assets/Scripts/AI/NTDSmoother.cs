using UnityEngine;
using System.Collections.Generic;

public class NTDSmoother {
	/// <summary>
	/// Rewrites the path in place in four passes: drop skippable middle points, push corners off
	/// walls, jitter turns, then replace each corner with arc points. The first and last points are
	/// always kept.
	/// </summary>
	public static void SmoothPath(List<Vector2> path) {
		// With fewer than two points there is no segment to smooth, so the list is left untouched.
		if (path.Count < 2)
			return;

		bool nothingRemoved;
		// Restarts after every removal because RemoveAt shifts the indices. It stops after one
		// full pass removes nothing, so the cost can grow quadratically with path length.
		do {
			nothingRemoved = true;

			// first and last one should always be preserved, only check for middle points
			for (var i = 1; i < path.Count - 1; i++) {
				var prev = path[i - 1];
				var next = path[i + 1];
				// A middle point is dropped only when its predecessor is walkable and can see the
				// following point directly.
				if (NTDSettings.IsPointWalkable(prev, 0.01f, false) && NTDSettings.IsInLineOfSightNoCollider(prev, next, false, false)) {
					path.RemoveAt(i);
					nothingRemoved = false;
					break; // we changed the list, restart the loop!
				}
			}
		} while (!nothingRemoved);	// we can smooth all points!

		float colliderSizeX = ZalvovexUtils.Singleton<NTDSettings>.Instance.seekerSettings.randomWallOffset;

		float addWallOffset = ZalvovexUtils.Singleton<NTDSettings>.Instance.seekerSettings.addWallOffset;

		for (int i = 1; i < path.Count - 1; i++) {
			var center = path[i];
			var prev = path[i - 1];
			// Sweeps a capsule of radius randomWallOffset from prev to center against layer mask
			// 1, which is layer 0 only.
			if (Physics.CapsuleCast(TileBase.LocalToWorld(prev), TileBase.LocalToWorld(center), colliderSizeX,
					TileBase.LocalToWorld(center) - TileBase.LocalToWorld(prev), (TileBase.LocalToWorld(center) - TileBase.LocalToWorld(prev)).magnitude, 1)) {
				// capsule cast hit with a wall
				var next = path[i + 1];

				// enchancing capsule cast with a nearest line point + offset vector
				// the offset vector (dir)  is equal with the plane normal line between {prev - next}, that touch the {center}
				var normalLine = (Vector2)ZalvovexMath.NearestPoint(prev, next, center);
				var dir = (center - normalLine).normalized;
				// Moves the corner away from the prev–next line by a random 0..colliderSizeX plus
				// addWallOffset. If center lies on that line, dir is zero and the point does not
				// move.
				center = center + dir * (colliderSizeX * Random.value + addWallOffset);
				// The moved point is kept only if it is walkable at the capsule radius. Otherwise
				// the original corner stays.
				if (NTDSettings.IsPointWalkable(center, colliderSizeX, false)) {
					path[i] = center;
				}
			}
		}

		float randomTurnOffset = ZalvovexUtils.Singleton<NTDSettings>.Instance.seekerSettings.randomTurnOffset;
		for (int i = 1; i < path.Count - 1; i++) {
			var p = path[i];
			var dir = (path[i] - path[i - 1]).normalized;

			// Pushes the corner forward along its incoming direction by a random
			// 0..randomTurnOffset. This is accepted only if both adjacent segments keep line of
			// sight.
			var p2 = p + dir * Random.value * randomTurnOffset;

			if (NTDSettings.IsPointWalkable(p2, 0.01f, false) &&
				NTDSettings.IsInLineOfSightNoCollider(path[i - 1], p2, false, false) &&
				NTDSettings.IsInLineOfSightNoCollider(p2, path[i + 1], false, false)) {
				path[i] = p2;
			}
		}

		float radius = ZalvovexUtils.Singleton<NTDSettings>.Instance.seekerSettings.cornerSmoothingDistance;
		int segments = ZalvovexUtils.Singleton<NTDSettings>.Instance.seekerSettings.cornerSegments;

		// Capacity guess: each corner adds up to segments points.
		var newPath = new List<Vector2>(path.Count * segments);

		newPath.Add(path[0]);

		// do corner smoothing
		for (int i = 1; i < path.Count - 1; i++) {
			var cur = path[i];
			var a = path[i - 1];
			var b = path[i + 1];

			// the target radius we'll actually aim for
			var rad = radius;

			// make sure the radius isn't too big, so it won't be outside the line
			if ((cur - a).sqrMagnitude <= ZalvovexMath.Sqr(rad))
				rad = (cur - a).magnitude;
			// Runs after the a-leg check, so rad ends as the smallest of radius, |cur-a| and
			// |cur-b|. For example, radius 2 with legs 1.5 and 3 gives 1.5.
			if ((cur - b).sqrMagnitude <= ZalvovexMath.Sqr(rad))
				rad = (cur - b).magnitude;

			// if the smoothing radius is too small, don't bother smoothing
			if (rad < 0.01f) {
				newPath.Add(cur);
				continue;
			}

			// calculate the smoothing circle
			var pa = cur + (a - cur).normalized * rad;
			var pb = cur + (b - cur).normalized * rad;
			var pan = new Vector2(-(cur - a).y, (cur - a).x);
			var pbn = new Vector2(-(cur - b).y, (cur - b).x);

			Vector3 origin;
			// If no intersection is found, the corner is kept unchanged.
			if (ZalvovexMath.LineLineIntersection(out origin, pa, pan, pb, pbn)) {
				// draw circle segments
				var circCenter = (Vector2)origin;
				var r = (pa - circCenter).magnitude;
				var totalAngle = ZalvovexMath.SignedAngleBetween(pa - circCenter, pb - circCenter, Vector2.right);
				var anglePerSegment = totalAngle / segments;

				var currAngle = ZalvovexMath.SignedAngleBetween(Vector2.right, pa - circCenter, Vector2.right);

				// Emits segments points starting at pa, and pb itself is never added. For example,
				// 4 segments over 90° step 0, 22.5, 45 and 67.5°.
				for (int j = 0; j < segments; j++) {
					var currRad = Mathf.Deg2Rad * (currAngle + j * anglePerSegment) * Mathf.Sign(totalAngle);
					var pos = new Vector2(Mathf.Cos(currRad), Mathf.Sin(currRad)) * r;
					newPath.Add(pos + circCenter);
				}
			}
			else {
				newPath.Add(cur);
			}
		}

		newPath.Add(path[path.Count - 1]);

		// Copied back so the caller's list instance holds the result.
		path.Clear();
		path.InsertRange(0, newPath);
	}

	/// <summary>
	/// Adds one random point near every segment, so n points become 2n-1. For example, 3 points
	/// become 5.
	/// </summary>
	public static void RandomizePath(List<Vector2> path) {
		if (path.Count < 2)	// we don't need to randomize if we have no actual path
			return;

		var newPath = ZalvovexObjectPool<List<Vector2>>.Get();

		for (var i = 1; i < path.Count; i++) {
			var segmentStart = path[i - 1];
			var segmentEnd = path[i];

			// add first corner no matter what
			newPath.Add(segmentStart);

			// make a new point at a random location on segment
			var randomPositionOnSegment = Random.value;
			var positionOnSegment = Vector2.Lerp(segmentStart, segmentEnd, randomPositionOnSegment);
			var newCorner = positionOnSegment + Random.insideUnitCircle * ZalvovexUtils.Singleton<NTDSettings>.Instance.seekerSettings.randomPathAddDistance;

			// add new corner
			newPath.Add(newCorner);
		}

		// add the end no matter what
		newPath.Add(path[path.Count - 1]);

		// Copied into the caller's list before the temporary list goes back to the pool.
		path.Clear();
		path.AddRange(newPath);

		ZalvovexCollectionPool<List<Vector2>, Vector2>.Put(newPath);
	}
}
