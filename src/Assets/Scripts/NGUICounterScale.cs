using UnityEngine;

/// <summary>
/// Counters an ancestor `NGUIMaximizeResolution`'s scale. Used for buttons in menus where we can see more
/// from when we're in MaximizeContent mode.
/// </summary>
public class NGUICounterScale : MonoBehaviour {
	NGUIMaximizeResolution res;
	
	/// <summary>
	/// Searches tr itself, then each parent in turn. Returns null when no ancestor has the
	/// component.
	/// </summary>
	public static NGUIMaximizeResolution GetRes (Transform tr) {
		if (tr != null) {
			var other = tr.GetComponent <NGUIMaximizeResolution> ();
			if (other != null) {
				return other;
			} else {
				return GetRes (tr.parent);
			}
		}
		return null;
	}
	
	void OnEnable () {
		// Looked up only on enable, so a change of parent while enabled is not picked up.
		res = GetRes (transform);
	}
	
	void Update () {
		if (res != null) {
			var tr = res.transform;
			// Inverts the ancestor's scale on each axis, then multiplies by its y. An ancestor
			// scaled (2, 1, 1) gives (0.5, 1, 1), so the combined scale is uniform.
			transform.localScale = new Vector3 (1 / tr.localScale.x, 1 / tr.localScale.y, 1 / tr.localScale.z) * tr.localScale.y;
		}
	}
}
