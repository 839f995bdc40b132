// Stand-in for UnityEngine.GameObject: holds components, tag, layer, active state.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public GameObject() : this("New Game Object") { }
		public GameObject(string name) { this.name = name; components.Add(new Transform { go = this }); }
		public Transform transform { get { return (Transform)components[0]; } }
	}
}
