/*
 * Draws a unit wire-cube gizmo at the object's position in the Scene view.
 */
using UnityEngine;

public class BrushOutline : MonoBehaviour {
    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position, Vector3.one);
    }
}
