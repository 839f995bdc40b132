/*
 * Shows the text in the label, or hides this object when the text is empty.
 */
using UnityEngine;

public class NGUIMOTD : MonoBehaviour 
{
	public UILabel label;

	[GameVar]
	[Multiline]
	public string text;

	void Start()
	{
		if (string.IsNullOrEmpty(text))
		{
			gameObject.SetActive(false);
		}
		else
		{
			label.text = text;
		}
	}
}
