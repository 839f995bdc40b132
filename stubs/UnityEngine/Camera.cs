// Stand-in for Unity's Camera and Screen: a plain perspective/orthographic projection from the camera's transform; nothing is rendered.
namespace UnityEngine {
	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public Rect rect = new Rect(0, 0, 1, 1);
		internal Shader replacementShader;

		// The first enabled camera tagged MainCamera.
		public static Camera main {
			get {
				foreach (Camera c in (Camera[])Object.FindObjectsOfType(typeof(Camera))) if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}
		public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }
		public Rect pixelRect {
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public float aspect { get { Rect r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; } }

		/// <summary>
		/// replacementTag is ignored here; Unity renders only objects whose shader has a matching
		/// value for that tag.
		/// </summary>
		public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; }

		// Half the view's width and height at distance z in front of the camera.
		Vector2 HalfSize(float z) {
			float hh = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(hh * aspect, hh);
		}
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfSize(local.z);
			return new Vector3((local.x / half.x + 1f) * 0.5f, (local.y / half.y + 1f) * 0.5f, local.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			Vector2 half = HalfSize(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Vector3 ViewportToScreenPoint(Vector3 p) {
			Rect r = pixelRect;
			return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) {
			Rect r = pixelRect;
			return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
		}
		public Ray ScreenPointToRay(Vector3 position) {
			position.z = nearClipPlane;
			Vector3 origin = ScreenToWorldPoint(position);
			return new Ray(origin, orthographic ? transform.rotation * Vector3.forward : origin - transform.position);
		}
	}

	public static class Screen {
		/// <summary>
		/// Fixed at 1280×720 until SetResolution; Unity reports the real window size.
		/// </summary>
		static int w = 1280, h = 720;
		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static float dpi = 96f;
		/// <summary>
		/// fullscreen is ignored here.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; }
	}
}
