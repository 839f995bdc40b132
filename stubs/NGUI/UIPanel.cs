// Stand-in for NGUI's UIPanel (NGUI 2.x): keeps the alpha and clip range of its widgets.
using UnityEngine;

public class UIPanel : MonoBehaviour {
	public float alpha = 1f;
	public Vector4 clipRange;

	// NGUI rebuilds its draw buffers here; nothing is drawn in the stand-in.
	public static void RefreshAll() {
	}
}
