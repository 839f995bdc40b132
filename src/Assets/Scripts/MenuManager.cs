/*
 * Switches between GUI menus by activating the GameObject registered for the chosen Menu value. It
 * keeps a back-history stack: the Back key either walks that history or toggles between HUD and
 * Pause. ChangeMenu records history and then starts DoChangeMenu, which can fade the screen before
 * swapping the active menu objects, setting the pause state and refreshing the UI. The
 * disableBackCheck flag makes Update ignore the back key on the first frame after start and after
 * each completed switch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using static ShmUtils;

public class MenuManager : Singleton<MenuManager>
{
	[System.Serializable]
	public class MenuType
	{
		public Menu menu;
		public GameObject GUIObject;
	}

	public enum Menu
	{
		MainMenu,
		Episodes,
		HUD,
		Pause,
		Store,
		PopUp,
		Comic,
		EndOfMap,
		Promo,
		Options,
		/// <summary>
		/// World shares HUD's value, so the two names are interchangeable.
		/// </summary>
		World = HUD,
	}
	
	public List<MenuType> menus;
	[System.NonSerialized]
	public Menu currentMenu = Menu.HUD;

	[GameVar(true, "")]
	public float fadeTime = 0.1f;
	[GameVar(true, "")]
	public float blankTime = 0.1f;

	/// <summary>
	/// History used by Back; Episodes and MainMenu reset it to just MainMenu.
	/// </summary>
	private Stack<Menu> lastMenus = new Stack<Menu>();

	[System.NonSerialized]
	public ZalvovexList<GameObject> backButtons = new ZalvovexList<GameObject>();
	[System.NonSerialized]
	public ZalvovexList<GameObject> grayGrounds = new ZalvovexList<GameObject>();
	[System.NonSerialized]
	public ZalvovexList<GameObject> blackGrounds = new ZalvovexList<GameObject>();

	private bool disableBackCheck = true;

	void Start()
	{	
		disableBackCheck = true;
		if(!TileBase.Instance)
		{
			ChangeMenu(Menu.MainMenu, true);
		}
		else
		{
			ChangeMenu(Menu.HUD, true);
		}
	}

	/// <summary>
	/// MainMenu asks to quit, HUD and Pause toggle each other, and any other menu pops the previous
	/// one without pushing onto the history again.
	/// </summary>
	public void Back()
	{
		if (currentMenu == Menu.MainMenu)
		{			
			NGUIPopupMenu.ShowPopup(
				new NGUIPopupMenu.PopUpDescriptor{ 			
					title="Quit", 
					mainText="Are you sure you want to quit the game?", 
					cancelButton="No", cancelHandler=Back,
					yesButton="Yes", yesHandler=Application.Quit });
		}
		else if (currentMenu == Menu.HUD)
		{
			ChangeMenu(Menu.Pause);
		}
		else if (currentMenu == Menu.Pause)
		{
			ChangeMenu(Menu.HUD);
		}
		// if no other options, just go back
		else if (lastMenus.Count > 0)
		{
			Menu newMenu = lastMenus.Pop();
			ChangeMenu(newMenu, false, false);
		}
	}

	void Update()
	{
		bool BackDown = ZalvovexInput.Instance.GetGenericKeyUp(ZalvovexInput.GenericKey.Back);
		// On a gamepad, A2 also acts as back except in the HUD.
		if (ZalvovexInput.isGamepadInput && currentMenu != Menu.HUD) BackDown |= ZalvovexInput.Instance.GetGenericKeyUp(ZalvovexInput.GenericKey.A2);
		BackDown = BackDown && !disableBackCheck;
		if (BackDown)
		{
			// PopUp, Comic and EndOfMap ignore the back key here.
			if (currentMenu == Menu.MainMenu
			    ||currentMenu == Menu.Episodes
			    ||currentMenu == Menu.Store
			    ||currentMenu == Menu.Pause
			    ||currentMenu == Menu.Promo
			    ||currentMenu == Menu.Options)
			{				
				NTDSettings.ButtonPressFeedback(true,true);
				Back();			
			} 
			else if(currentMenu == Menu.HUD)
			{
				NTDSettings.ButtonPressFeedback(true,true);
				ChangeMenu(Menu.Pause);
			}
		}

		// Cleared at the end of the frame, so back is ignored only for the single frame after the
		// flag was set.
		disableBackCheck = false;
	}

	public void ChangeMenu(Menu menu, bool force = false, bool register = true)
	{
		// Re-selecting the current menu does nothing unless forced, except PopUp, which is always
		// reopened.
		if (currentMenu == menu && !force
		    && menu != Menu.PopUp) //re-open popups
			return;	

		GA.API.Design.NewEvent ("menu:"+menu.ToString ());

		if (register)
		{
			if (menu == Menu.Episodes || menu == Menu.MainMenu)
			{
				lastMenus.Clear();			
				lastMenus.Push(Menu.MainMenu);
			}
			else if (currentMenu != Menu.PopUp) lastMenus.Push(currentMenu);
		}		

		// non-critical change --> we can skip the wait
		if (currentMenu == Menu.PopUp || menu == Menu.PopUp
		    || menu == Menu.EndOfMap || menu == Menu.Comic || currentMenu == Menu.Comic) force = true;

		currentMenu = menu;
		StartCoroutine(DoChangeMenu(!force));
	}
	
	private IEnumerator DoChangeMenu(bool doBlank = true)
	{
		// unfortunately nice animations can't be seen because we swap menus in the timer sync
		// perhaps it is actually a good thing for bringing focus to the actual answer
		// also if it's invisible, it minimizes the phsyics issues...
		// at least hides a lot of the lag.
		// (it also can fix the annoying physics problem that plays out when changing scenes sometimes)

		if (doBlank) {
			// During a fade, time is paused and the swap waits fadeTime on a timer that keeps
			// running while game time is paused.
			FadeOutScreen.Fade(fadeTime, blankTime);

            ZalvovexTime.paused = true;
			PreciseTimer pt = new PreciseTimer(this, true);
			yield return pt.WaitForSeconds(fadeTime);
		}

		for (int i = 0; i < menus.Count; ++i)
		{
			// Exactly the entries whose menu equals the new one become active, and all others are
			// hidden.
			menus[i].GUIObject.SetActive(menus[i].menu == currentMenu);
		}
		
		// Game time runs only in the HUD.
		ZalvovexTime.paused = currentMenu != Menu.HUD;

		BroadcastedFunctions.GlobalBroadcast("OnMenuChange");

		for (int i = 0; i < backButtons.Count; ++i)
		{
			ZalvovexUtils.SetActive(backButtons[i], (currentMenu == Menu.Episodes
			                                    || currentMenu == Menu.Store
			                                    || currentMenu == Menu.Options
			                                    || currentMenu == Menu.Promo));
		}

		for (int i = 0; i < grayGrounds.Count; ++i)
		{
			ZalvovexUtils.SetActive(grayGrounds[i], currentMenu != Menu.HUD && currentMenu != Menu.Comic);
		}

		for (int i = 0; i < blackGrounds.Count; ++i)
		{
			ZalvovexUtils.SetActive(blackGrounds[i], currentMenu == Menu.Comic);
		}
		
		NGUIButtonGroupManager.activeButton = null;

		ZalvovexInput.Instance.UpdatePlatformObjects();
				
		// update because the ShowPopup checks isOpen... might not be needed tho
		UIPanel.RefreshAll ();
		

		System.GC.Collect ();	
		
		// Makes the next Update ignore the back key, so one key release can't trigger a second
		// switch.
		disableBackCheck = true;
	}

}
