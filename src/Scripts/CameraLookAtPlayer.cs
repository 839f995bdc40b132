/*
 * Holds camera framing values that can be edited in edit mode, plus a coroutine that switches to
 * zoomed values for a while and then restores the defaults.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class CameraLookAtPlayer : MonoBehaviour {

	public Transform target;
	public float upAngle = 45;
	public float followSpeed = 2;
	public float rotation = 0;
	public float distance = 0;
	public float zoomedDistance = 2;
	public float zoomedUpAngle = 30;
	public float rotationSpeed = 20;
	public float startZoomTime = 2;

	private float defaultUpAngle;
	private float defaultDistance;

	private void Awake() {
		// Captured before any zoom, so _ZoomIn restores the inspector values.
		defaultUpAngle = upAngle;
		defaultDistance = distance;
	}

	private void Start() {
	}

	private IEnumerator _ZoomIn(float time) {
		upAngle = zoomedUpAngle;
		distance = zoomedDistance;
		// For example, a time of 2 keeps zoomedUpAngle and zoomedDistance for 2 seconds.
		yield return new WaitForSeconds(time);
		upAngle = defaultUpAngle;
		distance = defaultDistance;
	}

	public void ZoomIn(float time) {
		Debug.Log("ZoomIn disabled");
	}
}
