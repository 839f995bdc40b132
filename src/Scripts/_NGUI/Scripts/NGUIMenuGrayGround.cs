/*
 * Registers this object with MenuManager as a gray ground, or as a black ground when black is set.
 */
using UnityEngine;

public class NGUIMenuGrayGround : MonoBehaviour
{
	public bool black = false;
	
	// Use this for initialization
	void Awake ()
	{
		if(!black)
		{
			ZalvovexUtils.Singleton<MenuManager>.Instance.grayGrounds.Add(gameObject);
		}
		else
		{
			ZalvovexUtils.Singleton<MenuManager>.Instance.blackGrounds.Add(gameObject);
		}
	}
}
