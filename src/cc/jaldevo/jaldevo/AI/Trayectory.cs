using UnityEngine;

public abstract class Trajectory : MonoBehaviour
{
    public bool useHeightMap = true;
    public float startYOffset = 0.0f;

    public abstract ShmList<Vector3> GetTrajectoryPositions(Vector2 end);
}
