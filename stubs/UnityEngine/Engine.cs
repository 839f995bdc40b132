// The stand-in's own driver (not Unity API): scenes built in code, the player loop, object lifecycles and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal class Invocation { public MonoBehaviour owner; public string method; public float at; }

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
		internal static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		internal static List<KeyValuePair<int, bool>> loads = new List<KeyValuePair<int, bool>>();
		internal static int prefabMode;
		static int deferring;
		static List<MonoBehaviour> deferred = new List<MonoBehaviour>();
		static float fixedAccum;

		public static float frameTime = 0.02f;
		public static bool quit;
		public static List<Exception> exceptions = new List<Exception>();

		public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		public static int SceneIndex(string name) { return scenes.FindIndex(s => s.Key == name); }
		public static void LoadFirst(string name) { LoadNow(SceneIndex(name), false, false); }

		// Runs build with Awake/OnEnable held back until it ends, as a scene load or Instantiate does.
		public static void Build(Action build) {
			deferring++;
			try { build(); } finally { deferring--; }
			if (deferring > 0) return;
			MonoBehaviour[] list = deferred.ToArray();
			deferred.Clear();
			foreach (MonoBehaviour mb in list) if (mb && !mb.awoken && mb.go.activeInHierarchy) Awaken(mb);
		}

		// Objects made inside build are assets (prefabs): not in the scene, no messages, only copied by Instantiate.
		public static GameObject Prefab(Func<GameObject> build) {
			prefabMode++;
			try { return build(); } finally { prefabMode--; }
		}

		public static void Run(int frames) { for (int i = 0; i < frames && !quit; i++) Step(); }
		public static void RunSeconds(float seconds) {
			float end = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < end - 1e-4f && !quit) Step();
		}

		public static void Step() {
			// A fixed frame length here, where Unity measures each frame's real duration.
			Time.deltaTime = frameTime * Time.timeScale;
			RunStarts();
			fixedAccum += Time.deltaTime;
			// No cap here; Unity limits fixed-step catch-up by Time.maximumDeltaTime.
			while (fixedAccum >= Time.fixedDeltaTime - 1e-5f && Time.fixedDeltaTime > 0) {
				fixedAccum -= Time.fixedDeltaTime;
				float frameDelta = Time.deltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Phase("FixedUpdate");
				Resume(0);
				Time.deltaTime = frameDelta;
			}
			Phase("Update");
			Resume(1);
			foreach (Invocation inv in invokes.ToArray()) {
				if (!inv.owner) { invokes.Remove(inv); continue; }
				if (inv.at > Time.time || !invokes.Remove(inv)) continue;
				Call(inv.owner, inv.method, null);
			}
			Phase("LateUpdate");
			// OnGUI runs once per frame here; Unity calls it several times a frame, once per GUI
			// event such as layout and repaint.
			Phase("OnGUI");
			for (int i = 0; i < toDestroy.Count; i++) {
				if (toDestroy[i].Value > Time.time) continue;
				Object d = toDestroy[i].Key;
				toDestroy.RemoveAt(i--);
				DestroyNow(d);
			}
			// quitting, as Unity does at the end of the frame it was asked in: every object disabled, then destroyed
			if (quit) {
				// No OnApplicationQuit is sent here, unlike Unity, which sends it to behaviours
				// before quitting.
				foreach (GameObject g in objects.ToArray()) if (g.transform.parentT == null) DestroyNow(g);
				loads.Clear();
			}
			while (loads.Count > 0) {
				var l = loads[0];
				loads.RemoveAt(0);
				LoadNow(l.Key, l.Value, true);
			}
			coroutines.RemoveAll(c => c.done);
			Input.EndFrame();
			Time.time += Time.deltaTime;
			// Advances by frameTime each step, not by wall-clock time as in Unity.
			Time.realtimeSinceStartup += frameTime;
			Time.frameCount++;
		}

		public static void Reset() {
			foreach (GameObject g in objects) {
				g.destroyed = true;
				foreach (Component c in g.components) c.destroyed = true;
			}
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); toDestroy.Clear();
			scenes.Clear(); loads.Clear(); deferred.Clear(); exceptions.Clear();
			deferring = prefabMode = 0;
			fixedAccum = 0;
			quit = false;
			Time.time = Time.realtimeSinceStartup = Time.levelStart = 0;
			Time.timeScale = 1;
			Time.fixedDeltaTime = 0.02f;
			Time.frameCount = 0;
			Application.loadedLevel = -1;
			Application.loadedLevelName = null;
			Input.Clear();
			GUILayout.clicks.Clear();
			Resources.assets.Clear();
		}

		static void LoadNow(int index, bool additive, bool message) {
			if (index < 0 || index >= scenes.Count) { Debug.LogError("Level " + index + " couldn't be loaded because it has not been registered"); return; }
			if (!additive)
				foreach (GameObject g in objects.ToArray())
					if (g.transform.parentT == null && !g.keep) DestroyNow(g);
			if (!additive) {
				Application.loadedLevel = index;
				Application.loadedLevelName = scenes[index].Key;
				Time.levelStart = Time.time;
			}
			Build(scenes[index].Value);
			if (additive) return;
			if (message)
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (Live(mb) && FindMethod(mb.GetType(), "OnLevelWasLoaded", true).m != null) Call(mb, "OnLevelWasLoaded", index);
		}

		static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.awoken && mb.isEnabled && mb.go.activeInHierarchy; }

		static void RunStarts() {
			bool again = true;
			while (again) {
				again = false;
				foreach (MonoBehaviour mb in behaviours.ToArray()) {
					if (mb.started || !Live(mb)) continue;
					mb.started = again = true;
					if (Call(mb, "Start", null) is IEnumerator e) mb.StartCoroutine(e);
				}
			}
		}

		static void Phase(string message) {
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && Live(mb) && FindMethod(mb.GetType(), message, false).m != null) Call(mb, message, null);
		}

		// phase 0: after FixedUpdate, 1: after Update
		static void Resume(int phase) {
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done) continue;
				if (!co.owner || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				object w = co.wait;
				bool ready;
				// Every value not tested in this chain resumes after Update of a later frame;
				// Unity resumes a yielded WaitForEndOfFrame at the end of the same frame instead.
				if (w is WaitForFixedUpdate) ready = phase == 0;
				else if (phase != 1 || co.frame == Time.frameCount) ready = false;
				else if (w is WaitForSeconds) ready = Time.time >= co.until;
				else if (w is Coroutine c) ready = c.done;
				else if (w is WWW www) ready = www.isDone;
				else ready = true;
				if (ready) Advance(co);
			}
		}

		internal static void Advance(Coroutine co) {
			co.frame = Time.frameCount;
			while (!co.done) {
				IEnumerator top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); } catch (Exception e) { Report(e); co.done = true; return; }
				if (co.done) return;
				if (!moved) {
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
				co.wait = y;
				if (y is WaitForSeconds ws) co.until = Time.time + ws.seconds;
				return;
			}
		}

		internal static void Added(MonoBehaviour mb) {
			behaviours.Add(mb);
			if (deferring > 0) deferred.Add(mb);
			else if (mb.go.activeInHierarchy) Awaken(mb);
		}

		static void Awaken(MonoBehaviour mb) {
			mb.awoken = true;
			Call(mb, "Awake", null);
			if (mb.isEnabled && !mb.destroyed && mb.go.activeInHierarchy && !mb.enabledCalled) Enable(mb);
		}
		static void Enable(MonoBehaviour mb) { mb.enabledCalled = true; Call(mb, "OnEnable", null); }
		static void Disable(MonoBehaviour mb) { mb.enabledCalled = false; Call(mb, "OnDisable", null); }

		internal static void ChangeEnabled(Behaviour b, bool value) {
			b.isEnabled = value;
			if (!(b is MonoBehaviour mb) || !mb.awoken || mb.destroyed || !mb.go.activeInHierarchy) return;
			if (value && !mb.enabledCalled) Enable(mb);
			else if (!value && mb.enabledCalled) Disable(mb);
		}

		internal static void ChangeActive(GameObject g, Action change) {
			var tree = new List<GameObject>();
			foreach (Component t in g.InChildren(typeof(Transform), true)) tree.Add(t.go);
			var before = tree.ConvertAll(o => o.activeInHierarchy);
			change();
			if (g.asset) return;
			for (int i = 0; i < tree.Count; i++) {
				GameObject o = tree[i];
				bool now = o.activeInHierarchy;
				if (now == before[i]) continue;
				foreach (Component c in o.components.ToArray()) {
					if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
					if (now) {
						if (!mb.awoken) { if (deferring == 0) Awaken(mb); }
						else if (mb.isEnabled && !mb.enabledCalled) Enable(mb);
					} else {
						if (mb.enabledCalled) Disable(mb);
						StopCoroutines(mb);
					}
				}
			}
		}

		internal static void DestroyNow(Object obj) {
			if (!obj) return;
			if (obj is GameObject g) {
				foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.go);
				foreach (Component c in g.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				g.transform.parentT?.children.Remove(g.transform);
				objects.Remove(g);
				g.transform.destroyed = g.destroyed = true;
			} else if (obj is Transform) {
				// Destroying a Transform removes its whole GameObject here; Unity refuses and logs
				// an error asking for the GameObject to be destroyed instead.
				DestroyNow(((Transform)obj).go);
			} else if (obj is Component c) {
				if (c is MonoBehaviour mb) {
					if (mb.enabledCalled) Disable(mb);
					if (mb.awoken) Call(mb, "OnDestroy", null);
					behaviours.Remove(mb);
					StopCoroutines(mb);
					invokes.RemoveAll(i => i.owner == mb);
				}
				c.go.components.Remove(c);
				c.destroyed = true;
			} else obj.destroyed = true;
		}

		internal static void Send(IList<GameObject> gos, string name, object value, SendMessageOptions options) {
			bool any = false;
			foreach (GameObject g in gos) {
				if (!g || !g.activeInHierarchy) continue;
				foreach (Component c in g.components.ToArray()) {
					if (!(c is MonoBehaviour mb) || mb.destroyed || FindMethod(mb.GetType(), name, value != null).m == null) continue;
					any = true;
					if (Call(mb, name, value) is IEnumerator e && mb.go.activeInHierarchy) mb.StartCoroutine(e);
				}
			}
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// Calls a message method found by name, whatever its access, with 0 or 1 argument; exceptions are logged as Unity does.
		internal static object Call(MonoBehaviour mb, string name, object arg) {
			var found = FindMethod(mb.GetType(), name, arg != null);
			if (found.m == null) return null;
			try {
				return found.m.Invoke(mb, found.args == 0 ? null : new[] { arg });
			} catch (Exception e) {
				Report(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
				return null;
			}
		}

		static Dictionary<(Type, string, bool), (MethodInfo m, int args)> methods = new Dictionary<(Type, string, bool), (MethodInfo, int)>();
		internal static (MethodInfo m, int args) FindMethod(Type type, string name, bool withArg) {
			if (methods.TryGetValue((type, name, withArg), out var cached)) return cached;
			MethodInfo found = null, other = null;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name || m.GetParameters().Length > 1 || m.IsGenericMethodDefinition) continue;
					if ((m.GetParameters().Length == 1) == withArg) { found = m; break; }
					if (other == null) other = m;
				}
			found = found ?? other;
			return methods[(type, name, withArg)] = (found, found == null ? 0 : found.GetParameters().Length);
		}

		static void StopCoroutines(MonoBehaviour mb) { foreach (Coroutine c in coroutines) if (c.owner == mb) c.done = true; }

		internal static void Report(Exception e) {
			exceptions.Add(e);
			Debug.LogException(e);
		}

		internal static T[] Cast<T>(List<Component> list) {
			var a = new T[list.Count];
			for (int i = 0; i < list.Count; i++) a[i] = (T)(object)list[i];
			return a;
		}
	}
}
