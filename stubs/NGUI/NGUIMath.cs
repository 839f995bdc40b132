// Stand-in for NGUI's NGUIMath (NGUI 2.x): atlas texture coordinates, widget bounds and the momentum spring.
using UnityEngine;

public static class NGUIMath {
	// Pixel rect (top-left origin, as atlases are laid out) to texture coordinates (bottom-left origin).
	public static Rect ConvertToTexCoords(Rect rect, int width, int height) {
		// A zero width or height gives infinite or NaN coordinates here; NGUI returns the rect
		// unchanged then.
		return new Rect(rect.x / width, 1f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans) {
		return CalculateRelativeWidgetBounds(trans, trans);
	}

	// Bounds of the enabled widgets on active objects under child, in root's local space.
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child) {
		return WidgetBounds(root, child);
	}

	// The same in world space.
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans) {
		return WidgetBounds(null, trans);
	}

	static Bounds WidgetBounds(Transform root, Transform child) {
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		foreach (UIWidget w in child.GetComponentsInChildren<UIWidget>()) {
			if (!w.enabled) continue;
			Vector2 half = w.relativeSize * 0.5f;
			for (int i = 0; i < 4; i++) {
				Vector3 c = w.transform.TransformPoint(new Vector3(i % 2 == 0 ? -half.x : half.x, i < 2 ? -half.y : half.y, 0f));
				if (root != null) c = root.InverseTransformPoint(c);
				if (any) b.Encapsulate(c);
				else b = new Bounds(c, Vector3.zero);
				any = true;
			}
		}
		return b;
	}

	// velocity is a distance a frame (at 60 frames a second); it decays by strength per second.
	// Returns the distance covered over deltaTime and leaves the decayed velocity.
	public static Vector2 SpringDampen(ref Vector2 velocity, float strength, float deltaTime) {
		float keep = Mathf.Exp(-strength * deltaTime);
		Vector2 offset = velocity * (60f * (1f - keep) / strength);
		velocity *= keep;
		return offset;
	}
}
