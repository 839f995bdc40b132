/*
 * Singleton that builds and opens the item-assign popup. items collects the Item components under
 * itemsHolder, sorted by shopOrder. Start creates one hidden button per item, parented to the
 * matching slot in itemButtons. StartAssign records the caller, shows the buttons and briefly
 * shows a hint. Each button reads callerToSet and calls StopAssign after assigning, and assigning
 * reports whether a caller is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NGUIAssignableItemButtons : ZalvovexUtils.Singleton<NGUIAssignableItemButtons> {

    public GameObject itemsHolder;
    public GameObject itemButtonPrefab;
    public List<Transform> itemButtons;
    [System.NonSerialized]
    public NGUIItemCaller callerToSet;
    public GameObject hint;

    private Item[] _items;
    public Item[] items {
        get {
            // Computed on first access and cached, so items added under the holder later are not
            // included.
            if(_items == null) {
                _items = itemsHolder.GetComponentsInChildren<Item>();
                System.Array.Sort(_items, delegate(Item o1, Item o2) {
                    return o1.shopOrder.CompareTo(o2.shopOrder);
                });
            }
            return _items;
        }
    }

    private ZalvovexList<NGUIAssignableItemButton> assignButtons = new ZalvovexList<NGUIAssignableItemButton>(12);

    void Start() {
        // On a count mismatch, the loop stops at the shorter list, leaving extra items or slots
        // unused.
        if(items.Length != itemButtons.Count) {
            Debug.LogError("invalid number of itemButtons!");
        }
        for(int i = 0; i < items.Length && i < itemButtons.Count; i++) {
            NGUIAssignableItemButton button = 
                (Instantiate(itemButtonPrefab) as GameObject).GetComponent<NGUIAssignableItemButton>();
            // The local transform is reset so the button sits at its slot's origin at the prefab's
            // unit scale.
            button.transform.parent = itemButtons[i];
            button.transform.localPosition = Vector3.zero;
            button.transform.localRotation = Quaternion.identity;
            button.transform.localScale = Vector3.one;
            button.SetItem(items[i]);
            assignButtons.Add(button);
            button.gameObject.SetActive(false);
        }
        if(hint) {
            hint.SetActive(false);
        }
    }

    public void StartAssign(NGUIItemCaller caller) {
		ZalvovexAnalytics.GAAction("itemAssignStart");
        callerToSet = caller;

        // don't show the hint if empty:
        Item[] itemsInPlayer = ZalvovexUtils.Singleton<NGUIAssignableItemButtons>.Instance.items;
        ZalvovexList<Item> itemsInPlayerList = ZalvovexObjectPool<ZalvovexList<Item>>.Get();
        itemsInPlayerList.AddRange(itemsInPlayer);
        // Only owned items count. When there are none, the popup stays closed, although
        // callerToSet has already been set.
        itemsInPlayerList.RemoveAll(delegate(Item o) {
            return o.OwnedCount() <= 0;
        });
        if(itemsInPlayerList.Count <= 0) {
            return;
        }

        for(int i = 0; i < assignButtons.Count; i++) {
            // Every button is activated; each button's OnEnable hides it again when it needs an
            // owned item and has none.
            assignButtons[i].gameObject.SetActive(true);
        }
        if(hint) {
            hint.SetActive(true);
        }
        // The hint is hidden again after 2 s of scaled time.
        StartCoroutine(DisableHint(2f));
    }

    IEnumerator DisableHint(float time) {
        yield return new WaitForSeconds(time);
        if(hint) {
            hint.gameObject.SetActive(false);
        }
    }

    public void StopAssign() {
        if(hint) {
            hint.SetActive(false);
        }
        callerToSet = null;
    }

    public bool assigning {
        get { return callerToSet != null; }
    }
}
