/*
 * Removes ads permanently when an OnBuy message arrives; the amount is ignored.
 */
using UnityEngine;


public class DisableAdsOnBuy : MonoBehaviour {

	void OnBuy(int amount) {
		AdManager.Instance.RemoveAdsPermanently();
	}
}
