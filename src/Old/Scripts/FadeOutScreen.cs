/*
 * Draws a full-screen black overlay that fades in over fadeTime, stays opaque for blankTime and
 * fades out over fadeTime. Fade creates a GameObject kept across scene loads, which destroys
 * itself once all three phases have passed.
 */
using UnityEngine;

public class FadeOutScreen : MonoBehaviour
{
	static Texture2D _tex;
	
	float startTime;
	
	public float fadeTime;
	public float blankTime;
	
	public static void Fade(float fadeTime, float blankTime)
	{
		var obj = new GameObject("fade");
		DontDestroyOnLoad(obj);
		var c = obj.AddComponent<FadeOutScreen>();
		c.fadeTime = fadeTime;
		c.blankTime = blankTime;
	}
	
	void Start()
	{
		startTime = ZalvovexTime.realTime;
	}
	
	void Update()
	{
		if(ZalvovexTime.realTime > startTime + (2.0f * fadeTime) + blankTime)
		{
			DestroyImmediate(gameObject);
		}
	}
	
	/// <summary>
	/// Lazily built 1×1 black texture shared by every instance; Apply with makeNoLongerReadable
	/// true drops its CPU-side copy.
	/// </summary>
	static Texture2D tex
	{
		get
		{
			if(_tex == null)
			{
				_tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
				_tex.filterMode = FilterMode.Point;
				_tex.wrapMode = TextureWrapMode.Clamp;
				_tex.SetPixel(0, 0, Color.black);
				_tex.Apply(false, true);
			}
			return _tex;
		}
	}
	
	
	void OnGUI()
	{
		var t = ZalvovexTime.realTime;
		var alpha = 0.0f;
		
		// Smoothstep-eased phases: with fadeTime 1 and blankTime 2, alpha rises to 1 over the
		// first second, holds until 3 s and falls to 0 by 4 s.
		if(t < startTime + fadeTime)
		{
			alpha = Mathf.InverseLerp(startTime, startTime + fadeTime, t);
			alpha = Mathf.SmoothStep(0, 1, alpha);
		}
		else if(t >= startTime + fadeTime && t < startTime + fadeTime + blankTime)
		{
			alpha = 1;
		}
		else
		{
			alpha = Mathf.InverseLerp(startTime + fadeTime + blankTime, startTime + (fadeTime * 2.0f) + blankTime, t);
			alpha = (1 - Mathf.SmoothStep(0, 1, alpha));
		}
		
		alpha = Mathf.Clamp01(alpha);
		
		var curClr = GUI.color;
		var curDepth = GUI.depth;
		GUI.color = new Color(0, 0, 0, alpha);
		GUI.depth = 1000;
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), tex);
		GUI.color = curClr;
		GUI.depth = curDepth;
	}
}
