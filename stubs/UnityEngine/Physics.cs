// Stand-in for Unity's colliders and Physics queries: colliders keep their shape; queries test enabled colliders' boxes, nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine {
	public class Collider : Component {
		bool isEnabled = true;
		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		/// <summary>
		/// The base collider gives a zero-size box at the transform's position, where Unity gives
		/// the collider's real world-space bounds.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public override Bounds bounds {
			get {
				Vector3 s = Vector3.Scale(size, transform.lossyScale);
				// Only center is rotated, not size, so a rotated box keeps its unrotated extents.
				// Unity's bounds enclose the rotated box.
				return new Bounds(transform.position + transform.rotation * Vector3.Scale(center, transform.lossyScale), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
	}

	public class TerrainCollider : Collider {
		public TerrainData terrainData;
	}

	public static class Physics {
		public const int DefaultRaycastLayers = -5;

		static List<Collider> Colliders(int layerMask) {
			var ret = new List<Collider>();
			foreach (Collider c in (Collider[])Object.FindObjectsOfType(typeof(Collider)))
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) ret.Add(c);
			return ret;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) {
			var ret = new List<Collider>();
			foreach (Collider c in Colliders(layerMask)) {
				Bounds b = c.bounds;
				Vector3 min = b.min, max = b.max;
				Vector3 p = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
				if ((p - position).sqrMagnitude <= radius * radius) ret.Add(c);
			}
			return ret.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) {
			return OverlapSphere(position, radius, layerMask).Length > 0;
		}

		// The nearest collider whose box, grown by radius, the ray from origin meets within maxDistance.
		static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) {
			hit = new RaycastHit();
			Vector3 d = direction.normalized;
			bool found = false;
			foreach (Collider c in Colliders(layerMask)) {
				Bounds b = c.bounds;
				b.extents += Vector3.one * radius;
				// tmin starts at 0, so an origin inside a box counts as a hit at distance 0.
				// Unity's Raycast does not report colliders that the ray starts inside.
				float tmin = 0f, tmax = maxDistance; int axis = -1;
				for (int i = 0; i < 3 && tmin <= tmax; i++) {
					if (Mathf.Abs(d[i]) < 1e-8f) {
						if (origin[i] < b.min[i] || origin[i] > b.max[i]) tmax = -1f;
						continue;
					}
					float t1 = (b.min[i] - origin[i]) / d[i], t2 = (b.max[i] - origin[i]) / d[i];
					if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
					if (t1 > tmin) { tmin = t1; axis = i; }
					if (t2 < tmax) tmax = t2;
				}
				if (tmin > tmax || (found && tmin >= hit.distance)) continue;
				Vector3 n = Vector3.zero;
				if (axis >= 0) n[axis] = -Mathf.Sign(d[axis]);
				hit = new RaycastHit { collider = c, distance = tmin, point = origin + d * tmin - n * radius, normal = n };
				found = true;
			}
			return found;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(origin, 0f, direction, out hit, maxDistance, layerMask);
		}
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(ray.origin, 0f, ray.direction, out hit, maxDistance, layerMask);
		}
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(origin, radius, direction, out hit, maxDistance, layerMask);
		}
		// The capsule is cast from both of its end points.
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			RaycastHit hit;
			return Cast(point1, radius, direction, out hit, maxDistance, layerMask) || Cast(point2, radius, direction, out hit, maxDistance, layerMask);
		}
	}
}
