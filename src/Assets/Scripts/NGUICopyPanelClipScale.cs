using UnityEngine;

/// <summary>
/// Copy a panel's clipping position and range from a given transform.
/// </summary>
public class NGUICopyPanelClipScale : MonoBehaviour {
	public Vector2 center;
	public Vector2 size;
	public Transform copyScaleFrom;
	UIPanel panel;
	
	void Awake () {
		panel = GetComponent<UIPanel> ();
	}
	
	void Update () {
		// The clip centre is center offset by the source's local position. The clip size is size
		// times the source's local scale, so size (100, 50) with scale (2, 1) gives (200, 50).
		panel.clipRange = Vector4.Scale (new Vector4 (center.x + copyScaleFrom.localPosition.x, center.y + copyScaleFrom.localPosition.y, size.x, size.y), new Vector4 (1, 1, copyScaleFrom.localScale.x, copyScaleFrom.localScale.y));
	}
}
