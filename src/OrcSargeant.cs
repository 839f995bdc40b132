/*
 * Drives a sergeant NPC's proximity dialogue. It uses the OrcSpeechData lines: entry 0 is a bubble
 * greeting, the middle entries form a chain of popups, and the last entry becomes a bubble
 * message. RareUpdate checks distance and line of sight to the player. It then moves through three
 * per-instance flags: greeting shown, close approach visited, and final message shown. StartSpeech
 * shows one popup per line and chains through the lines on Continue.
 */
using UnityEngine;
using System.Collections.Generic;
using static ShmUtils;

/// <summary>
/// This is the orc that talks with the player. Walking close to him will start
/// a kind of NPC interaction.
/// </summary>
public class OrcSargeant : RareUpdateable {

	public float bubbleRadius = 5;
	public float messageRadius = 2;
	bool visited;
	bool callSoundPlayed;
	bool finalMsgDisplayed;
	public AudioClip[] sounds;
	/// <summary>
	/// Static, so the sound rotation is shared by every sergeant.
	/// </summary>
	static int lastSound;
	
	public static OrcSargeant Instance = null;

	public AudioClip GetSound() {
		// Round-robin starting after index 0, so with three clips the first call returns clip 1.
		lastSound = (lastSound + 1) % sounds.Length;
		return sounds[lastSound];
	}

	void Start() {
		Instance = this;
		visited = false;
		callSoundPlayed = false;
		finalMsgDisplayed = false;
	}

	public static string GetText(int idx) {		
		return OrcSargeant.GetText(Singleton<OrcSpeechData>.Instance.speech, idx);
	}

	public static string GetText(List<string> speech, int idx) {		
		if (speech != null && idx < speech.Count) {
			return speech[idx];
		}
		return "NO TEXT DEFINED";
	}

	public static string GetLastText(List<string> speech) {		
		if (speech != null && speech.Count > 0) {
			return speech[speech.Count - 1];
		}
		return "NO TEXT DEFINED";
	}

	protected override void RareUpdate() {
		// Dialogue only advances in the Normal update mode.
		if (currentUpdateMode == UpdateMode.Normal) {
			var orcPos = TileBase.WorldToLocal(cachedTransform.position);
			var playerPos = PlayerMover.GetPlayerHitable().lastPos;
			//check if player is in radius of sgt
			if (ZalvovexMath.CircleContainsPoint(playerPos, bubbleRadius, orcPos)
				&& NTDSettings.IsInLineOfSightNoCollider(orcPos, playerPos, false, true)) {
				//player visited sgt first time
				if (!visited && !finalMsgDisplayed) {
					GetComponent<SpeechBubble>().SetText(GetText(0), 0);
					// Never reset after Start, so the call sound plays at most once per sergeant.
					if (!callSoundPlayed) {
						callSoundPlayed = true;
						var sound = GetSound();
						GetComponent<AudioController>().PlayOnce(sound);
					}
				}
				//continue sgt speech
				if (
					!visited &&
					ZalvovexMath.CircleContainsPoint(playerPos, messageRadius, TileBase.WorldToLocal(transform.position)) && !finalMsgDisplayed
				) {
					// Set before the popup so the close-range branch cannot fire again while the
					// player stays nearby.
					visited = true;
					var speech = Singleton<OrcSpeechData>.Instance.speech;
					if (speech != null) {
						// Popups start at entry 1 only when a middle line exists between the
						// greeting and the last line.
						if (speech.Count > 2) {
							StartSpeech(1);
						}
						if (speech.Count > 1) {
							GetComponent<SpeechBubble>().SetText(GetLastText(speech), 0);
							// Once set, neither the greeting nor the popups return, even after the
							// player leaves and comes back.
							finalMsgDisplayed = true;
						}
					}
				}
			} else {
				// Runs on every update while the player is out of range or out of sight, clearing
				// the bubble and allowing a new close approach.
				GetComponent<SpeechBubble>().Remove();
				visited = false;
			}
		}
	}

	float nextSoundTime;

	public void StartSpeech(int id) {
		// The realTime gate keeps sounds from overlapping while the last clip is still playing.
		if (ZalvovexTime.realTime > nextSoundTime) {
			var sound = GetSound();
			NGUITools.PlaySound(sound);
			nextSoundTime = ZalvovexTime.realTime + sound.length;
		}
		NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor {
			cancelButton = "Skip",
			cancelHandler = () => {
				ZalvovexAnalytics.Instance.Action("orcSpeechSkip", "id", id);
				ZalvovexAnalytics.GAAction("orcSpeechSkip:" + TileBase.Instance.saveName);
				MenuManager.Instance.Back();
			},
			yesButton = "Continue",
			title = "Orc Sergeant",
			talkerHead = "sgt dialog",
			mainText = GetText(id),
			yesHandler = () => {
				// With 5 lines, popups cover ids 1 to 3; at id 3, 5 <= 5 closes the menu instead
				// of chaining.
				if (Singleton<OrcSpeechData>.Instance.speech.Count <= id + 2) {
					ZalvovexAnalytics.Instance.Action("orcSpeechRead");
					ZalvovexAnalytics.GAAction("orcSpeechRead:" + TileBase.Instance.saveName);
					MenuManager.Instance.Back();
					if (ZalvovexTime.realTime > nextSoundTime) {
						var sound = GetSound();
						NGUITools.PlaySound(sound);
						nextSoundTime = ZalvovexTime.realTime + sound.length;
					}
				} else {
					StartSpeech(id + 1);
				}
			}
		});
	}
}
