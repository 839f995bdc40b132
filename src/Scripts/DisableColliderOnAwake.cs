/*
 * Disables this object's collider during Awake, if it has one.
 */
using UnityEngine;

public class DisableColliderOnAwake : MonoBehaviour {

	void Awake() {
		if (collider) {
			collider.enabled = false;
		}
	}
}
