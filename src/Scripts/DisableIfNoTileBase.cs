/*
 * Deactivates the object when TileBase is missing, or, if enableIfNoTileBase is set, when TileBase
 * is present.
 */
using UnityEngine;

public class DisableIfNoTileBase : MonoBehaviour {

	public bool enableIfNoTileBase;

	private void Awake() {
		if (!enableIfNoTileBase) {
			if (TileBase.Instance == null) {
				gameObject.SetActive (false);
			}
		} else if (TileBase.Instance != null) {
			gameObject.SetActive(false);
		}
	}
}
