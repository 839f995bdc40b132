// Stand-in for the A* Pathfinding Project's NavGraph, NNInfo, GraphUpdateObject, Progress and GraphHitInfo (3.x).
using UnityEngine;

namespace Pathfinding {
	public abstract class NavGraph {
		public abstract void ScanInternal(OnScanStatus statusCallback);
		public abstract void GetNodes(GraphNodeDelegateCancelable del);
		public abstract void UpdateArea(GraphUpdateObject o);
	}

	public struct NNInfo {
		public GraphNode node;
	}

	// an area whose nodes are updated again
	public class GraphUpdateObject {
		public Bounds bounds;

		public GraphUpdateObject(Bounds b) {
			bounds = b;
		}
	}

	public struct Progress {
	}

	public struct GraphHitInfo {
	}
}
