// Stand-in for the A* Pathfinding Project's AstarPath (3.x): holds the graphs, scans them, updates areas and finds the nearest node.
using System;
using UnityEngine;
using Pathfinding;

public class AstarPath : MonoBehaviour {
	public static AstarPath active;

	public AstarData astarData;

	public bool scanOnStartup;
	public int minAreaSize;
	public PathLog logPathResults;
	public bool showGraphs;
	public ThreadCount threadCount;
	public float maxNearestNodeDistance;

	// A scene's A* object scans its graphs when the scene starts, if it is set to.
	void Awake() {
		SetUpReferences();
		if (scanOnStartup) {
			Scan();
		}
	}

	public void SetUpReferences() {
		active = this;
		if (astarData == null) {
			astarData = new AstarData();
		}
	}

	public void Scan() {
		foreach (var graph in astarData.graphs) {
			graph.ScanInternal(null);
		}
	}

	public void UpdateGraphs(Bounds bounds) {
		var o = new GraphUpdateObject(bounds);
		foreach (var graph in astarData.graphs) {
			graph.UpdateArea(o);
		}
	}

	public NNInfo GetNearest(Vector3 position) {
		return GetNearest(position, null);
	}

	// the nearest node within maxNearestNodeDistance that passes the constraint (any node when it is null)
	public NNInfo GetNearest(Vector3 position, Predicate<GraphNode> constraint) {
		var info = new NNInfo();
		float best = maxNearestNodeDistance * maxNearestNodeDistance;
		foreach (var graph in astarData.graphs) {
			graph.GetNodes(node => {
				float d = ((Vector3)node.position - position).sqrMagnitude;
				if (d <= best && (constraint == null || constraint(node))) {
					best = d;
					info.node = node;
				}
				return true;
			});
		}
		return info;
	}
}

namespace Pathfinding {
	public enum ThreadCount {
		None
	}
}
