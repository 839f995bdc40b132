/*
 * Spins the object about its local Y axis by rotationSpeed degrees per second on each rare update
 * in Normal mode, after an optional random starting yaw.
 */
using UnityEngine;

public class AutoRotate : RareUpdateable {

	public DetatchedSerialization.DetachableFloat rotationSpeed = 10;
	public float randomStartRotationMin = 0;
	public float randomStartRotationMax = 0;

	private void Start() {
		if (randomStartRotationMax > 0) {
			// This runs only when max > 0; for example, min 0, max 90 and Random.value 0.5 give 45
			// degrees.
			float randomAngle = Mathf.Lerp(randomStartRotationMin, randomStartRotationMax, Random.value);
			Vector3 angles = cachedTransform.localRotation.eulerAngles;
			cachedTransform.localRotation = Quaternion.Euler(angles.x, angles.y + randomAngle, angles.z);
		}
	}

	protected override void RareUpdate() {
		if (currentUpdateMode == UpdateMode.Normal) {
			Vector3 angles = cachedTransform.localRotation.eulerAngles;
			cachedTransform.localRotation = Quaternion.Euler(angles.x, angles.y + (float)rotationSpeed * ZalvovexTime.deltaTime, angles.z);
		}
	}
}
