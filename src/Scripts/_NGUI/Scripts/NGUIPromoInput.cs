/*
 * Collects a promo code and submits it. OK reads the label, leaves the menu, shows a buttonless
 * "Please wait..." popup and sends the code; PromoCallback later replaces that popup with the
 * result. Back only leaves the menu.
 */
using UnityEngine;

public class NGUIPromoInput : MonoBehaviour
{
	public NGUIButtonChecker backButton;
	public NGUIButtonChecker okButton;
	public UILabel label;
	
	private void Update()
	{
		if(backButton.PressedOnce())
		{
			ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
		}
		else if(okButton.PressedOnce())
		{
			string code = label.text;
			ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
			NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor(){mainText = "Please wait..."});
			ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.SubmitPromoCode(code, PromoCallback);
		}
	}
	
	private static void PromoCallback(ZalvovexAnalytics.PromoResult result)
	{
		if(result.code == ZalvovexAnalytics.PromoResultCode.Success)
		{
			ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.ForceAction("promoResult", "success", "1", "item", result.promoItemID, null, null, null, null, null, null);
			ZalvovexAnalytics.GAAction("promoResult:success");
			
			string itemName = null;
			// On success, grants the first loaded Item whose promo ID matches. If none matches,
			// the popup reports "Item not found".
			foreach(Item item in FindObjectsOfType<Item>())
			{
				if(item.iapProduct.promoID == result.promoItemID)
				{
					itemName = item.itemName;
					item.Buy(true);
					break;
				}
			}
			
			NGUIPopupMenu.PopUpDescriptor d = new NGUIPopupMenu.PopUpDescriptor();
			if(!string.IsNullOrEmpty(itemName))
			{
				d.title = "Success";
				d.mainText = "You received: " + itemName;
			}
			else
			{
				d.title = "Error";
				d.mainText = "Item not found";
			}
			
			// A yes text with no handlers gives a single ok button that just calls
			// MenuManager.Back.
			d.yesButton = "Ok";
			NGUIPopupMenu.ShowPopup(d);
		}
		else
		{
			ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.ForceAction("promoResult", "success", "0");
			ZalvovexAnalytics.GAAction("promoResult:fail");
			
			NGUIPopupMenu.PopUpDescriptor d = new NGUIPopupMenu.PopUpDescriptor();
			d.title = "Error";
			
			// Any failure code other than NetworkError is shown as an invalid code.
			if(result.code == ZalvovexAnalytics.PromoResultCode.NetworkError)
			{
				d.mainText = "Network error";
			}
			else
			{
				d.mainText = "Invalid code";
			}
			
			d.yesButton = "Ok";
			NGUIPopupMenu.ShowPopup(d);
		}
	}
}
