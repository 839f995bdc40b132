// Stand-in for the in-app billing plugin (GlobalIAPManager, GlobalIAPInterface, GlobalIAPProduct): answers unpaid unless a test's call sets paid.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct GlobalIAPProduct
{
	public string promoID;
	public bool consumable;
	public bool enabled;
	public string priceString;
}

public class GlobalIAPInterface
{
	public enum BuyStatus
	{
		Success,
		Failure,
		TemporaryFailure
	}

	public delegate void OnBuyComplete(BuyStatus status);
	public delegate void ProductCallback(IAPProductHolder holder);

	public interface IAPProductHolder
	{
		GlobalIAPProduct getProduct();
		void OnIAPProductPurchased(bool restored = false);
		void OnIAPProductConsumed(bool restored = false);
	}
}

public class GlobalIAPManager : ShmUtils.Singleton<GlobalIAPManager>
{
	public bool paid;
	public List<GlobalIAPInterface.IAPProductHolder> bought = new List<GlobalIAPInterface.IAPProductHolder>();

	public void Buy(GlobalIAPInterface.OnBuyComplete callback, GlobalIAPInterface.IAPProductHolder holder)
	{
		if (!paid) {
			callback(GlobalIAPInterface.BuyStatus.Failure);
			return;
		}
		bought.Add(holder);
		holder.OnIAPProductPurchased(false);
		callback(GlobalIAPInterface.BuyStatus.Success);
	}

	public void Consume(GlobalIAPInterface.IAPProductHolder holder)
	{
		holder.OnIAPProductConsumed(false);
	}

	public bool CanRestorePurchases()
	{
		return true;
	}

	// The products are gathered as the plugin does (the GetIAPProduct message); the store restores the non-consumables it sold.
	public void RestorePurchases()
	{
		var holders = new List<GlobalIAPInterface.IAPProductHolder>();
		foreach (GameObject go in FindObjectsOfType(typeof(GameObject)))
			go.SendMessage("GetIAPProduct", (GlobalIAPInterface.ProductCallback)holders.Add, SendMessageOptions.DontRequireReceiver);
		foreach (var holder in holders)
			if (bought.Contains(holder) && !holder.getProduct().consumable) holder.OnIAPProductPurchased(true);
	}

	public void OnCheatGUI()
	{
		GUILayout.Label("IAP stand-in: " + (paid ? "paid" : "unpaid") + ", bought " + bought.Count);
	}
}
