/*
 * A purchase of amount units adds amount times amountToAdd of the chosen resource, e.g. 3 × 1 = 3,
 * then saves gold.
 */
using UnityEngine;

public class AddResourceOnBuy : MonoBehaviour {
	[ResourcePopup.PopUp]
	public string resource;
	[GameVar("Hány darabot kapsz egy vásárlással")]
	public float amountToAdd = 1;

	void OnBuy(int amount) {
		ZalvovexUtils.Singleton<ResourceManager>.Instance.AddResource(resource, amount * amountToAdd, ResourceManager.AdditionSource.purchase);
		ZalvovexUtils.Singleton<ResourceManager>.Instance.SaveGold();
	}
}
