// Stand-in for the A* Pathfinding Project's GridGraph and GraphCollision (3.x): a width x depth grid of nodes joined to their 4 or 8 neighbours.
using UnityEngine;

namespace Pathfinding {
	public class GridGraph : NavGraph {
		public Vector3 center;
		public int width;
		public int depth;
		public float nodeSize;
		public Vector2 unclampedSize;
		public bool cutCorners;
		public NumNeighbours neighbours;
		public uint initialPenalty;
		public GraphCollision collision = new GraphCollision();
		// grid coordinates (x + 0.5, 0, z + 0.5 for a node's middle) to world
		public Matrix4x4 matrix = Matrix4x4.identity;
		GridNode[] nodes = new GridNode[0];

		static readonly int[] dx = { 0, 1, 0, -1, 1, 1, -1, -1 };
		static readonly int[] dz = { -1, 0, 1, 0, -1, 1, 1, -1 };

		public override void ScanInternal(OnScanStatus statusCallback) {
			matrix = Matrix4x4.TRS(center - new Vector3(width, 0, depth) * nodeSize * 0.5f, Quaternion.identity, Vector3.one * nodeSize);
			nodes = new GridNode[width * depth];
			for (int z = 0; z < depth; z++) {
				for (int x = 0; x < width; x++) {
					nodes[z * width + x] = new GridNode();
					UpdateNodePositionCollision(nodes[z * width + x], x, z);
				}
			}
			CalculateConnections();
		}

		public virtual void UpdateNodePositionCollision(GridNode node, int x, int z, bool resetPenalty = true) {
			node.position = (Int3)matrix.MultiplyPoint3x4(new Vector3(x + 0.5f, 0, z + 0.5f));
			node.Walkable = true;
			node.WalkableErosion = true;
			if (resetPenalty) {
				node.Penalty = initialPenalty;
			}
		}

		public virtual bool IsValidConnection(GridNode n1, GridNode n2) {
			return n1.Walkable && n2.Walkable;
		}

		void CalculateConnections() {
			for (int z = 0; z < depth; z++) {
				for (int x = 0; x < width; x++) {
					var node = nodes[z * width + x];
					node.connections.Clear();
					var straight = new bool[4];
					for (int i = 0; i < 4; i++) {
						var other = GetNode(x + dx[i], z + dz[i]);
						straight[i] = other != null && IsValidConnection(node, other);
						if (straight[i]) {
							node.connections.Add(other);
						}
					}
					if (neighbours == NumNeighbours.Four) {
						continue;
					}
					// a diagonal goes past the two straight neighbours beside it: both must be open, or one when corners may be cut
					for (int i = 4; i < 8; i++) {
						bool a = straight[i - 4], b = straight[(i - 3) % 4];
						var other = GetNode(x + dx[i], z + dz[i]);
						if (other != null && (cutCorners ? (a || b) : (a && b)) && IsValidConnection(node, other)) {
							node.connections.Add(other);
						}
					}
				}
			}
		}

		GridNode GetNode(int x, int z) {
			if (x < 0 || z < 0 || x >= width || z >= depth) {
				return null;
			}
			return nodes[z * width + x];
		}

		public override void GetNodes(GraphNodeDelegateCancelable del) {
			foreach (var node in nodes) {
				if (!del(node)) {
					return;
				}
			}
		}

		// the nodes whose middle lies in the area (widened by half a node) are checked again, then the connections are made again
		public override void UpdateArea(GraphUpdateObject o) {
			var min = o.bounds.min - Vector3.one * nodeSize * 0.5f;
			var max = o.bounds.max + Vector3.one * nodeSize * 0.5f;
			for (int z = 0; z < depth; z++) {
				for (int x = 0; x < width; x++) {
					var p = (Vector3)nodes[z * width + x].position;
					if (p.x >= min.x && p.x <= max.x && p.z >= min.z && p.z <= max.z) {
						UpdateNodePositionCollision(nodes[z * width + x], x, z, false);
					}
				}
			}
			CalculateConnections();
		}
	}

	public class GraphCollision {
		public bool collisionCheck;
		public bool heightCheck;
	}
}
