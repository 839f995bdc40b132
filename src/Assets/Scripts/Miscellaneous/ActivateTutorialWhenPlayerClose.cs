/*
 * Fires once, when the player's last position is within radius of this object and the tutorial
 * resource is at least startAt. It then sets that resource to setTo and disables the component.
 */
using UnityEngine;

using static DetatchedSerialization;

public class ActivateTutorialWhenPlayerClose : RareUpdateable {
	public DetachableFloat radius = 3f;
	public DetachableFloat startAt = 1f, setTo = 2f;

	int tutRes;
	bool set;

	void Start() {
		tutRes = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("tutorial").identifier;
		set = false;
	}

	protected override void RareUpdate() {
		if (!set) {
			var p = TileBase.WorldToLocal(transform.position);
			if (ZalvovexMath.CircleContainsPoint(p, radius, PlayerMover.GetPlayerHitable().lastPos)) {
				var val = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(tutRes);
				// Below startAt the trigger stays armed and retries on later rare updates.
				if (val >= startAt) {
					ZalvovexUtils.Singleton<ResourceManager>.Instance.SetResource(tutRes, setTo);
					set = true;
					enabled = false;
				}
			}
		}
	}

	void OnDrawGizmosSelected() {
		Gizmos.DrawWireSphere(transform.position, radius);
	}
}
