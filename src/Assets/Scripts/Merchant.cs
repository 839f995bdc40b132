/*
 * A static nearPlayer flag gates buying, and CanBuyItems is also true with no TileBase or when the
 * store is always available. Each rare update recomputes the flag from the player's cached
 * position. Inside speechRadius with line of sight the merchant greets once with bubble and sound.
 * Inside radius it opens the store once.
 */
using UnityEngine;

public class Merchant: RareUpdateable {
	[GameVar(true)]
	public float radius = 3;
	[GameVar(true)]
	public float speechRadius = 5;
	private bool seen;
	private bool visited;
	[GameVar(true)]
	public string helloText;
	public AudioClip helloSound;
	[GameVar(true)]
	public bool useSpeechBubble;

	public static bool nearPlayer = false;

	public static bool CanBuyItems() {
		return nearPlayer || !ShmUtils.Singleton<TileBase>.Instance || ShmUtils.Singleton<NTDSettings>.Instance.playerSettings.storeAlwaysAvailable;
	}

	void OnDrawGizmosSelected() {
		Gizmos.DrawWireSphere(transform.position, radius);
		Gizmos.DrawWireSphere(transform.position, speechRadius);
	}

	void Start() {
		seen = false;
		visited = false;
	}

	void OnMenuChange() {
		//We're leaving, no dialog box open
		if(ShmUtils.Singleton<MenuManager>.Instance.currentMenu == MenuManager.Menu.World) {
			nearPlayer = true;
		}
	}

	void OnDestroy() {
		nearPlayer = false;
	}

	protected override void RareUpdate() {
		if(ShmTime.paused) {
			return;
		}

		// Reset first so only a merchant that finds the player nearby sets it; nearPlayer is
		// tested only when nearSpeech holds, so line of sight is required for both.
		nearPlayer = false;
		bool nearSpeech = false;
		if(currentUpdateMode == UpdateMode.Normal) {
			Vector2 p = TileBase.WorldToLocal(transform.position);
			Vector2 p2 = PlayerMover.cachedPlayerLastPos;
			nearSpeech = ShmMath.CircleContainsPoint(p, speechRadius, p2) && NTDSettings.IsInLineOfSightNoCollider(p, p2);
			if(nearSpeech) {
				nearPlayer = ShmMath.CircleContainsPoint(p, radius, p2);
			}
		}

		if(nearSpeech) {
			if(!seen) {
				seen = true;
				if(useSpeechBubble) {
					GetComponent<SpeechBubble>().SetText(helloText);
				}

				NGUITools.PlaySound(helloSound);
			}
			if(nearPlayer && !visited) {
				if(useSpeechBubble) {
					GetComponent<SpeechBubble>().Remove();
				}
				visited = true;
				ShmUtils.Singleton<MenuManager>.Instance.ChangeMenu(MenuManager.Menu.Store);
			}
		}
	}
}
