// Stand-in for the A* Pathfinding Project's Path (3.x): an A* search between the walkable nodes nearest the start and the end, over the scanned nodes' connections.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
	public class Path {
		public Vector3 startPoint;
		public Vector3 endPoint;
		// bit n set: nodes with tag n may be walked
		public int enabledTags = -1;
		public PathState state;
		public PathCompleteState CompleteState;
		public List<GraphNode> path = new List<GraphNode>();
		public List<Vector3> vectorPath = new List<Vector3>();
		List<object> claimed = new List<object>();

		public Path(Vector3 start, Vector3 end) {
			startPoint = start;
			endPoint = end;
		}

		public bool error {
			get { return CompleteState == PathCompleteState.Error; }
		}

		public void Claim(object o) {
			claimed.Add(o);
		}

		public void Release(object o) {
			claimed.Remove(o);
		}

		bool CanWalk(GraphNode node) {
			return node.Walkable && ((enabledTags >> (int)node.Tag) & 1) != 0;
		}

		public void Calculate() {
			state = PathState.Processing;
			var start = AstarPath.active.GetNearest(startPoint, CanWalk).node;
			var end = AstarPath.active.GetNearest(endPoint, CanWalk).node;
			if (start == null || end == null) {
				CompleteState = PathCompleteState.Error;	// no walkable node close to the start or the end
			}
			else {
				Search(start, end);
			}
			state = PathState.Returned;
		}

		void Search(GraphNode start, GraphNode end) {
			var cost = new Dictionary<GraphNode, long>();
			var parent = new Dictionary<GraphNode, GraphNode>();
			var closed = new HashSet<GraphNode>();
			var open = new PriorityQueue<GraphNode, long>();
			cost[start] = 0;
			open.Enqueue(start, Distance(start, end));
			GraphNode node;
			while (open.TryDequeue(out node, out _)) {
				if (node == end) {
					for (; node != null; node = parent.GetValueOrDefault(node)) {
						path.Insert(0, node);
						vectorPath.Insert(0, (Vector3)node.position);
					}
					CompleteState = PathCompleteState.Complete;
					return;
				}
				if (!closed.Add(node)) {
					continue;
				}
				foreach (var other in node.connections) {
					if (closed.Contains(other) || !CanWalk(other)) {
						continue;
					}
					long c = cost[node] + Distance(node, other) + other.Penalty;
					long old;
					if (!cost.TryGetValue(other, out old) || c < old) {
						cost[other] = c;
						parent[other] = node;
						open.Enqueue(other, c + Distance(other, end));
					}
				}
			}
			CompleteState = PathCompleteState.Error;	// searched the whole area but could not find the target
		}

		static long Distance(GraphNode a, GraphNode b) {
			double x = a.position.x - b.position.x, y = a.position.y - b.position.y, z = a.position.z - b.position.z;
			return (long)Math.Round(Math.Sqrt(x * x + y * y + z * z));
		}
	}
}
