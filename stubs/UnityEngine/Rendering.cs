// Stand-in for Unity's rendering types (renderers, materials, shaders, meshes, textures, terrain, lights, Graphics): they keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine {
	public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }
	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Renderer : Component {
		bool isEnabled = true;
		Material[] shared = new Material[0];
		bool instanced;
		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public Material sharedMaterial {
			get { return shared.Length > 0 ? shared[0] : null; }
			set { shared = new Material[] { value }; instanced = false; }
		}
		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); instanced = false; } }
		// As in Unity, reading material(s) gives this renderer its own copies.
		public Material[] materials {
			get {
				if (!instanced) {
					for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = new Material(shared[i]);
					instanced = true;
				}
				return (Material[])shared.Clone();
			}
			set { sharedMaterials = value; instanced = true; }
		}
		public Material material {
			get { if (shared.Length == 0) return null; return materials[0]; }
			set { sharedMaterial = value; instanced = true; }
		}
		public Bounds bounds {
			get {
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = mf.sharedMesh.bounds;
				Vector3 min = local.min, max = local.max, p = transform.position, s = transform.lossyScale;
				Quaternion r = transform.rotation;
				Bounds b = new Bounds(p + r * Vector3.Scale(min, s), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(p + r * Vector3.Scale(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z), s));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer {
		Vector3[] positions = new Vector3[2];
		public void SetVertexCount(int count) { System.Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public class TrailRenderer : Renderer {
		public float time = 5f;
	}

	public class Shader : Object {
		static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		internal static Dictionary<string, Color> globalColors = new Dictionary<string, Color>();
		public static Shader Find(string name) {
			Shader s;
			// Any name gives a shader here, a new one kept for later calls, while Unity's
			// Shader.Find returns null for a shader it cannot find.
			if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
		public static void SetGlobalColor(string propertyName, Color color) { globalColors[propertyName] = color; }
	}

	public class Material : Object {
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; colors["_Color"] = Color.white; textures["_MainTex"] = null; }
		public Material(Material source) {
			name = source.name; shader = source.shader;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// True only for properties set on this material or copied from its source, with _Color and
		/// _MainTex set by the shader constructor, while Unity asks the shader.
		/// </summary>
		public bool HasProperty(string propertyName) {
			return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || textures.ContainsKey(propertyName);
		}
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		public Color GetColor(string propertyName) { Color c; colors.TryGetValue(propertyName, out c); return c; }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float f; floats.TryGetValue(propertyName, out f); return f; }
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { Texture t; textures.TryGetValue(propertyName, out t); return t; }
	}

	public class Mesh : Object {
		Vector3[] verts = new Vector3[0];
		int[] tris = new int[0];
		// As in Unity, assigning null leaves the mesh without them: reading gives an empty array.
		public Vector3[] vertices { get { return verts; } set { verts = value ?? new Vector3[0]; } }
		public int[] triangles { get { return tris; } set { tris = value ?? new int[0]; } }
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv1, uv2;
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Color[] colors = new Color[0];
		public Bounds bounds;
		/// <summary>
		/// Always true here; in Unity a mesh imported without read/write access reports false.
		/// </summary>
		public bool isReadable { get { return true; } }
		public void MarkDynamic() { }
		public void Clear() {
			vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; uv1 = uv2 = null;
			normals = new Vector3[0]; tangents = new Vector4[0]; colors = new Color[0];
		}
		public void RecalculateBounds() {
			if (vertices == null || vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals() {
			var n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3) {
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;
		/// <summary>
		/// Returns the shared mesh itself, while Unity's mesh getter first replaces it with a copy
		/// owned by this filter.
		/// </summary>
		public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Texture : Object {
		protected int w, h;
		public int width { get { return w; } }
		public int height { get { return h; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture {
		Color[] pixels;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			w = width; h = height; pixels = new Color[width * height];
		}
		public void SetPixel(int x, int y, Color color) { pixels[y * w + x] = color; }
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		// Takes the size from a PNG's header; the pixels are not decoded.
		public bool LoadImage(byte[] data) {
			// JPG and any other data give false here, while Unity's LoadImage also accepts JPG.
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			pixels = new Color[w * h];
			return true;
		}
	}

	public class RenderTexture : Texture {
		public void DiscardContents(bool discardColor, bool discardDepth) { }
	}

	public static class Graphics {
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public class TerrainData : Object {
		float[,] heights = new float[33, 33];
		public Vector3 size = new Vector3(2000, 600, 2000);
		/// <summary>
		/// Any size is taken as given, while Unity rounds and clamps the resolution to a power of
		/// two plus one.
		/// </summary>
		public int heightmapResolution { get { return heights.GetLength(0); } set { heights = new float[value, value]; } }
		public int heightmapWidth { get { return heights.GetLength(1); } }
		public int heightmapHeight { get { return heights.GetLength(0); } }
		public void SetHeights(int xBase, int yBase, float[,] values) {
			for (int y = 0; y < values.GetLength(0); y++)
				for (int x = 0; x < values.GetLength(1); x++) heights[yBase + y, xBase + x] = values[y, x];
		}
	}

	public class Terrain : Behaviour {
		public TerrainData terrainData;
		public static Terrain activeTerrain { get { return (Terrain)Object.FindObjectOfType(typeof(Terrain)); } }
		public Vector3 GetPosition() { return transform.position; }
		public void Flush() { }
	}

	public enum LightType { Spot, Directional, Point }

	public class Light : Behaviour {
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float range = 10f;
	}

	public static class QualitySettings {
		public static int masterTextureLimit;
	}

	public static class SystemInfo {
		/// <summary>
		/// string.GetHashCode is randomized per process on .NET, so this id changes between runs,
		/// while Unity's stays fixed for a device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return System.Environment.MachineName.GetHashCode().ToString("x8"); } }
		public static string deviceModel { get { return System.Environment.OSVersion.ToString(); } }
	}
}
