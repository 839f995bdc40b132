/*
 * Toggles either music or sound effects, chosen by music, when its button is pressed, and each
 * frame mirrors the current state on a selectable button and label. Selected means off: music
 * stopped or sound muted. Every toggle is reported to both ZalvovexAnalytics and GA design events.
 */
using UnityEngine;

[RequireComponent(typeof(NGUIButtonChecker))]
public class NGUIMusicToggleButton : MonoBehaviour {
	
	public NGUISelectableButton sbutton;
	
	private NGUIButtonChecker checker;
	
	public UILabel label;
	
	public bool music = true;
	
	// Use this for initialization
	void Awake()
	{
		checker = GetComponent<NGUIButtonChecker>();
	}
	
	// Update is called once per frame
	void Update () {
		
		CheckButton();
		
		// The refresh runs before the press check, so a toggle shows up on the next frame.
		if(checker.PressedOnce())
		{
			Toggle();
		}
	}
	
	private void CheckButton()
	{
		// Both the selected state and the label are refreshed only when sbutton is assigned.
		if(sbutton)
		{
			if(music)
			{
				sbutton.SetSelected(MusicManager.Instance.stopped);
				label.text = "MUSIC: " + (MusicManager.Instance.stopped ? "OFF" : "ON");
			}
			else
			{
				sbutton.SetSelected(ZalvovexUtils.Singleton<VolumeManager>.Instance.muted);
				label.text = "SOUND: " + (ZalvovexUtils.Singleton<VolumeManager>.Instance.muted ? "OFF" : "ON");
			}
		}
	}
	
	private void Toggle()
	{
		if(music)
		{
			MusicManager.Instance.stopped = !MusicManager.Instance.stopped;
			ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.Action("music", "stopped", MusicManager.Instance.stopped);
			if(MusicManager.Instance.stopped)
				GA.API.Design.NewEvent("music:stopped");
			else
				GA.API.Design.NewEvent("music:started");
		}
		else
		{
			ZalvovexUtils.Singleton<VolumeManager>.Instance.muted = !ZalvovexUtils.Singleton<VolumeManager>.Instance.muted;
			ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.Action("volume", "muted", ZalvovexUtils.Singleton<VolumeManager>.Instance.muted);
			if(ZalvovexUtils.Singleton<VolumeManager>.Instance.muted)
				GA.API.Design.NewEvent("volume:muted");
			else
				GA.API.Design.NewEvent("volume:unmuted");
		}
	}
}
