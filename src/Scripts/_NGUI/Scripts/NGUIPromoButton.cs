/*
 * Shows the promo button only while analytics reports a promo, changing its active state only when
 * that differs, and opens the Promo menu when it is pressed.
 */
using UnityEngine;

public class NGUIPromoButton : MonoBehaviour
{
	public NGUIButtonChecker button;
	
	private void Update()
	{
		bool hasPromo = ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.hasPromo;
		
		if(button.gameObject.activeSelf != hasPromo)
		{
			button.gameObject.SetActive(hasPromo);
		}
		
		if(hasPromo && button.PressedOnce())
		{
			ZalvovexUtils.Singleton<MenuManager>.Instance.ChangeMenu(MenuManager.Menu.Promo, false, true);
		}
	}
}
