// Stand-in for NGUI's UIButton (NGUI 2.x): enabled through its collider, as in NGUI; keeps its tween target and hover colour.
using UnityEngine;

public class UIButton : MonoBehaviour {
	public GameObject tweenTarget;
	public Color hover;

	public bool isEnabled {
		get {
			Collider c = GetComponent<Collider>();
			return c != null && c.enabled;
		}
		set {
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
		}
	}

	// NGUI tweens the target's colour here; colours are not drawn in the stand-in.
	public void OnPress(bool isPressed) {
	}
}
