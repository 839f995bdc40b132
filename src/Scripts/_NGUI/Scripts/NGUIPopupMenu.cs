/*
 * Runs the single popup dialog. ShowPopup switches MenuManager to the PopUp menu, fills the dialog
 * from a PopUpDescriptor and refreshes all panels. SetUpPopup restores each button's original
 * background, then shows a yes and cancel pair when both texts are given, or otherwise a single ok
 * button carrying whichever text exists. Update watches for presses until one is handled and calls
 * the matching handler, falling back to MenuManager.Back when none is set.
 */
using UnityEngine;

public class NGUIPopupMenu : ZalvovexUtils.Singleton<NGUIPopupMenu>
{
	/// <summary>
	/// Describes one popup. An empty button text hides that button, and a button flagged IsSprite
	/// uses its text as a sprite name instead of a label.
	/// </summary>
	public class PopUpDescriptor
	{
		public delegate void HandleButton();
		
		public string title;
		public string mainText;

		public string cancelButton;
		public string yesButton;
		
		public HandleButton cancelHandler;
		public HandleButton yesHandler;
		
		public bool yesButtonIsSprite;
		public bool cancelButtonIsSprite;
		
		public string talkerHead;
		
		public string inputTextDefault;
	}
	
	private PopUpDescriptor descriptor;
	/// <summary>
	/// Set on the first handled press, so later presses on the same popup are ignored until
	/// SetUpPopup runs again.
	/// </summary>
	private bool handled;
	
	public UILabel title;
	public UILabel mainText;
	public NGUIButtonChecker cancelButton;
	public NGUIButtonChecker yesButton;
	public NGUIButtonChecker okButton;
	
	public UILabel inputLabel;
	/// <summary>
	/// Copied from inputLabel every frame until a press is handled, so it keeps the text as it
	/// stood on that frame.
	/// </summary>
	public static string inputTextResult;
	
	private string cancelBgSprite;
	private string yesBgSprite;
	private string okBgSprite;
	
	private NGUIChangeableSprite _cancelBg;
	private NGUIChangeableSprite cancelBg
	{
		get
		{
			if(_cancelBg == null)
			{
				// Caches the first changeable sprite under the button, inactive ones included. It
				// also records that sprite's starting name and scale as the defaults restored for
				// each popup.
				_cancelBg = cancelButton.GetComponentsInChildren<NGUIChangeableSprite>(true)[0];
				cancelBgSprite = _cancelBg.spriteName;
				cancelOrigScale = _cancelBg.transform.localScale;
			}
			return _cancelBg;
		}
	}
	
	private NGUIChangeableSprite _yesBg;
	private NGUIChangeableSprite yesBg
	{
		get
		{
			if(_yesBg == null)
			{
				_yesBg = yesButton.GetComponentsInChildren<NGUIChangeableSprite>(true)[0];
				yesBgSprite = _yesBg.spriteName;
				yesOrigScale = _yesBg.transform.localScale;
			}
			return _yesBg;
		}
	}
	
	private NGUIChangeableSprite _okBg;
	private NGUIChangeableSprite okBg
	{
		get
		{
			if(_okBg == null)
			{
				_okBg = okButton.GetComponentsInChildren<NGUIChangeableSprite>(true)[0];
				okBgSprite = _okBg.spriteName;
				okOrigScale = _okBg.transform.localScale;
			}
			return _okBg;
		}
	}
	
	private Vector3 cancelOrigScale;
	private Vector3 yesOrigScale;
	private Vector3 okOrigScale;
	
	// talker data
	public NGUIChangeableSprite talkerHead;
	
	public static void ShowPopup(PopUpDescriptor descriptor)
	{
		ZalvovexUtils.Singleton<MenuManager>.Instance.ChangeMenu(MenuManager.Menu.PopUp, true, true);
		ZalvovexUtils.Singleton<NGUIPopupMenu>.Instance.SetUpPopup(descriptor);
		UIPanel.RefreshAll();
	}
	
	private void SetUpPopup(PopUpDescriptor descriptor)
	{
		handled = false;
		this.descriptor = descriptor;
		
		if(!string.IsNullOrEmpty(descriptor.title))
		{
			title.gameObject.SetActive(true);
			title.text = descriptor.title;
		}
		else
		{
			title.gameObject.SetActive(false);
		}
		
		if(!string.IsNullOrEmpty(descriptor.mainText))
		{
			mainText.gameObject.SetActive(true);
			mainText.text = descriptor.mainText;
		}
		else
		{
			mainText.gameObject.SetActive(false);
		}
		
		if(!string.IsNullOrEmpty(descriptor.inputTextDefault))
		{
			inputLabel.gameObject.SetActive(true);
			inputLabel.text = descriptor.inputTextDefault;
		}
		else
		{
			inputLabel.gameObject.SetActive(false);
		}
		
		// All three buttons are hidden first, so none left over from the previous popup stays
		// visible.
		yesButton.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(false);
		okButton.gameObject.SetActive(false);
		
		// Reading cancelBg on the left runs the lazy getter before cancelBgSprite is read, so the
		// defaults exist even on the first popup.
		cancelBg.spriteName = cancelBgSprite;
		yesBg.spriteName = yesBgSprite;
		okBg.spriteName = okBgSprite;
		
		cancelBg.transform.localScale = cancelOrigScale;
		yesBg.transform.localScale = yesOrigScale;
		okBg.transform.localScale = okOrigScale;
		
		// For example, yes "Continue" with cancel "Back" gives two buttons, and a lone yesButton
		// "Ok" gives the single ok button labelled Ok. No texts at all leave every button hidden.
		if(!string.IsNullOrEmpty(descriptor.cancelButton) && !string.IsNullOrEmpty(descriptor.yesButton))
		{
			cancelButton.gameObject.SetActive(true);
			yesButton.gameObject.SetActive(true);
			if(descriptor.cancelButtonIsSprite)
			{
				cancelButton.GetLabel().enabled = false;
				cancelBg.spriteName = descriptor.cancelButton;
			}
			else
			{
				cancelButton.GetLabel().enabled = true;
				cancelButton.GetLabel().text = descriptor.cancelButton;
			}
			
			if(descriptor.yesButtonIsSprite)
			{
				yesButton.GetLabel().enabled = false;
				yesBg.spriteName = descriptor.yesButton;
			}
			else
			{
				yesButton.GetLabel().enabled = true;
				yesButton.GetLabel().text = descriptor.yesButton;
			}
		}
		else if(!string.IsNullOrEmpty(descriptor.cancelButton))
		{
			okButton.gameObject.SetActive(true);
			if(descriptor.cancelButtonIsSprite)
			{
				okButton.GetLabel().enabled = false;
				okBg.spriteName = descriptor.cancelButton;
			}
			else
			{
				okButton.GetLabel().enabled = true;
				okButton.GetLabel().text = descriptor.cancelButton;
			}
		}
		else if(!string.IsNullOrEmpty(descriptor.yesButton))
		{
			okButton.gameObject.SetActive(true);
			if(descriptor.yesButtonIsSprite)
			{
				okButton.GetLabel().enabled = false;
				okBg.spriteName = descriptor.yesButton;
			}
			else
			{
				okButton.GetLabel().enabled = true;
				okButton.GetLabel().text = descriptor.yesButton;
			}
		}
		
		// Colliders are rescanned only on the shown buttons, after their text or sprite has
		// changed.
		if(cancelButton.gameObject.activeSelf) cancelButton.ReScanCollider();
		if(yesButton.gameObject.activeSelf) yesButton.ReScanCollider();
		if(okButton.gameObject.activeSelf) okButton.ReScanCollider();
		
		if(string.IsNullOrEmpty(descriptor.talkerHead))
		{
			talkerHead.gameObject.SetActive(false);
		}
		else
		{
			talkerHead.gameObject.SetActive(true);
			talkerHead.spriteName = descriptor.talkerHead;
		}
	}
	
	private void Update()
	{
		if(handled) return;
		
		inputTextResult = inputLabel.text;
		
		if(cancelButton.PressedOnce())
		{
			handled = true;
			if(descriptor.cancelHandler != null)
			{
				descriptor.cancelHandler();
			}
			else
			{
				ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
			}
		}
		
		if(yesButton.PressedOnce())
		{
			handled = true;
			if(descriptor.yesHandler != null)
			{
				descriptor.yesHandler();
			}
			else
			{
				ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
			}
		}
		
		// The ok button prefers the yes handler, then the cancel handler, then MenuManager.Back.
		if(okButton.PressedOnce())
		{
			handled = true;
			if(descriptor.yesHandler != null)
			{
				descriptor.yesHandler();
			}
			else if(descriptor.cancelHandler != null)
			{
				descriptor.cancelHandler();
			}
			else if(descriptor.yesHandler == null && descriptor.cancelHandler == null)
			{
				ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
			}
		}
	}
}
