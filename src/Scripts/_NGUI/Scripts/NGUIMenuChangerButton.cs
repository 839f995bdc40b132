/*
 * Switches to targetMenu when its button is pressed. With askBefore set, it first shows a Yes/No
 * popup carrying question, whose Yes performs the switch and whose No calls MenuManager.Back.
 */
using UnityEngine;

[RequireComponent(typeof(NGUIButtonChecker))]
public class NGUIMenuChangerButton : MonoBehaviour
{
	public MenuManager.Menu targetMenu;
	
	public bool askBefore = false;
	public string question;

	private NGUIButtonChecker button;
	
	// Use this for initialization
	void Awake ()
	{
		button = GetComponent<NGUIButtonChecker>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(button.PressedOnce())
		{
			if(askBefore)
			{
				// In this case the switch happens only later, from the popup's Yes handler, not in
				// this frame.
				NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor()
				{
					title = "Change menu",
					mainText = question,
				
					yesButton = "Yes",
					cancelButton = "No",
				
					cancelHandler = ZalvovexUtils.Singleton<MenuManager>.Instance.Back,
					yesHandler = ChangeMenu
				});
			}
			else
			{
				ChangeMenu();
			}
		}
	}
	
	private void ChangeMenu()
	{
		ZalvovexUtils.Singleton<MenuManager>.Instance.ChangeMenu(targetMenu, false, true);
	}
}
