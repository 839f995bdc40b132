// Stand-in for NGUI's UIWidget (NGUI 2.x): the colour, depth and panel shared by labels, sprites and textures.
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public Color color = Color.white;
	public int depth;
	UIPanel mPanel;

	public float alpha {
		get { return color.a; }
		set { color.a = value; }
	}

	// The nearest panel above the widget; as in NGUI, one is added to the root when there is none.
	public UIPanel panel {
		get {
			for (Transform t = transform; mPanel == null && t != null; t = t.parent) mPanel = t.GetComponent<UIPanel>();
			if (mPanel == null) mPanel = transform.root.gameObject.AddComponent<UIPanel>();
			return mPanel;
		}
	}

	// Size in local units, centred on the transform (a unit quad scaled by the transform, as NGUI 2.x sizes widgets).
	public virtual Vector2 relativeSize {
		get { return Vector2.one; }
	}
}
