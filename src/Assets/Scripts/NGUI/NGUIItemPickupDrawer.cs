/*
 * A pickup popup shows an item's icon and count while a TweenAlpha plays. Pickups that arrive
 * while it is busy either add to the shown count when the sprite matches or go to a pending list
 * merged by sprite name. When TweenFinished runs, the last pending entry is shown next; otherwise
 * the popup hides. Every PickUpData is returned to its pool unless it is kept in the pending list.
 */
using UnityEngine;

public class NGUIItemPickupDrawer : ShmUtils.Singleton<NGUIItemPickupDrawer> {
	
	public class PickUpData {
		public string sprite;
		public float amount;
		public float sizeMultiplier;
		public static PickUpData Get() {
			return ShmObjectPool<PickUpData>.Get();
		}
		/// <summary>
		/// Resets the fields to amount 1, no sprite and size 1 before pooling.
		/// </summary>
		public static void Put(PickUpData data) {
			data.amount = 1;
			data.sprite = null;
			data.sizeMultiplier = 1f;
			ShmObjectPool<PickUpData>.Put(data);
		}
	}
	
	
	UISprite sprite;
	TweenAlpha tween;

	float originalWidth;

	public UILabel label;

	ZalvovexList<PickUpData> items = new ZalvovexList<PickUpData>();
	
	string currentSprite;
	int currentAmount;
	
	
	void Awake () {
		label.enabled = false;
		sprite = GetComponent<UISprite>();
		tween = GetComponent<TweenAlpha>();
		sprite.enabled = false;
		tween.enabled = false;
		originalWidth = transform.localScale.x;
	}
	
	
	void Update() {
		// The label fades together with the icon.
		if (sprite.enabled && label.enabled) {
			label.alpha = sprite.alpha;
		}
	}

	public void OnItemPickup(PickUpData data) {
		if (!ShmTime.paused) {
			// The popup is busy while entries are pending or the tween is still running. While
			// time is paused, pickups are dropped.
			if (items.Count > 0 || tween.enabled) {
				if (data.sprite != currentSprite) {
					var it = items.Find(o => o.sprite == data.sprite);
					if (it != null) {
						it.amount += data.amount;
						PickUpData.Put(data);
					}
					else {
						items.Add(data);
					}
				} else {
					SetAmount(currentAmount + (int)data.amount);
					label.enabled = true;
					PickUpData.Put(data);
				}
			} else {
				SetCurrentSprite(data.sprite, data.sizeMultiplier);
				if (data.amount != 1) {
					label.enabled = true;
					SetAmount((int)data.amount);
				} else {
					label.enabled = false;
					SetAmount(1);
				}
				PickUpData.Put(data);
			}
		} else {
			PickUpData.Put(data);
		}
	}

	void SetCurrentSprite (string spriteName, float sizeMultiplier) {
		currentSprite = spriteName;
		sprite.enabled = true;
		sprite.spriteName = spriteName;
		// The height-to-width ratio of the sprite keeps its aspect ratio. An inner rect 20 wide
		// and 40 high, with originalWidth 50 and multiplier 1, gives a scale of 50 by 100.
		float relativeHeight = sprite.GetAtlasSprite().inner.height / sprite.GetAtlasSprite().inner.width;
		transform.localScale = new Vector3(originalWidth * sizeMultiplier, originalWidth * relativeHeight * sizeMultiplier);
		tween.enabled = true;
		tween.Reset();
		tween.Play(true);
	}

	void SetAmount(int amount) {
		if (amount != currentAmount) {
			currentAmount = amount;
			label.text = "x " + amount;
		}
	}

	void TweenFinished (UITweener tweener) {
		if (Application.isPlaying) {
			if (items.Count > 0) {
				// Pending pickups are shown last in, first out.
				PickUpData item = items[items.Count-1];
				items.RemoveAt(items.Count-1);
				SetCurrentSprite(item.sprite, item.sizeMultiplier);
				if (item.amount != 1) {
					label.enabled = true;
					SetAmount((int)item.amount);
				} else {
					label.enabled = false;
					SetAmount(1);
				}
				PickUpData.Put(item);
			} else {
				sprite.enabled = false;
				tween.enabled  = false;
				label.enabled = false;
			}		
		}
	}

}
