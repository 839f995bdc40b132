// Stand-in for UnityEngine.Resources and TextAsset: loads the files shipped under Assets/Resources, or assets the driver added in code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
	public class TextAsset : Object {
		public byte[] bytes { get; set; }
		public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart((char)0xFEFF); } }
	}

	public static class Resources {
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// Stand-in only: an asset built in code (a prefab, a ScriptableObject) that Load finds under path.
		public static void Add(string path, Object asset) { assets[path] = asset; }

		public static Object Load(string path, Type systemTypeInstance) {
			if (assets.TryGetValue(path, out Object asset)) return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string full = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
				if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full) && !f.EndsWith(".meta") && !f.EndsWith(".cs"))
					return new TextAsset { name = Path.GetFileName(full), bytes = File.ReadAllBytes(f) };
			return null;
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object LoadAssetAtPath(string assetPath, Type type) { return null; }
		public static void UnloadUnusedAssets() { }
	}
}
