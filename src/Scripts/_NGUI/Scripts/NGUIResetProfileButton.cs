/*
 * Asks for confirmation before wiping the profile. Continue logs the reset, returns to the main
 * menu, deletes all encrypted preferences and broadcasts OnSaveLoaded so listeners reload from the
 * emptied store.
 */
using UnityEngine;

public class NGUIResetProfileButton : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		if(GetComponent<NGUIButtonChecker>().PressedOnce()) {
			AskResetProfile();
		}
	}
	
	public static void AskResetProfile()
	{
		NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor()
		{	
			mainText = "If you continue you will permanently lose all your progress, clothes, items, collected and purchased #gold and #gem.",

		    yesButton = "Continue",             
			yesHandler = () => 
			{
				ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.Action("resetProfile");
				ZalvovexAnalytics.GAAction("resetProfile");
				ZalvovexUtils.Singleton<MenuManager>.Instance.ChangeMenu(MenuManager.Menu.MainMenu, true, true);
				PlayerPrefsEnc.Instance.DeleteAll();
				BroadcastedFunctions.OnSaveLoaded();
			},
			
		    cancelButton = "Back",
			cancelHandler = ZalvovexUtils.Singleton<MenuManager>.Instance.Back
		});
	}
}
