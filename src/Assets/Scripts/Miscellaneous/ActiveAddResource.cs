/*
 * Item use adds an amount of a resource. With a positive timeout, it also shows an optional buff
 * icon and aura, adds the timeout to the item, and takes the same amount back once the timer
 * passes.
 */
using UnityEngine;
using System.Collections;

public class ActiveAddResource : MonoBehaviour {
	[ResourcePopup.PopUp]
	public string resource;
	[GameVar("hozz�adott er�forr�s mennyis�ge")]
	public float amount = 30;
	[GameVar("h�ny mp-ig akt�v ez a buff")]
	public float timeout;
	[GameVar(false, "")]
	public bool addBuffIcon;
	[GameVar]
	public string auraName;

	int resCode;

	void Start() {
		resCode = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType(resource).identifier;
	}

	public void	UseItem() {
		ZalvovexUtils.Singleton<ResourceManager>.Instance.AddResource(resCode, amount, ResourceManager.AdditionSource.itemUse);
		if (timeout > 0) {
			if (addBuffIcon) {
				// The sprite and the Item are looked up on this object first, then on its parent.
				var sprite = GetComponent<UISprite>();
				if (sprite == null)
					sprite = transform.parent.GetComponent<UISprite>();
				ZalvovexUtils.Singleton<NGUIBuffIconManager>.Instance.DisplayBuffIcon(sprite.atlas, sprite.spriteName, timeout);
			}
			if (!string.IsNullOrEmpty(auraName)) {
				ZalvovexUtils.Singleton<NGUIAuraManager>.Instance.DisplayAura(auraName, timeout);
			}
			StartCoroutine(RemoveBuff(resCode, amount, timeout));

			var item = GetComponent<Item>();
			if (item == null)
				item = transform.parent.GetComponent<Item>();
			if (item != null) {
				item.AddTimeout(timeout);
			}
		}
	}

	IEnumerator RemoveBuff(int resource, float amount, float delay) {
		var pt = new PreciseTimer(this);
		pt.AddGoal(delay);
		// The wait also ends when the player dies, so the amount is taken back at death rather
		// than after the full delay.
		while (!pt.GoalPassed() && !PlayerMover.GetPlayerHitable().IsDead()) {
			yield return null;
		}
		ZalvovexUtils.Singleton<ResourceManager>.Instance.UseResource(resource, amount);
	}
}
