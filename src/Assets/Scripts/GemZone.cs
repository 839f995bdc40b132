/*
 * Fires once per instance: when the player's last position is within radius of the zone and in
 * line of sight, it shows a floating text and registers the zone with the reward manager, then the
 * discovered flag stops any repeat.
 */
using UnityEngine;

public class GemZone: RareUpdateable {
	private bool discovered;
	[GameVar(true)]
	public float radius = 3;

	void Start() {
		discovered = false;
	}

	protected override void RareUpdate() {
		if(currentUpdateMode == UpdateMode.Normal && !discovered) {
			Vector2 pos = TileBase.WorldToLocal(cachedTransform.position);
			if(ShmMath.CircleContainsPoint(pos, radius, PlayerMover.GetPlayerHitable().lastPos)) {
				if(NTDSettings.IsInLineOfSightNoCollider(pos, PlayerMover.GetPlayerHitable().lastPos)) {
					discovered = true;
					ShmUtils.Singleton<NGUIFloatingTextManager>.Instance.CreateFloatingText("Found #gem Area");
					ShmUtils.Singleton<RewardManager>.Instance.RegisterGemZone();
				}
			}
		}
	}

	void OnDrawGizmosSelected() {
		Gizmos.DrawWireSphere(transform.position, radius);
	}
}
