/*
 * A UI button holds one Item, uses it on a short tap and passes longer holds to it through OnHold.
 * When the button is assignable, a hold lets the player choose which owned item it holds. Tap
 * versus hold is decided by comparing how long the press lasted with holdAfter. On an assignable
 * button, a hold opens either the touch assignment flow of NGUIAssignableItemButtons or the
 * ConsoleAssign coroutine, which scrolls a column of owned items. The chosen item's guid is saved
 * in PlayerPrefsEnc under this object's guid and restored in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(ZalvovexGuid))]
public class NGUIItemCaller : MonoBehaviour {
	[System.NonSerialized] public bool pressed;
	/// <summary>
	/// Negative infinity makes a release with no recorded press fail the tap test in OnPress.
	/// </summary>
	private float pressStart = float.NegativeInfinity;
	[GameVar(true, "hïány mp nyomás után legyen hold press helyett")] public float holdAfter = 0.3f;

	public Item item;
	/// <summary>
	/// Set to -1 so the first owned count read in Update differs from it and marks the button
	/// dirty.
	/// </summary>
	private int lastCount = -1;

	public ShmInput.GenericKey callerKey = ShmInput.GenericKey.None;

	public NGUIChangeableSprite sprite;

	private bool buttonHeld;
	public bool assignable;
	public UILabel countLabel;

	private string myGuid;

	/// <summary>
	/// Lazily built by GetCallers. It is cleared whenever any caller is enabled or disabled, so the
	/// next call rebuilds it.
	/// </summary>
	private static ZalvovexList<NGUIItemCaller> callers = null;
	public static bool consoleAssigning = false;

	/// <summary>
	/// Filled by TryAssign and shared by all callers. Each Update of an empty caller takes at most
	/// one entry.
	/// </summary>
	private static Queue<Item> tryAssignItems = new Queue<Item>();

	void OnEnable() {
		pressed = false;
		callers = null;
		dirty = true;
		buttonHeld = false;
		consoleAssigning = false;
	}

	void OnDisable() {
		pressed = false;
		callers = null;
		buttonHeld = false;
		consoleAssigning = false;
	}

	public int mouseButton;

	/// <summary>
	/// A release counts as a tap when it comes within holdAfter of the press. With the press at
	/// 10.0 and holdAfter 0.3, a release at 10.2 passes because 10.3 &gt; 10.2, so the item is used
	/// if it can be and touch assignment stops. A later release does nothing here, because holds
	/// are handled in Update.
	/// </summary>
	void OnPress(bool p) {
		pressed = p;
		if(pressed) {
			pressStart = ShmTime.time;
		} else {
			if(pressStart + holdAfter > ShmTime.time) {
				// Clearing the start time stops one press from tapping twice.
				pressStart = float.NegativeInfinity;
				if(item && item.CanBeUsed()) {
					NTDSettings.ButtonPressFeedback(true, true);
					item.Use();
				}
				NGUIAssignableItemButtons.Instance.StopAssign();
			}
		}
		dirty = true;
	}

	public GameObject consoleAssignText;
	
	void Start() {
		NGUIAssignableItemButtons.Instance.StopAssign();
		
		lastCount = -1;
		myGuid = GetComponent<ZalvovexGuid>().zalvovexGUID;
		// The saved guid is matched against every Item in the scene. A stored value of length zero
		// leaves the slot empty. The search stops at the first guid match, but that item is taken
		// only if it is owned and no other caller has it assigned.
		if(assignable && PlayerPrefsEnc.Instance.HasKey(myGuid)) {
			string guid = PlayerPrefsEnc.Instance.GetString(myGuid, null);
			if(guid.Length == 0) {
				item = null;
			} else {
				foreach(Item it in (Item[])FindObjectsOfType(typeof(Item))) {
					if(it.GetComponent<ZalvovexGuid>().zalvovexGUID == guid) {
						if(it.OwnedCount() > 0 && !it.assigned) {
							item = it;
							item.Assign();
						}
						break;
					}
				}
			}
		}
		dirty = true;
		var inputButton = GetComponentInChildren<NGUIInputButtonSprite>();
		if (inputButton) 
			inputButton.UpdateButton(callerKey);
	}
	
	[GameVar(true, "")]
	public int oneTimeTutorialLevel = 30;

	private static SavedValue.Int _oneTimeTutorialCompleted = new SavedValue.Int("NGUIItemCaller/oneTimeTutorialCompleted", 0);
	public void OnSaveLoaded() {
		_oneTimeTutorialCompleted.Load();
	}
	/// <summary>
	/// The saved value is a real-world UTC time, or 0 when cleared. It counts as completed only if
	/// it is later than the last tutorial reset, so a reset makes it false again.
	/// </summary>
	private static bool oneTimeTutorialCompleted {
		get {
			return (int)_oneTimeTutorialCompleted > InGameTutorialManager.lastTutorialReset;
		}
		set {
			_oneTimeTutorialCompleted.value = value ? ShmTime.realWorldUtcTime : 0;
		}
	}

	/// <summary>
	/// Searches the children of every active root object, inactive ones included.
	/// </summary>
	public static ZalvovexList<NGUIItemCaller> GetCallers() {
		if(callers == null) {
			callers = new ZalvovexList<NGUIItemCaller>(5);
			ZalvovexList<GameObject> rootObjs = ShmUtils.GetAllActiveRootObjects();
			for(int i = 0; i < rootObjs.Count; ++i) {
				callers.AddRange(rootObjs[i].GetComponentsInChildren<NGUIItemCaller>(true));
			}
		}
		return callers;
	}
	
	/// <summary>
	/// Key down and key up from callerKey take priority. Otherwise, in mouse mode with a nonzero
	/// mouseButton, PlayerMover's secondary button is mirrored into OnPress.
	/// </summary>
	void Update() {
		if (ShmInput.Instance.GetGenericKeyDown(callerKey))
			OnPress(true);
		else if (ShmInput.Instance.GetGenericKeyUp(callerKey))
			OnPress(false);
		else if (!ShmInput.Instance.GetGenericKey(callerKey) && mouseButton != 0 && ShmInput.Instance.GetInputMode() == ShmInput.InputMode.Mouse && PlayerMover.Instance) {
			if (!pressed && PlayerMover.Instance.secondaryButtonPressed)
				OnPress(true);
			else if (pressed && !PlayerMover.Instance.secondaryButtonPressed)
				OnPress(false);
		}
		// An assignable button drops its item once none are owned. This is checked only on dirty
		// frames.
		if(item && assignable && dirty && item.OwnedCount() <= 0) {
			Assign(null);
		}

		// A dequeued item that is not assignable, not owned or is an outfit is dropped rather than
		// put back.
		if(item == null && tryAssignItems.Count > 0) {
			var newItem = tryAssignItems.Dequeue();
			if(newItem.IsAssignable() && newItem.OwnedCount() > 0 && !Item.IsOutfit(newItem.slot)) {
				Assign(newItem);
			}
		}

		// The press becomes a hold only after holdAfter seconds have passed.
		var buttonPressed = pressed && pressStart + holdAfter < ShmTime.time;
		
		if(item) {
			// Starts the tutorial once, the first time an assignable button shows an owned item
			// while TileBase exists.
			if (!oneTimeTutorialCompleted && oneTimeTutorialLevel > 0 && assignable && TileBase.Instance && item.OwnedCount() > 0) {
				oneTimeTutorialCompleted = true;
				ResourceManager.Instance.SetResource("tutorial", oneTimeTutorialLevel);
			}
			if(lastCount != item.OwnedCount()) {
				lastCount = item.OwnedCount();
				dirty = true;
			}
			if(!assignable)
				buttonPressed = pressed && pressStart < ShmTime.time;
			if(dirty && sprite) {
				var tileSprite = item.GetSprite();
				sprite.atlas = tileSprite.atlas;
				sprite.spriteName = tileSprite.spriteName;
                // Flips the local x scale when the world scale is mirrored, so the icon is not
                // drawn reversed.
                if (sprite.transform.lossyScale.x < 0)
                    sprite.transform.localScale = new Vector3(sprite.transform.localScale.x * -1f, sprite.transform.localScale.y, sprite.transform.localScale.z);
			}
			if (dirty && countLabel) {
				if (item.usesResource) {
					countLabel.text = item.OwnedCount().ToString();
				} else {
					countLabel.text = string.Empty;
				}
			}
		}
		else if(dirty) {
			sprite.atlas = null;
			if (countLabel)
				countLabel.text = string.Empty;
		}
		if (sprite != null)
			ShmUtils.SetActive(sprite.gameObject, item != null);
		if (countLabel != null)
			ShmUtils.SetActive(countLabel.gameObject, item != null);
		var calledItemPress = true;
		// On an assignable button, any change in held state starts assignment unless assignment is
		// already running. Touch mode, or any active touch, uses the touch flow; anything else
		// uses ConsoleAssign. The item's OnHold is skipped on that frame.
		if(buttonPressed || buttonPressed != buttonHeld) {
			if(assignable && buttonPressed != buttonHeld && !NGUIAssignableItemButtons.Instance.assigning) {
				NTDSettings.ButtonPressFeedback(true, true);
				if (ShmInput.Instance.GetInputMode() == ShmInput.InputMode.Touch || ShmInput.Instance.GetTouchCount() != 0)
					NGUIAssignableItemButtons.Instance.StartAssign(this);
				else
					StartCoroutine(ConsoleAssign());
				calledItemPress = false;
			}
			buttonHeld = buttonPressed;
		}
		// Cleared only after every refresh above has read it.
		dirty = false;
		if(item) {
			if(calledItemPress)
				item.OnHold(buttonHeld);
			if(sprite) {
				sprite.color = item.CanBeUsed() ? Color.white : Color.grey;
			}
		}
		if (consoleAssignText != null) {
			ShmUtils.SetActive(consoleAssignText, consoleAssigning);
		}
	}

	private bool dirty = true;
	void OnMenuChange() {
		dirty = true;
	}

	/// <summary>
	/// Unassigns the current item first. Any other caller holding an item with the same guid is
	/// cleared through a recursive Assign(null), so an item sits on one button at most. The choice
	/// is saved at once; null deletes the key. Resetting lastCount forces the count label to
	/// refresh.
	/// </summary>
	public void Assign(Item newItem) {
		NGUIAssignableItemButtons.Instance.StopAssign();

		lastCount = -1;
		pressed = false;
		if(item != null) {
			item.UnAssign();
		}
		if(newItem != null) {
			ShmAnalytics.GAAction("itemAssign:"+newItem.itemName);
			foreach(NGUIItemCaller call in GetCallers()) {
				if(call.item != null && call.item.GetComponent<ZalvovexGuid>().zalvovexGUID == newItem.GetComponent<ZalvovexGuid>().zalvovexGUID) {
					call.Assign(null);
				}
			}
			item = newItem;
            PlayerPrefsEnc.Instance.SetString(myGuid, newItem.GetComponent<ZalvovexGuid>().zalvovexGUID);
            PlayerPrefsEnc.Instance.Save(false);
			item.Assign();
		} else {
			item = null;
			
			PlayerPrefsEnc.Instance.DeleteKey(myGuid);
			PlayerPrefsEnc.Instance.Save(false);
		}
		dirty = true;
	}
	
	/// <summary>
	/// Only Button-slot items that are assignable, owned and not already assigned are queued. The
	/// first empty caller to update then takes the item.
	/// </summary>
	public static void TryAssign(Item newItem) {
		if(newItem == null)
			return;
		if(newItem.slot != Item.ItemSlot.Button) {
			Debug.LogError("invalid slot: "+newItem.slot);
			return;
		}
		if(!newItem.IsAssignable() || newItem.assigned || newItem.OwnedCount() < 1)
			return;
		tryAssignItems.Enqueue(newItem);
	}
	
	/// <summary>
	/// Clears only the first caller found holding this item.
	/// </summary>
	public static void Unassign(Item item) {
		ZalvovexList<NGUIItemCaller> callers = GetCallers();
		NGUIItemCaller caller = callers.Find(o => o.item == item);
		if(caller != null) {
			caller.Assign(null);
		}
	}
	
	public void SetDirty() {
		dirty = true;
	}
	
	public static void DirtyAll() {
		ZalvovexList<NGUIItemCaller> callers = GetCallers();
		foreach(NGUIItemCaller caller in callers) {
			caller.SetDirty();
		}
	}
	
	/// <summary>
	/// Builds a column of sprites, one per owned item, spaced by each sprite's y scale plus 5; with
	/// a scale of 40 the offsets are 0, 45 and 90. While callerKey stays held and time is not
	/// paused, vertical input scrolls y at 100 units per second. Without input (below 0.1) it
	/// glides to the nearest entry. On release that entry is assigned, the sprites converge on it,
	/// the pooled lists are returned and the holder is destroyed.
	/// </summary>
	IEnumerator ConsoleAssign()
	{
		if(consoleAssigning)
			yield break;
		Item[] items = NGUIAssignableItemButtons.Instance.items;
		ZalvovexList<Item> haveItems = ShmObjectPool<ZalvovexList<Item>>.Get();
		haveItems.AddRange(items);
		haveItems.RemoveAll(o => o.OwnedCount() <= 0);
		if(haveItems.Count <= 0)
			yield break;
		consoleAssigning = true;
		NTDSettings.ButtonPressFeedback(true, true);
		int lastSelected = 0;
		if(item != null) {
			lastSelected = haveItems.IndexOf(item);
			if(lastSelected < 0)
				lastSelected = 0;
		}
		// Clearing the item here means the player leaves the column with whichever entry is
		// selected.
		Assign(null);
		
		GameObject holder = new GameObject("assign holder");
		holder.transform.parent = transform;
		holder.transform.localPosition = Vector3.zero;
		holder.transform.localScale = Vector3.one;
		holder.transform.localRotation = Quaternion.identity;
		float y = 0;

		ZalvovexList<float> heights = ShmObjectPool<ZalvovexList<float>>.Get();
		heights.Reserve(haveItems.Count);
		ZalvovexList<GameObject> objs = ShmObjectPool<ZalvovexList<GameObject>>.Get();
		objs.Reserve(haveItems.Count);

		for(int i = 0; i < haveItems.Count; ++i) {
			Item cur = haveItems[i];
			GameObject curObj = new GameObject(i+" "+cur.itemName);
			objs.Add(curObj);

			curObj.layer = sprite.gameObject.layer;
			curObj.transform.parent = holder.transform;
			curObj.transform.localScale = sprite.transform.localScale;
			UISprite curSprite = curObj.AddComponent<UISprite>();
			curSprite.depth = 100;
			curSprite.atlas = cur.GetSprite().atlas;
			curSprite.spriteName = cur.GetSprite().spriteName;
			NGUIChangeableSprite curCh = curObj.AddComponent<NGUIChangeableSprite>();
			curCh.atlas = curSprite.atlas;
			curCh.spriteName = curSprite.spriteName;
			heights.Add(y);
			y += curObj.transform.localScale.y + 5;
		}
		// Scrolling starts at the offset of the previously held item. All sprites start there and
		// spread out at 400 units per second.
		y = heights[lastSelected];
		float maxY = heights[heights.Count-1];

		for(int i = 0; i < objs.Count; ++i) {
			objs[i].transform.localPosition = new Vector3(0, y) + sprite.transform.localPosition;
		}
		
		// Nyomva tartjuk
		while(ShmInput.Instance.GetGenericKey(callerKey) && !ShmTime.paused) {
			for(int i = 0; i < objs.Count; ++i) {
				objs[i].transform.localPosition = Vector3.MoveTowards(objs[i].transform.localPosition, new Vector3(0, heights[i]) + sprite.transform.localPosition, 400*ShmTime.deltaTime);
			}

			Vector2 input = ShmInput.Instance.GetMovementVector();
			if(Mathf.Abs(input.y) < 0.1f) {
				for(int i = 0; i < haveItems.Count; ++i) {
					float dst = Mathf.Abs(y - heights[i]);
					if(dst < Mathf.Abs(y - heights[lastSelected])) {
						lastSelected = i;
					}
				}
				y = Mathf.MoveTowards(y, heights[lastSelected], 100*ShmTime.deltaTime);
			} else {
				y += input.y * 100*ShmTime.deltaTime;
			}
			y = Mathf.Clamp(y, 0, maxY);
			
			// Moving the holder down by y lines the selected entry up with the button sprite.
			holder.transform.localPosition = new Vector2(0, -y);
			yield return null;
		}
		if(!ShmTime.paused)
			NTDSettings.ButtonPressFeedback(true, true);
		Assign(haveItems[lastSelected]);

		// Every sprite moves to the selected entry's position. The loop ends once all of them are
		// within 0.1 of it.
		while(true) {
			bool ok = true;
			for(int i = 0; i < objs.Count; ++i) {
				GameObject curObj = objs[i];
				curObj.transform.localPosition = Vector3.MoveTowards(curObj.transform.localPosition, new Vector3(0, heights[lastSelected]) + sprite.transform.localPosition, 400*ShmTime.deltaTime);
				ok = ok && Mathf.Abs(curObj.transform.localPosition.y - (heights[lastSelected] + sprite.transform.localPosition.y)) < 0.1f;
			}
			if(ok)
				break;
			yield return null;
		}
		
		ShmCollectionPool<ZalvovexList<GameObject>, GameObject>.Put(objs);
		ShmCollectionPool<ZalvovexList<float>, float>.Put(heights);
		ShmCollectionPool<ZalvovexList<Item>, Item>.Put(haveItems);
		Destroy(holder);
		consoleAssigning = false;
	}

}
