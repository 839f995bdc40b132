// Stand-in for the A* Pathfinding Project's AstarMath (3.x): the nearest point on a segment.
using UnityEngine;

namespace Pathfinding {
	public static class AstarMath {
		public static Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point) {
			var dir = lineEnd - lineStart;
			float len2 = dir.sqrMagnitude;
			if (len2 == 0) {
				return lineStart;
			}
			float t = Vector3.Dot(point - lineStart, dir) / len2;
			return lineStart + dir * (t < 0 ? 0 : (t > 1 ? 1 : t));
		}
	}
}
