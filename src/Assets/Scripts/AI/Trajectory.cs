/*
 * Abstract base whose subclasses return 3D positions along a path ending at a 2D point.
 */
using UnityEngine;

public abstract class Trajectory : MonoBehaviour
{
    public bool useHeightMap = true;
    public float startYOffset = 0.0f;

    public abstract ZalvovexList<Vector3> GetTrajectoryPositions(Vector2 end);
}
