// Stand-in for NGUI's TweenAlpha (NGUI 2.x): tweens the alpha of the widget on its object.
using UnityEngine;

public class TweenAlpha : UITweener {
	public float from = 1f;
	public float to = 1f;
	UIWidget mWidget;

	public float alpha {
		get { return widget.alpha; }
		set { widget.alpha = value; }
	}

	UIWidget widget {
		get {
			if (mWidget == null) mWidget = GetComponent<UIWidget>();
			return mWidget;
		}
	}

	protected override void Apply(float factor) {
		alpha = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha) {
		TweenAlpha tween = Begin<TweenAlpha>(go, duration);
		tween.from = tween.alpha;
		tween.to = alpha;
		return tween;
	}
}
