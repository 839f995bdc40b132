/*
 * Shows itself only when the IAP manager can restore purchases, rechecked at Start and on each
 * menu change. Pressing it starts the restore and shows an informational popup with one OK button.
 */
using UnityEngine;

public class NGUIRestorePurchasesButton : MonoBehaviour
{
	private NGUIButtonChecker button;
	
	void Awake()
	{
		button = GetComponent<NGUIButtonChecker>();
	}
	
	private void UpdateButton()
	{
		gameObject.SetActive(ZalvovexUtils.Singleton<GlobalIAPManager>.Instance.CanRestorePurchases());
	}
	
	void Start()
	{
		UpdateButton();
	}
	
	void OnMenuChange()
	{
		UpdateButton();
	}
	
	void Update()
	{
		if(button.PressedOnce())
		{
			ZalvovexUtils.Singleton<GlobalIAPManager>.Instance.RestorePurchases();
			NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor(){title = "Restoring Purchases", mainText = "Purchases are being restored.", yesButton = "OK"});
		}
	}
}
