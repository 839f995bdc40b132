// Stand-in for NGUI's UIAnchor (NGUI 2.x): keeps its object at a side of the UI camera's view.
using UnityEngine;

public class UIAnchor : MonoBehaviour {
	public enum Side { Center, BottomLeft, Left, TopLeft, TopRight, Right, BottomRight }

	public Side side = Side.Center;

	void Update() {
		Camera cam = UICamera.mainCamera;
		if (cam == null) return;
		float x = side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft ? 0f : side == Side.Center ? 0.5f : 1f;
		float y = side == Side.BottomLeft || side == Side.BottomRight ? 0f : side == Side.TopLeft || side == Side.TopRight ? 1f : 0.5f;
		Vector3 p = cam.ViewportToWorldPoint(new Vector3(x, y, 0f));
		p.z = transform.position.z;
		transform.position = p;
	}
}
