/*
 * Enables the object's collider on Awake or on demand, and does nothing without one.
 */
using UnityEngine;

public class ActivateColliderOnAwake : MonoBehaviour {
	void Awake() {
		ActivateCollider();
	}

	public void ActivateCollider() {
		if (collider) {
			collider.enabled = true;
		}
	}
}
