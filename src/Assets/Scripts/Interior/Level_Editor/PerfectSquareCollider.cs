/*
 * Static queries that report no collision, an open line of sight, and a height of negative
 * infinity.
 */
using UnityEngine;
using static ShmUtils;

[ExecuteInEditMode]
public class PerfectSquareCollider : MonoBehaviour
{
	public static bool CheckCollider(Vector2 pos, float radius)
	{
		return false;
	}
	public static bool InLineOfSight(Vector2 from, Vector2 to)
	{
		return true;
	}

	public static float GetHeightAt(Vector2 position)
	{
		return float.NegativeInfinity;
	}
}
