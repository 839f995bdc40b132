// Stand-in for the A* Pathfinding Project's FunnelModifier and SimpleSmoothModifier (3.x): plain, they keep their settings and leave the path as it is.
using UnityEngine;

public class FunnelModifier : MonoBehaviour {
}

public class SimpleSmoothModifier : MonoBehaviour {
	public enum SmoothType {
		OffsetSimple
	}

	public SmoothType smoothType;
	public float offset;
	public int iterations;
}
