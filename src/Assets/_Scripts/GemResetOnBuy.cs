/*
 * When OnBuy is invoked, resets gems through Gem.ResetGems, ignoring the amount.
 */
using UnityEngine;

public class GemResetOnBuy : MonoBehaviour
{
	void OnBuy(int amount)
	{
		Gem.ResetGems();
	}
}
