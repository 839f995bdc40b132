/*
 * Keeps the camera rect centred at the manager's viewport size and recomputes it only when that
 * size changes; size 0.8 gives a rect at 0.1, 0.1 sized 0.8.
 */
using UnityEngine;

public class AdjustableViewport : MonoBehaviour {
	Camera cam;

	Vector2 lastSize = Vector2.one;

	void Awake() {
		cam = GetComponent<Camera>();
	}

	void Update() {
		if (lastSize != ZalvovexUtils.Singleton<AdjustableViewportManager>.Instance.viewportSize) {
			lastSize = ZalvovexUtils.Singleton<AdjustableViewportManager>.Instance.viewportSize;

			var vsx = 1f - lastSize.x;
			var vsy = 1f - lastSize.y;

			cam.rect = new Rect(vsx / 2f, vsy / 2f, 1f - vsx, 1f - vsy);
		}
	}
}
