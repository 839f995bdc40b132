// Stand-in for UnityEngine.GameObject: holds components, tag, layer, active state; finds objects and sends messages.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool activeSelfValue = true, keep, asset;
		/// <summary>
		/// Any string is accepted here; Unity throws when a tag not defined in the tag manager is
		/// assigned.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			asset = Engine.prefabMode > 0;
			if (!asset) Engine.objects.Add(this);
			components.Add(new Transform { go = this });
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelfValue; } internal set { activeSelfValue = value; } }
		public bool activeInHierarchy { get { return activeSelfValue && (transform.parentT == null || transform.parentT.go.activeInHierarchy); } }
		public void SetActive(bool value) {
			if (value == activeSelfValue) return;
			Engine.ChangeActive(this, () => activeSelfValue = value);
		}

		public Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (need != null && GetComponent(need) == null) AddComponent(need);
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal void Attach(Component c) {
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour mb && !asset) Engine.Added(mb);
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return Engine.Cast<T>(components.FindAll(c => c is T)); }

		internal List<Component> InChildren(Type type, bool includeInactive) {
			var found = new List<Component>();
			Collect(this, type, includeInactive, found);
			return found;
		}
		static void Collect(GameObject g, Type type, bool includeInactive, List<Component> found) {
			if (!includeInactive && !g.activeInHierarchy) return;
			foreach (Component c in g.components) if (type.IsInstanceOfType(c)) found.Add(c);
			foreach (Transform child in g.transform.children) Collect(child.go, type, includeInactive, found);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Engine.Cast<T>(InChildren(typeof(T), includeInactive)); }
		public T GetComponentInChildren<T>() { List<Component> all = InChildren(typeof(T), false); return all.Count > 0 ? (T)(object)all[0] : default(T); }
		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parentT)
				if (t.go.activeInHierarchy && t.go.GetComponent(typeof(T)) is Component c) return (T)(object)c;
			return default(T);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public static GameObject Find(string name) {
			if (name.Contains("/")) {
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject g in Engine.objects)
					if (g.transform.parentT == null && g.name == parts[0] && g.activeInHierarchy) {
						Transform t = g.transform.Find(parts[1]);
						if (t != null && t.go.activeInHierarchy) return t.go;
					}
				return null;
			}
			return Engine.objects.Find(g => g.name == name && g.activeInHierarchy);
		}
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws a
		/// UnityException.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return Engine.objects.Find(g => g.tag == tag && g.activeInHierarchy); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Engine.Send(new[] { this }, methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			var gos = new List<GameObject>();
			foreach (Transform t in GetComponentsInChildren<Transform>()) gos.Add(t.go);
			Engine.Send(gos, methodName, parameter, options);
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
	}
}
