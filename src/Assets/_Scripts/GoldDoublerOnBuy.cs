/*
 * When OnBuy is invoked, sets ResourceManager.hasGoldDoubler to true, ignoring the amount.
 */
using UnityEngine;

public class GoldDoublerOnBuy : MonoBehaviour
{
	void OnBuy(int amount)
	{
		ResourceManager.hasGoldDoubler.value = true;
	}
}
