/*
 * Switches from the HUD to the store or back; from any other menu it does nothing.
 */
using UnityEngine;

public class ActiveOpenInventory : MonoBehaviour {
	public void UseItem() {
		if (ZalvovexUtils.Singleton<MenuManager>.Instance.currentMenu == MenuManager.Menu.HUD) {
			ZalvovexUtils.Singleton<MenuManager>.Instance.ChangeMenu(MenuManager.Menu.Store, false, true);
		}
		else if (ZalvovexUtils.Singleton<MenuManager>.Instance.currentMenu == MenuManager.Menu.Store) {
			ZalvovexUtils.Singleton<MenuManager>.Instance.ChangeMenu(MenuManager.Menu.HUD, false, true);
		}
	}
}
