/*
 * Deactivates its GameObject on Awake when free2play is set, and otherwise leaves it active.
 */
using UnityEngine;

public class IAPModeChooser : MonoBehaviour
{
	public bool free2play = true;
	
	void Awake()
	{
		if(free2play)
		{
			gameObject.SetActive(false);
		}
	}
}
