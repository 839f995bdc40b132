/*
 * Plays a comic as a sequence of strips on the Comic menu. Each strip's image is loaded from raw
 * bytes, its panel is faded in, the code waits for a press of its button, then fades the panel
 * out. Update only sets the shared advance flag, which the DoComic coroutine consumes. Music is
 * stopped for the duration unless it was already stopped. At the end the texture is cleared,
 * unused assets are unloaded and the callback runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class NGUIComicStrip : ZalvovexUtils.Singleton <NGUIComicStrip> {
	[GameVar (true, "")]				public float comicFadeTime = 2;
	
	public UITexture	texture;
	public UILabel		label;
	public NGUIButtonChecker button;
	bool advance;
	
	public AudioClip [] sounds;
	
	[Serializable]
	public class ComicStripInfo {
		public string 		texture;
		[Multiline]public string 		text;
		
		public int width = 1920;
		public int height = 948;
	}
	/// <summary>
	/// Loads a Comic asset from Resources under "Comics/" and plays its strips; if the asset is
	/// missing it only logs an error and the callback never runs.
	/// </summary>
	public static void StartComic (string comicName, Comic.OnComicFinished callback) {
		var comicObject = Resources.Load <Comic> ("Comics/" + comicName);
		if (comicObject != null) {
			StartComic (comicObject.strips, callback);
		} else {
			Debug.LogError ("comic " + comicName + " not found");
		}
	}
	
	/// <summary>
	/// Displays a comic on the screen.
	/// </summary>
	/// <param name="strips">Comic strips.</param>
	/// <param name="callback">A function to call when the comic finishes or the player skips the comic.
	/// You should not touch any NGUI elements in this callback.</param>
	public static void StartComic (List <ComicStripInfo> strips, Comic.OnComicFinished callback) {
		ZalvovexUtils.Singleton <MenuManager>.Instance.ChangeMenu (MenuManager.Menu.Comic, true, true);
		var comicStrip = ZalvovexUtils.Singleton <NGUIComicStrip>.Instance;
		// If the singleton reports no instance, the component is taken from the GUI object
		// registered for the Comic menu.
		if (comicStrip == null) {
			comicStrip = ZalvovexUtils.Singleton <MenuManager>.Instance.menus.Find (o => o.menu == MenuManager.Menu.Comic).GUIObject.GetComponent <NGUIComicStrip> ();
		}
		
		comicStrip.StartCoroutine (comicStrip.DoComic (strips, callback));
	}
	
	
	void SetStrip (ComicStripInfo strip) {
		if (strip != null) {
			// Image bytes come from a TextAsset and are decoded with LoadImage, which replaces the
			// size passed to the constructor with the image's own size.
			var stripTexture = Resources.Load <TextAsset> ("Comics/textures/" + strip.texture);
			Texture2D texture = new Texture2D (strip.width, strip.height, TextureFormat.RGB24, false);
			texture.LoadImage (stripTexture.bytes);
			this.texture.mainTexture = texture;
			
			// The height scale follows the width scale; for a 1920x948 image the aspect ratio is
			// about 2.03, so y becomes x / 2.03.
			float aspectRatio = texture.width / (float) texture.height;
			this.texture.transform.localScale = new Vector3 (
				this.texture.transform.localScale.x, 
				this.texture.transform.localScale.x / aspectRatio, 
				1);

			label.text = strip.text;
		} else {
			this.texture.mainTexture = null;
		}
	}
	
	void Update () {
		if (button.PressedOnce ()) {
			advance = true;
		}
	}
	
	IEnumerator DoComic (List <ComicStripInfo> strips, Comic.OnComicFinished callback) {
		var wasPaused = MusicManager.Instance.stopped;
		if (!wasPaused) MusicManager.Instance.stopped = true;
		
		var pt = new PreciseTimer (this, true);		
		var panel = texture.panel;
		panel.alpha = 0;
		// Waits one frame with the panel fully transparent before the first strip is set.
		yield return null;
		
		for (int i = 0; i < strips.Count; ++i) {
			SetStrip (strips [i]);
			int sound = i;
			// Aligns the last sound with the last strip: with 5 sounds and 3 strips, strips 0, 1
			// and 2 play sounds 2, 3 and 4; with 2 sounds and 3 strips, the indices -1, 0 and 1
			// clamp to 0, 0 and 1.
			sound += (sounds.Length - strips.Count);
			sound = Mathf.Clamp (sound, 0, sounds.Length - 1);
			NGUITools.PlaySound (sounds [sound]);
			
			float startTime = ZalvovexTime.realTime;
			pt.Reset ();
			pt.AddGoal (comicFadeTime);
			while (!pt.GoalPassed ()) {
				float ratio = Mathf.InverseLerp (startTime, startTime + comicFadeTime, ZalvovexTime.realTime);
				panel.alpha = ZalvovexMath.SmoothStep (ratio, 0, 1);
				// During the first strip's fades the flag is cleared every frame, so that fade
				// cannot be skipped; on later strips a press cuts the fade short.
				if (i == 0) advance = false;
				if (advance) {
					advance = false;
					break;
				}
				yield return null;
			}
			panel.alpha = 1;
			while (!advance) yield return null;
			advance = false;
			
			startTime = ZalvovexTime.realTime;
			pt.Reset ();
			pt.AddGoal (comicFadeTime);
			while (!pt.GoalPassed ()) {
				float ratio = Mathf.InverseLerp (startTime, startTime + comicFadeTime, ZalvovexTime.realTime);
				panel.alpha = ZalvovexMath.SmoothStep (1 - ratio, 0, 1);
				if (i == 0) advance = false;
				if (advance) {
					advance = false;
					break;
				}
				yield return null;
			}
			panel.alpha = 0;
		}
		
		if (!wasPaused) MusicManager.Instance.stopped = false;
		
		SetStrip (null);
		Resources.UnloadUnusedAssets ();
		if (callback != null) callback ();
		// The callback can change menus, so the panel's existence is checked before it is made
		// fully visible again.
		if (panel) {
			panel.alpha = 1;
		}
	}

	
}
