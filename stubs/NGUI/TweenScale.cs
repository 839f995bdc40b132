// Stand-in for NGUI's TweenScale (NGUI 2.x): tweens the local scale of its object.
using UnityEngine;

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Apply(float factor) {
		transform.localScale = Vector3.Lerp(from, to, factor);
	}
}
