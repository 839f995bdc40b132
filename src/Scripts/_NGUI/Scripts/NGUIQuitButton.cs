/*
 * Quits the application when NGUI sends this object its click message.
 */
using UnityEngine;

public class NGUIQuitButton : MonoBehaviour
{
	private void OnClick()
	{
		Application.Quit();
	}
}
