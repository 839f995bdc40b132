/*
 * One button in the item-assign popup, bound to a single Item, which hides itself as soon as
 * assignment should end. SetItem copies the item's sprite and refits the collider. While the
 * button is active, Update shows the owned count and enables it only when the count is positive. A
 * press hands the item to the shared callerToSet and ends assigning.
 */
using UnityEngine;

public class NGUIAssignableItemButton : MonoBehaviour {

    private Item item;
    private NGUIButtonChecker button;

    [GameVar(true)]
    public float timeout = 5f;
    
    [GameVar(true)]
    public bool onlyShowIfHasItem = true;
    
    public UILabel countLabel;
    public NGUIChangeableSprite sprite;
    private float enableTime;

    void Awake() {
        button = GetComponent<NGUIButtonChecker>();
    }

    public void SetItem(Item i) {
        item = i;
        sprite.atlas = item.GetSprite().atlas;
        sprite.spriteName = item.GetSprite().spriteName;
        // The collider is refit because the new sprite may have a different size.
        button.ReScanCollider();
    }

    void OnEnable() {
        enableTime = ZalvovexTime.time;
        // Hides at once when onlyShowIfHasItem is set and none of the item is owned.
        if(item && onlyShowIfHasItem && item.OwnedCount() <= 0) {
            Disable();
        }
    }
    void Disable() {
        gameObject.SetActive(false);
    }

	void Update () {
        NGUIItemCaller caller = ZalvovexUtils.Singleton<NGUIAssignableItemButtons>.Instance.callerToSet;
        // Closes once no caller is set, for example after StopAssign, or when the caller no longer
        // accepts assignment.
        if(!caller || !caller.assignable) {
            Disable();
            return;
        }
        if(timeout > 0f && ZalvovexTime.time > enableTime + timeout) {
            Disable();
            return;
        }
        if(!item) {
            Disable();
            return;
        }
        if(ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetGenericKey(ZalvovexInput.GenericKey.Back)) {
            Disable();
            return;
        }
        countLabel.text = item.OwnedCount().ToString();
        button.SetButtonEnabled(item.OwnedCount() > 0);
        if(button.PressedOnce()) {
            caller.Assign(item);
            ZalvovexUtils.Singleton<NGUIAssignableItemButtons>.Instance.StopAssign();
        }
	}
}
