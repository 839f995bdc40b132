// Stand-in for the A* Pathfinding Project's Seeker and TagMask (3.x): starts a unit's path search over the tags it may walk.
using UnityEngine;
using Pathfinding;

public class Seeker : MonoBehaviour {
	public bool drawGizmos;
	public TagMask traversableTags = new TagMask();

	// the search runs at once: the path comes back calculated
	public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null) {
		var p = new Path(start, end);
		p.enabledTags = traversableTags.tagsChange;
		p.Calculate();
		if (callback != null) {
			callback(p);
		}
		return p;
	}
}

namespace Pathfinding {
	public class TagMask {
		public int tagsChange = -1;
	}
}
