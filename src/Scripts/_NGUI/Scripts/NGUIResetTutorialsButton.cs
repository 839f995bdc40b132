using UnityEngine;

[RequireComponent(typeof(NGUIButtonChecker))]
public class NGUIResetTutorialsButton : MonoBehaviour
{
	private NGUIButtonChecker checker;
	// Use this for initialization
	void Awake ()
	{
		checker = GetComponent<NGUIButtonChecker>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Resets right away, with no confirmation popup.
		if(checker.PressedOnce())
		{
			InGameTutorialManager.ResetTutorials();
		}
	}
}
