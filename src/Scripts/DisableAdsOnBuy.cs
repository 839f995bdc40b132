using UnityEngine;

using MiniJSON;

public class DisableAdsOnBuy : MonoBehaviour {

	void OnBuy(int amount) {
		AdManager.Instance.RemoveAdsPermanently();
	}
}
