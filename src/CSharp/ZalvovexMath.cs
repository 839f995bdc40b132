using UnityEngine;

// angles are in degrees, turning from up towards right on the map unless said otherwise
public class ZalvovexMath {
	public static float Sqr(float x) {
		return x * x;
	}

	// real roots of a*x*x + b*x + c = 0
	public static float[] SolveQuadratic(float a, float b, float c) {
		if (a == 0) {
			return b == 0 ? new float[0] : new float[] { -c / b };
		}
		float discriminant = b * b - 4 * a * c;
		if (discriminant < 0) {
			return new float[0];
		}
		if (discriminant == 0) {
			return new float[] { -b / (2 * a) };
		}
		float root = Mathf.Sqrt(discriminant);
		return new float[] { (-b - root) / (2 * a), (-b + root) / (2 * a) };
	}

	public static float EvaluateQuadratic(float a, float b, float c, float x) {
		return a * x * x + b * x + c;
	}

	public static bool CircleContainsPoint(Vector2 center, float radius, Vector2 point) {
		return (point - center).sqrMagnitude <= radius * radius;
	}

	// square given by its lower left corner and side length
	public static bool SquareContainsPoint(Vector2 LL, float size, Vector2 point) {
		return point.x >= LL.x && point.x <= LL.x + size && point.y >= LL.y && point.y <= LL.y + size;
	}

	// square given by its center and side length
	public static bool SquareContainsPointCentered(Vector2 center, float size, Vector2 point) {
		return Mathf.Abs(point.x - center.x) <= size / 2 && Mathf.Abs(point.y - center.y) <= size / 2;
	}

	public static bool CircleIntersectsWithSquare(Vector2 center, float radius, Vector2 LL, float size) {
		Vector2 nearest = new Vector2(Mathf.Clamp(center.x, LL.x, LL.x + size), Mathf.Clamp(center.y, LL.y, LL.y + size));
		return CircleContainsPoint(center, radius, nearest);
	}

	// angle from a to b, negative when b points away from right
	public static float SignedAngleBetween(Vector2 a, Vector2 b, Vector2 right) {
		float angle = Vector2.Angle(a, b);
		return Vector2.Dot(b, right) < 0 ? -angle : angle;
	}

	// angle from a to b, positive clockwise
	public static float SignedAngleBetween(Vector2 a, Vector2 b) {
		return SignedAngleBetween(a, b, Rotate90(a, true));
	}

	public static Vector2 Rotate90(Vector2 v, bool clockwise) {
		return clockwise ? new Vector2(v.y, -v.x) : new Vector2(-v.y, v.x);
	}

	// unit vector at the angle (in radians) from up towards right
	public static Vector2 VectorFromAngle(float angle) {
		return new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
	}

	// the point of the line through lineStart and lineEnd nearest to point
	public static Vector3 NearestPoint(Vector3 lineStart, Vector3 lineEnd, Vector3 point) {
		Vector3 direction = lineEnd - lineStart;
		return lineStart + direction * (Vector3.Dot(point - lineStart, direction) / direction.sqrMagnitude);
	}

	public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineDirection, Vector3 planeNormal, Vector3 planePoint) {
		float denominator = Vector3.Dot(lineDirection, planeNormal);
		if (denominator == 0) {
			intersection = Vector3.zero;
			return false;
		}
		intersection = linePoint + lineDirection * (Vector3.Dot(planePoint - linePoint, planeNormal) / denominator);
		return true;
	}

	// intersection of the lines through point1 along direction1 and point2 along direction2
	public static bool LineLineIntersection(out Vector3 intersection, Vector2 point1, Vector2 direction1, Vector2 point2, Vector2 direction2) {
		float cross = direction1.x * direction2.y - direction1.y * direction2.x;
		if (Mathf.Abs(cross) < 0.0001f) {
			intersection = Vector3.zero;
			return false;
		}
		Vector2 between = point2 - point1;
		float t = (between.x * direction2.y - between.y * direction2.x) / cross;
		intersection = point1 + direction1 * t;
		return true;
	}

	// time passed since start, as a ratio of duration (not clamped)
	public static float GetTimeRatio(float start, float duration) {
		return (ZalvovexTime.time - start) / duration;
	}

	// t (clamped between min and max) mapped to 0..1 with an eased start and end
	public static float SmoothStep(float t, float min, float max) {
		float x = Mathf.Clamp01((t - min) / (max - min));
		return x * x * (3 - 2 * x);
	}

	// one hop: 0 at t = 0 and t = 1, 1 at t = 0.5
	public static float Bounce(float t) {
		return 4 * t * (1 - t);
	}
}

public class ShmMath : ZalvovexMath {}
