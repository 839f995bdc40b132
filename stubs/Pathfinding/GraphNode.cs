// Stand-in for the A* Pathfinding Project's GraphNode, GridNode and Int3 (3.x): a node's position, walkability, tag, penalty and connections.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
	public class GraphNode {
		public Int3 position;
		public bool Walkable;
		public uint Tag;
		public uint Penalty;
		public List<GraphNode> connections = new List<GraphNode>();
	}

	public class GridNode : GraphNode {
		public bool WalkableErosion;
	}

	// a position in thousandths of a world unit
	public struct Int3 {
		public const int Precision = 1000;

		public int x;
		public int y;
		public int z;

		public static explicit operator Int3(Vector3 v) {
			return new Int3 { x = (int)Math.Round(v.x * Precision), y = (int)Math.Round(v.y * Precision), z = (int)Math.Round(v.z * Precision) };
		}

		public static explicit operator Vector3(Int3 i) {
			return new Vector3(i.x / (float)Precision, i.y / (float)Precision, i.z / (float)Precision);
		}
	}
}
