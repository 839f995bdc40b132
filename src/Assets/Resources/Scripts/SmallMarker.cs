/*
 * Draws a half-unit cube at the object's position in the scene view.
 */
using UnityEngine;

public class SmallMarker : MonoBehaviour
{
	void OnDrawGizmos()
	{
		Gizmos.DrawCube(transform.position, Vector3.one * 0.5f);
	}
}
