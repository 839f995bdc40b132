/*
 * Destroys its own GameObject immediately as soon as Start runs.
 */
using UnityEngine;

public class RemoveOnStart : MonoBehaviour {
	
	void Start () {
		DestroyImmediate(gameObject);
	}
}
