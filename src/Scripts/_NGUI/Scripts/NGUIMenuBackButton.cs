using UnityEngine;

public class NGUIMenuBackButton : MonoBehaviour
{
	// Use this for initialization
	void Awake ()
	{
		// Registers in Awake, so MenuManager knows it before any Start runs.
		ZalvovexUtils.Singleton<MenuManager>.Instance.backButtons.Add(gameObject);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(GetComponent<NGUIButtonChecker>().PressedOnce())
		{
			ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
		}
	}
}
