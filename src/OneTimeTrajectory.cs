/*
 * Moves an object along a precomputed world-space path while growing its scale from zero to one.
 * It removes this component on arrival or on death.
 */
using System.Collections.Generic;
using UnityEngine;
using static ShmUtils;

public class OneTimeTrajectory : RareUpdateable {

	/// <summary>
	/// Not serialized, so it must be assigned by code before Start runs.
	/// </summary>
	[System.NonSerialized]
	public IList<Vector3> trajectory;
	float startTime;
	float distance;

	protected void Start() {
		if (trajectory == null || trajectory.Count < 2) {
			distance = 0;
		} else {
			transform.localScale = Vector3.zero;
			transform.position = trajectory[0];
			// Duration is based on the straight-line local distance between the path's endpoints,
			// not the summed segment lengths.
			distance = (TileBase.WorldToLocal(trajectory[0]) - TileBase.WorldToLocal(trajectory[trajectory.Count - 1])).magnitude;
		}
		startTime = ZalvovexTime.time;
	}

	protected override void RareUpdate() {
		if (ZalvovexTime.paused == false) {
			float speed = NTDSettings.Instance.towerSettings.oneTimeTrajectorySpeed;
			float ratio = ZalvovexMath.GetTimeRatio(startTime, distance / speed);
			if (!PlayerMover.IsInPlayerRadius(transform)) {
				// Outside the player radius the motion is skipped and the object jumps straight to
				// its end state.
				ratio = 1;
			}
			if (ratio < 1) {
				// With 5 points, count is 4. A ratio of 0.6 gives 2.4, so the object lies 40% of
				// the way from point 2 to point 3.
				int count = trajectory.Count - 1;
				Vector3 lastPos = trajectory[Mathf.FloorToInt(count * ratio)];
				Vector3 nextPos = trajectory[Mathf.FloorToInt(count * ratio) + 1];
				float innerTime = count * ratio - Mathf.Floor(count * ratio);
				Vector3 newPos = Vector3.Lerp(lastPos, nextPos, innerTime);
				transform.position = newPos;
				transform.localScale = Vector3.one * ratio;
			} else {
				transform.localScale = Vector3.one;
				if (trajectory != null && trajectory.Count > 0) {
					transform.position = trajectory[trajectory.Count - 1];
				}
				// Destroys only this component; the GameObject stays at the path's end.
				GameObject.DestroyImmediate(this);
			}
		}
	}

	void OnDeath() {
		GameObject.DestroyImmediate(this);
	}


}
