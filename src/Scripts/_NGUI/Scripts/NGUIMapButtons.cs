/*
 * Lays out the map-selection buttons and lets a gamepad or keyboard move between them.
 * AssignButtons binds each button to the map at its index, or to null past the end of the map
 * list, and draws connector pieces between neighbouring buttons; it runs at Start and again on
 * OnMenuChange. Update clears the shared NGUIButtonGroupManager.activeButton in touch or undefined
 * input mode, and otherwise steers it left and right, never past the last unlocked map.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class NGUIMapButtons : ZalvovexUtils.Singleton<NGUIMapButtons>
{
	public List<NGUIMapButton> buttons;
	public GameObject connector;
	/// <summary>
	/// Number of connectors already built. It is kept across calls so each neighbouring pair gets
	/// its connector only once.
	/// </summary>
	int connected;
	
	public void AssignButtons()
	{
		for(int i = 0; i < buttons.Count; i++)
		{
			buttons[i].gameObject.SetActive(true);
			if(ZalvovexUtils.Singleton<MapManager>.Instance.maps.Count > i) {
				MapManager.MapInfo map = ZalvovexUtils.Singleton<MapManager>.Instance.maps[i];
				buttons[i].SetMap(i, map);
			}
			else
			{
				buttons[i].SetMap(i, null);
			}
		}
		
		// Builds connectors only for new pairs. With 5 buttons and 3 maps the limit is 2, giving
		// pairs 0-1 and 1-2; if the map count later reaches 5, pairs 2-3 and 3-4 are added.
		for(int i = connected; i < Mathf.Min(buttons.Count, ZalvovexUtils.Singleton<MapManager>.Instance.maps.Count) - 1; i++, connected++)
		{
			GameObject o = Instantiate(connector) as GameObject;
			o.transform.parent = transform;
			o.transform.localScale = connector.transform.localScale;
			
			Vector2 from = buttons[i].transform.localPosition;
			Vector2 to = buttons[i + 1].transform.localPosition;
			Vector2 pos = (from + to) / 2f;
			o.transform.localPosition = pos;
			Vector2 up = Vector2.up;
			Vector2 toVect = pos - from;
			
			float angle = -ZalvovexMath.SignedAngleBetween(up, toVect, Vector2.right);
			o.transform.localRotation = Quaternion.Euler(0, 0, angle);
			
			// Stretches the connector along local y to the gap length, so, centred at the midpoint
			// and turned by the angle above, it spans both buttons.
			o.transform.localScale = new Vector3(o.transform.localScale.x, Vector2.Distance(from, to), 1);
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		AssignButtons();
	}
	
	void OnMenuChange()
	{
		AssignButtons();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() == ZalvovexInput.InputMode.Touch || ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() == ZalvovexInput.InputMode.Undefined)
		{
			NGUIButtonGroupManager.activeButton = null;
		}
		else if(NGUIButtonGroupManager.activeButton == null)
		{
			int index = Mathf.Min(buttons.Count - 1, (int)MapManager.lastUnlockedMap);
			index = Mathf.Min(index, ZalvovexUtils.Singleton<MapManager>.Instance.maps.Count - 1);
			NGUIButtonGroupManager.activeButton = buttons[index].activeButton;
		}
		else if(NGUIButtonGroupManager.lastChangeTime + NGUIButtonGroupManager.minTimeBetweenChanges < ZalvovexTime.realTime)
		{
			Vector2 move = ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetMovementVector();
			
			if(move != Vector2.zero)
			{
				NGUIButtonGroupManager.lastChangeTime = ZalvovexTime.realTime;
				
				int currentButton = 0;
				currentButton = buttons.FindIndex(o => o.activeButton == NGUIButtonGroupManager.activeButton);
				if(currentButton < 0)
					currentButton = 0;

				int origButton = currentButton;			
				
				// Only a mostly horizontal push moves the selection: (0.8, 0.3) goes right, while
				// (0.3, 0.8) changes nothing.
				if(move.x > 0 && move.x > Mathf.Abs(move.y))
				{
					currentButton++;
				}
				else if(move.x < 0 && -move.x > Mathf.Abs(move.y))
				{
					currentButton--;
				}
				
				int index = Mathf.Min(buttons.Count - 1, (int)MapManager.lastUnlockedMap);
				index = Mathf.Min(index, ZalvovexUtils.Singleton<MapManager>.Instance.maps.Count - 1);
				
				currentButton = Mathf.Clamp(currentButton, 0, index);
				
				if(origButton != currentButton)
				{
					NGUIButtonGroupManager.activeButton = buttons[currentButton].activeButton;
					NTDSettings.ButtonPressFeedback();
				}
			}
		}
	}
}
