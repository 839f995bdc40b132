// Stand-in for Unity's colliders and Physics queries: colliders keep their shape; no physics is simulated.
namespace UnityEngine {
	public class Collider : Component {
		bool isEnabled = true;
		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public bool isTrigger;
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}
}
