// Stand-in for NGUI's TweenPosition (NGUI 2.x): tweens the local position of its object.
using UnityEngine;

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;

	public Vector3 position {
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	protected override void Apply(float factor) {
		position = Vector3.Lerp(from, to, factor);
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos) {
		TweenPosition tween = Begin<TweenPosition>(go, duration);
		tween.from = tween.position;
		tween.to = pos;
		return tween;
	}
}
