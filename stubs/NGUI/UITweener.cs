// Stand-in for NGUI's UITweener (NGUI 2.x): moves a factor from 0 to 1 (or back) over its duration each Update, eased, and applies it.
using UnityEngine;

/// <summary>
/// Each Update advances a factor by elapsed time divided by duration, then wraps it (Loop),
/// reflects it (PingPong), or clamps it, disables itself and sends callWhenFinished (Once), before
/// easing it and calling Apply.
/// </summary>
public abstract class UITweener : MonoBehaviour {
	public enum Method { Linear, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public GameObject eventReceiver;
	public string callWhenFinished;

	float mFactor;
	float mDirection = 1f;
	float mLastTime;

	protected abstract void Apply(float factor);

	public void Play(bool forward) {
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void Reset() {
		mFactor = mDirection > 0f ? 0f : 1f;
		Sample();
	}

	protected static T Begin<T>(GameObject go, float duration) where T : UITweener {
		T tween = go.GetComponent<T>();
		if (tween == null) tween = go.AddComponent<T>();
		tween.duration = duration;
		tween.mDirection = 1f;
		tween.mFactor = 0f;
		tween.enabled = true;
		return tween;
	}

	protected void OnEnable() {
		mLastTime = Time.realtimeSinceStartup;
	}

	protected void Update() {
		float now = Time.realtimeSinceStartup;
		float delta = ignoreTimeScale ? now - mLastTime : Time.deltaTime;
		mLastTime = now;
		mFactor += mDirection * delta / duration;

		bool finished = false;
		if (style == Style.Loop) {
			mFactor -= Mathf.Floor(mFactor);
		} else if (style == Style.PingPong) {
			if (mFactor > 1f) { mFactor = 2f - mFactor; mDirection = -1f; }
			if (mFactor < 0f) { mFactor = -mFactor; mDirection = 1f; }
		} else if (mFactor > 1f || mFactor < 0f) {
			mFactor = Mathf.Clamp01(mFactor);
			finished = true;
		}
		Sample();

		if (finished) {
			enabled = false;
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	void Sample() {
		float f = mFactor;
		if (method == Method.EaseInOut) f = 0.5f - 0.5f * Mathf.Cos(f * Mathf.PI);
		Apply(f);
	}
}
