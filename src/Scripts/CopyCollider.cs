/*
 * Adds a BoxCollider that copies another object's box center and size, used as local values in
 * this object's own space.
 */
using UnityEngine;

public class CopyCollider : MonoBehaviour {
	
	public GameObject colliderObject;

	void Start() {
		BoxCollider boxCollider = colliderObject.GetComponent<BoxCollider>();
		BoxCollider thisCollider = gameObject.AddComponent<BoxCollider>();

		thisCollider.center = boxCollider.center;
		thisCollider.size = boxCollider.size;
	}
}
