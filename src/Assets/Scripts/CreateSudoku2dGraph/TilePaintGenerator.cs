/*
 * Builds a grid pathfinding graph with one node per tile. It is sized to the tile map bounds or,
 * with staticOpt, to the box around the flood-filled walkable points. ScanInternal works out the
 * walkable set once, then runs the base scan with mainScan set, so UpdateNodePositionCollision
 * reads walkability from that set; later per-node updates probe the point with a hit radius
 * instead. Nodes that are walkable but fail the second walkability check get tag 1 and a penalty
 * of 100. IsValidConnection then filters neighbours by height difference.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.Serialization.JsonFx;
using Pathfinding.Serialization;
using UnityEngine;

using Debug = UnityEngine.Debug;

[JsonOptIn]
public class TilePaintGenerator : GridGraph {
	const float divisor = 1f;	// this shouldn't be an int
	const float scanHitRadius = 0.3f;	// ONLY USED NOT IN PLAYING MODE!!!

	public bool staticOpt;
	bool mainScan;
	HashSet<Vector2> walkablePoints;

	public override void ScanInternal(OnScanStatus statusCallback) {
		var b = ZalvovexUtils.Singleton<TileBase>.Instance.bounds;
		walkablePoints = NTDSettings.FloodFillWalkabilityFromPlayerStartSlow();
		center = new Vector3(b.center.x + 0.5f, 0, b.center.y + 0.5f);

		// ugly, unoptimal postprocess for better grid with symmetry
		if (staticOpt) {
			// Centres the bounds on the average of the walkable points, then grows them until they
			// enclose every point.
			var c = Vector2.zero;
			foreach (var p in walkablePoints) {
				c += p;
			}
			c /= walkablePoints.Count;
			b = new Bounds(c, Vector2.one);
			foreach (var p in walkablePoints) {
				b.Encapsulate(p);
			}
			center = new Vector3(b.center.x, 0, b.center.y);
		}

		// Floor plus one: a bounds width of 7.5 gives 8 nodes across, each one tile wide since
		// nodeSize is 1.
		width = Mathf.FloorToInt(b.size.x) + 1;
		depth = Mathf.FloorToInt(b.size.y) + 1;
		nodeSize = 1;
		unclampedSize = new Vector2(width, depth);

		cutCorners = ZalvovexUtils.Singleton<NTDSettings>.Instance.seekerSettings.scanCutCorners;
		neighbours = NumNeighbours.Eight;

		collision.collisionCheck = false;
		collision.heightCheck = false;
		// mainScan is true only while the base scan runs, so nodes updated later fall back to
		// IsPointWalkable with scanHitRadius.
		mainScan = true;
		base.ScanInternal(statusCallback);
		mainScan = false;
	}

	public override void UpdateNodePositionCollision(GridNode node, int x, int z, bool resetPenalty = true) {
		var pos = new Vector3(x, 0, z) + new Vector3(0.5f, 0, 0.5f);
		node.position = (Int3)matrix.MultiplyPoint3x4(pos);
		node.Penalty = initialPenalty;

		var sPos = TileBase.WorldToLocal((Vector3)node.position);
		// Snaps to the tile centre, e.g. 3.7 becomes 3.5, so the set lookup and the probes always
		// use a tile-centre key.
		sPos.x = Mathf.Floor(sPos.x) + 0.5f;
		sPos.y = Mathf.Floor(sPos.y) + 0.5f;

		if (mainScan) {
			node.Walkable = walkablePoints.Contains(sPos);
		}
		else {
			node.Walkable = NTDSettings.IsPointWalkable(sPos, scanHitRadius, false);
		}

		node.Tag = 0;
		// terrain test
		node.Walkable = node.Walkable && NTDSettings.IsTerrainSteepnessWalkable(sPos);

		// evasion test
		node.WalkableErosion = node.Walkable;

		// WalkableErosion keeps the value from before this test, and penalty 100 replaces
		// initialPenalty so paths prefer untagged nodes.
		if (node.Walkable && !NTDSettings.IsPointWalkable(sPos, scanHitRadius, true)) {
			node.Tag = 1;	// evasion point!
			node.Penalty = 100;
		}
	}

	public override bool IsValidConnection(GridNode n1, GridNode n2) {
		if (!n1.Walkable || !n2.Walkable)
			return false;

		var n1p = TileBase.WorldToLocal((Vector3)n1.position);
		var n2p = TileBase.WorldToLocal((Vector3)n2.position);

		// outside play mode or during the first 10 seconds, use the scan-time height check
		if ((!Application.isPlaying || Time.timeSinceLevelLoad < 10f)) {
			return NTDSettings.IsHeightDiffWalkable(n1p, n2p, false, true);
		}
		else {
			return NTDSettings.IsHeightDiffWalkable(n1p, n2p, false, false);
		}
	}
}
