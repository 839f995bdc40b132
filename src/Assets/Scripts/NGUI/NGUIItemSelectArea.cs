/*
 * Runs a scrolling shop list. Awake gathers the items for each category, and one shared pool of
 * row buttons is filled with the current category. Rows are stacked downward from yPos using each
 * row's collider height. Category buttons, row presses, category keys and the movement stick
 * change the selection, and each item change eases yPos so the chosen row lands at the top marker.
 * Touch drags and release momentum move yPos directly, and PositionButtons clamps it every time.
 * The static helpers check a currency balance, run an in-app purchase or redirect to the store,
 * then call back on success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NGUIItemSelectArea : ZalvovexUtils.Singleton<NGUIItemSelectArea>
{
    /// <summary>
    /// -1 means no category yet, so the first SetCategory call (which clamps to 0) never hits the
    /// same-category early return.
    /// </summary>
    int selectedCategory = -1;
    /// <summary>
    /// -1 means no row is selected; SetCategory resets to it, and activeItem then returns null.
    /// </summary>
    int selectedItem = -1;

    /// <summary>
    /// One tab of the shop: its toggle button and the object whose child Item components make up
    /// the tab; items is filled and sorted in Awake.
    /// </summary>
    [System.Serializable]
    public class ShopCategory
    {
        public NGUIButtonChecker button;
        public GameObject itemObject;
        [System.NonSerialized]
        public Item[] items;
    }

    public NGUIItemSelectButton itemButton;
    /// <summary>
    /// Row pool shared by every category, sized in Awake to the largest category so any tab fits
    /// without creating rows later.
    /// </summary>
    ZalvovexList<NGUIItemSelectButton> itemButtons;
    public List<ShopCategory> categories;

    public ZalvovexInput.GenericKey categoryLeftKey;
    public ZalvovexInput.GenericKey categoryRightKey;

    [System.NonSerialized]
    public Item[] items;

    public GameObject top;
    public GameObject bottom;
    /// <summary>
    /// Local y of the top edge of the first row; PositionButtons clamps it and stacks rows below
    /// it.
    /// </summary>
    public float yPos = 0;

    /// <summary>
    /// Shows a not-enough-currency popup whose Ok opens the store, switches to category index 2 and
    /// selects a pack that adds the needed currency. The loop selects each matching pack in turn
    /// and stops at the first whose amount covers price. With packs of 100, 500 and 1000 and a
    /// price of 300 it ends on 500; if none covers it, the last match stays selected.
    /// </summary>
    public static void SetToIAPShop(Item.Currency currency, int price)
    {
        NGUIPopupMenu.PopUpDescriptor popup = new NGUIPopupMenu.PopUpDescriptor();
        string curr = currency == Item.Currency.Gem ? "#gem" : "#gold";
        popup.title = "Low on " + curr;
        popup.mainText = "You don't have enough " + curr + ", why not buy some in the Stash?";
        popup.yesButton = "Ok";
        popup.yesHandler = delegate
        {
            MenuManager.Instance.Back();
            MenuManager.Instance.ChangeMenu(MenuManager.Menu.Store, true, MenuManager.Instance.currentMenu != MenuManager.Menu.Store);
            Instance.SetCategory(2);
            for (int i = 0; i < Instance.items.Length; i++)
            {
                Item it = Instance.items[i];

                AddResourceOnBuy a = it.GetComponent<AddResourceOnBuy>();
                if (a && a.resource == Item.GetCurrencyResource(currency))
                {
                    Instance.SetItem(i);
                    if (a.amountToAdd >= price)
                    {
                        break;
                    }
                }
            }
        };
        NGUIPopupMenu.ShowPopup(popup);
    }

    /// <summary>
    /// Checks the gem balance first: if it is short, the player gets the store popup and no
    /// confirmation appears. Otherwise a Yes/No popup uses text when given, or a default line with
    /// the price, and Yes runs MenuManager.Back before yesButton.
    /// </summary>
    public static void ConfirmGemBuy(int price, NGUIPopupMenu.PopUpDescriptor.HandleButton yesButton, string text = null)
    {
        if (ResourceManager.Instance.GetResource("gem") < price)
        {
            SetToIAPShop(Item.Currency.Gem, price);
            return;
        }

        NGUIPopupMenu.PopUpDescriptor popup = new NGUIPopupMenu.PopUpDescriptor();
        popup.title = "Confirm";
        if (string.IsNullOrEmpty(text))
        {
            popup.mainText = "Are you sure you want to spend " + price + " #gem?";
        }
        else
        {
            popup.mainText = text;
        }
        popup.cancelButton = "No";
        popup.yesButton = "Yes";
        popup.yesHandler = delegate
        {
            MenuManager.Instance.Back();
            yesButton();
        };
        NGUIPopupMenu.ShowPopup(popup);
    }

    /// <summary>
    /// USD items go through the in-app purchase manager behind a waiting popup; any other currency
    /// falls to the balance-check overload with the price truncated to int.
    /// </summary>
    public static void TryBuy(Item item, NGUIPopupMenu.PopUpDescriptor.HandleButton yesButton)
    {
        if (item.currency == Item.Currency.USD)
        {
            NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor
            {
                title = "Processing...",
                mainText = "Please wait.\nThanks for your support!"
            });
            GlobalIAPInterface.OnBuyComplete del = delegate (GlobalIAPInterface.BuyStatus status)
            {
                // Every result first calls Back; a status that is neither a failure nor Success
                // gets no further popup and does not run yesButton.
                MenuManager.Instance.Back();
                if (status == GlobalIAPInterface.BuyStatus.Failure || status == GlobalIAPInterface.BuyStatus.TemporaryFailure)
                {
                    NGUIPopupMenu.PopUpDescriptor popup = new NGUIPopupMenu.PopUpDescriptor();
                    popup.title = "Error";
                    switch (status)
                    {
                        case GlobalIAPInterface.BuyStatus.Failure:
                            popup.mainText = "Purchase unavailable";
                            break;

                        case GlobalIAPInterface.BuyStatus.TemporaryFailure:
                        default:
                            popup.mainText = "Error, please try again later.";
                            break;
                    }
                    popup.yesButton = "OK";
                    popup.yesHandler = MenuManager.Instance.Back;
                    NGUIPopupMenu.ShowPopup(popup);
                }
                else if (status == GlobalIAPInterface.BuyStatus.Success)
                {
                    // Only a successful purchase reports to the rating and analytics managers and
                    // runs yesButton.
                    AppRatingManager.Instance.OnIAP();
                    ZalvovexAnalytics.Instance.ForceAction("IAP",
                                                    "item",
                                                    item.analyticsName);
                    yesButton();
                }
            };
            GlobalIAPManager.Instance.Buy(del, item);
        }
        else
        {
            TryBuy((int)item.price, item.currency, yesButton);
        }
    }
    
    /// <summary>
    /// With enough gold or gems, yesButton runs at once with no confirmation; with too little, the
    /// store popup is shown instead. USD must use the Item overload; here it only logs an error and
    /// never calls yesButton.
    /// </summary>
    public static void TryBuy(int price, Item.Currency currency, NGUIPopupMenu.PopUpDescriptor.HandleButton yesButton)
    {
        if (currency == Item.Currency.Gold || currency == Item.Currency.Gem)
        {
            if (ResourceManager.Instance.GetResource(Item.GetCurrencyResource(currency)) < price)
            {
                SetToIAPShop(currency, price);
            }
            else
            {
                yesButton();
            }
        }
        else
        {
            Debug.LogError("TryBuy USD!!!");
        }
    }

    /// <summary>
    /// Index of the first inactive row. After SetUpItems this equals the current category's item
    /// count, since SetItem(null) switches off the rows past items.Length. Rows are counted only up
    /// to the first inactive one.
    /// </summary>
    int activeItemButtons
    {
        get
        {
            for (int i = 0; i < itemButtons.Count; i++)
            {
                if (!itemButtons[i].gameObject.activeSelf)
                {
                    return i;
                }
            }
            return itemButtons.Count;
        }
    }

    /// <summary>
    /// Returns null when nothing is selected or the index no longer fits items.
    /// </summary>
    public Item activeItem
    {
        get
        {
            int sel = selectedItem;
            if (items != null && sel >= 0 && sel < items.Length)
            {
                return items[sel];
            }

            return null;
        }
    }

    /// <summary>
    /// Real time of the last SetItem call. Update waits itemSwitchTime after it before stick input
    /// can move the selection again, and DragTo eases over the same duration.
    /// </summary>
    float lastItemSwitch;
    const float itemSwitchTime = 0.2f;
    
    /// <summary>
    /// With selectedCategory at -1, this selects category 0 on startup.
    /// </summary>
    void Start()
    {
        OnMenuChange();
    }

    /// <summary>
    /// Reapplying the current category returns early, so a menu change keeps the list as it was.
    /// </summary>
    void OnMenuChange()
    {
        SetCategory(selectedCategory);
    }

    public void SetCategory(int category)
    {
        // Clamps to a valid tab, so the left key on the first tab becomes SetCategory(0) and does
        // nothing.
        category = Mathf.Max(category, 0);
        category = Mathf.Min(category, categories.Count - 1);

        if (category == selectedCategory)
        {
            return;
        }

        // Switching tabs drops the selection and scrolls back to the top before the rows are
        // refilled.
        selectedItem = -1;
        selectedCategory = category;

        for (int i = 0; i < categories.Count; i++)
        {
            NGUISelectableButton b = categories[i].button.GetComponent<NGUISelectableButton>();
            if (b)
            {
                b.SetSelected(i == category);
            }
        }

        items = categories[category].items;
        yPos = top.transform.localPosition.y;
        SetUpItems();

        // Outside touch mode the first row is selected so keys and stick have a starting point;
        // touch users start with none.
        if (ZalvovexInput.Instance.GetInputMode() != ZalvovexInput.InputMode.Touch)
        {
            SetItem(0);
        }
    }

    /// <summary>
    /// Every pooled row is cleared first, which deactivates it, and only rows that get an item are
    /// reactivated; the inactive tail is where activeItemButtons stops.
    /// </summary>
    void SetUpItems()
    {
        for (int i = 0; i < itemButtons.Count; i++)
        {
            NGUIItemSelectButton nb = itemButtons[i];
            nb.SetItem(null);
            int index = i;
            if (index < items.Length)
            {
                Item item = items[index];

                nb.SetItem(item);
                nb.SetSelected(false);

                if (selectedItem == i)
                {
                    nb.SetSelected(true);
                }
            }
        }

        PositionButtons();
    }

    /// <summary>
    /// Finds the item by reference in the current category; an item not in the list leaves the
    /// selection unchanged.
    /// </summary>
    public void SetItem(Item item)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] == item)
            {
                SetItem(i);
                break;
            }
        }
    }

    /// <summary>
    /// The timestamp is taken before the early return, so a held stick at either end still waits
    /// itemSwitchTime between attempts.
    /// </summary>
    public void SetItem(int i)
    {
        lastItemSwitch = ZalvovexTime.realTime;

        i = Mathf.Max(i, 0);
        // Clamps into the active rows; with no active rows the result is -1.
        i = Mathf.Min(activeItemButtons - 1, i);
        if (i == selectedItem)
        {
            return;
        }

        selectedItem = i;
    
        if (selectedItem >= activeItemButtons)
        {
            selectedItem = activeItemButtons - 1;
        }


        // Rows are highlighted before the offset is measured because SetSelected resizes each
        // row's collider, and the offset must use the new heights.
        for (int ii = 0; ii < activeItemButtons; ii++)
        {
            itemButtons[ii].SetSelected(ii == selectedItem);
        }

        // The offset is minus the height of the rows above the selected one, so the target of top
        // plus that sum puts the selected row at the top marker. With rows of 40 and 60, selecting
        // index 2 eases yPos to top.y + 100, and index 0 eases it to top.y.
        float offset = GetButtonsHeight(selectedItem);
        StartCoroutine(DragTo(top.transform.localPosition.y - offset));
    }
    
    /// <summary>
    /// Builds each category's items from its object's children, dropping those hidden from the shop
    /// and sorting by shopOrder. It then creates one row per item of the largest category from the
    /// itemButton template.
    /// </summary>
    void Awake()
    {
        int max = 0;
        for (int i = 0; i < categories.Count; i++)
        {
            ZalvovexList<Item> itemList = ZalvovexObjectPool<ZalvovexList<Item>>.Get();
            itemList.AddRange(categories[i].itemObject.GetComponentsInChildren<Item>());
            itemList.RemoveAll(delegate (Item o)
            {
                return !o.displayInShop;
            });

            categories[i].items = itemList.ToArray();
            // The pooled list is handed back once its contents are copied into the array.
            ZalvovexCollectionPool<ZalvovexList<Item>, Item>.Put(itemList);

            max = Mathf.Max(max, categories[i].items.Length);
            System.Array.Sort(categories[i].items, delegate(Item i1, Item i2)
            {
                return i1.shopOrder.CompareTo(i2.shopOrder);
            });
        }

        itemButtons = new ZalvovexList<NGUIItemSelectButton>(max);
        for (int i = 0; i < max; i++)
        {
            NGUIItemSelectButton nb = (Instantiate(itemButton.gameObject) as GameObject).GetComponent<NGUIItemSelectButton>();
            nb.SetSelectArea(this);
            nb.transform.parent = transform;
            nb.transform.localRotation = Quaternion.identity;
            nb.transform.localScale = Vector3.one;
            itemButtons.Add(nb);
        }
    }

    /// <summary>
    /// Clamps yPos between the top marker and the point where the last row's bottom meets the
    /// bottom marker, then places rows downward from it. With top.y 0, bottom.y -300 and 500 units
    /// of rows, yPos stays in 0..200. When the rows are shorter than the gap, the upper bound falls
    /// below top.y and wins, so the list ends at the bottom marker.
    /// </summary>
    void PositionButtons()
    {
        yPos = Mathf.Max(yPos, top.transform.localPosition.y);

        float totalHeight = GetButtonsHeight(-1);

        yPos = Mathf.Min(bottom.transform.localPosition.y - totalHeight, yPos);

        float y = yPos;
     
        for (int i = 0; i < activeItemButtons; i++)
        {
            NGUIItemSelectButton nb = itemButtons[i];
            BoxCollider bc = nb.GetComponent<BoxCollider>();
            
            // offset is the collider's bottom relative to the row pivot, so each row is shifted
            // until its collider bottom sits at y and its top at the previous row's bottom; x and
            // z are set to 0.
            float offset = bc.center.y - (bc.size.y / 2.0f);
            y -= bc.size.y;

            nb.transform.localPosition = Vector3.up * ((y) - offset);
        }
        UIPanel.RefreshAll();
    }

    /// <summary>
    /// Sum of row heights as a negative number. maxItem -1 covers all active rows; otherwise only
    /// rows before index maxItem count, so 0 gives 0.
    /// </summary>
    float GetButtonsHeight(int maxItem = -1)
    {
        float y = 0;
        for (int i = 0; i < activeItemButtons && (maxItem < 0 || i < maxItem); i++)
        {
            NGUIItemSelectButton nb = itemButtons[i];
            BoxCollider bc = nb.GetComponent<BoxCollider>();
            y -= bc.size.y;
        }
        return y;
    }
    
    public void Refresh()
    {
        for (int i = 0; i < activeItemButtons; i++)
        {
            itemButtons[i].Refresh();
        }
    }

    /// <summary>
    /// Handles category buttons, row presses and the category keys each frame before the throttled
    /// stick input.
    /// </summary>
    void Update()
    {
        for (int i = 0; i < categories.Count; i++)
        {
            if (categories[i].button.PressedOnce())
            {
                SetItem(0);
                SetCategory(i);
            }
        }

        for (int i = 0; i < activeItemButtons; i++)
        {
            if (itemButtons[i].PressedOnce())
            {
                SetItem(i);
            }
        }

        if (ZalvovexInput.Instance.GetGenericKeyDown(categoryLeftKey))
        {
            SetCategory(selectedCategory - 1);
            NTDSettings.ButtonPressFeedback(true, true);
        }
        else if (ZalvovexInput.Instance.GetGenericKeyDown(categoryRightKey))
        {
            SetCategory(selectedCategory + 1);
            NTDSettings.ButtonPressFeedback(true, true);
        }
        // The stick moves only when itemSwitchTime has passed since the last SetItem, so holding
        // it steps once per 0.2 seconds; up above 0.5 selects the previous row.
        if (lastItemSwitch + itemSwitchTime < ZalvovexTime.realTime)
        {
            Vector2 mov = ZalvovexInput.Instance.GetMovementVector();
            if (mov.y > 0.5f)
            {
                SetItem(selectedItem - 1);
                NTDSettings.ButtonPressFeedback(true, true);
            }
            else if (mov.y < -0.5f)
            {
                SetItem(selectedItem + 1);
                NTDSettings.ButtonPressFeedback(true, true);
            }
        }
    }

    /// <summary>
    /// Eases yPos linearly from its current value to target over itemSwitchTime of real time,
    /// repositioning rows each frame, then sets the exact target so the last frame cannot stop
    /// short.
    /// </summary>
    IEnumerator DragTo(float target)
    {
        float start = yPos;

        float startTime = ZalvovexTime.realTime;
        float endTime = startTime + itemSwitchTime;

        while (ZalvovexTime.realTime < endTime)
        {
            float i = Mathf.InverseLerp(startTime, endTime, ZalvovexTime.realTime);
            yPos = Mathf.Lerp(start, target, i);
            PositionButtons();
            yield return null;
        }

        yPos = target;
        PositionButtons();
    }


    #region drag
    public UIDragObject.DragEffect dragEffect = UIDragObject.DragEffect.MomentumAndSpring;

    /// <summary>
    /// How much momentum gets applied when the object is released while being dragged.
    /// </summary>

    public float momentumAmount = 35f;

    float mLastPos = 0f;
    /// <summary>
    /// mPressed and mTouchID tie a drag to the touch that began it, and mMomentum is the speed
    /// LateUpdate keeps applying after release.
    /// </summary>
    bool mPressed = false;
    float mMomentum = 0f;
    int mTouchID = 0;

    /// <summary>
    /// The last recorded time.
    /// </summary>

    float lastRealTime;


    /// <summary>
    /// A new press records the touch, clears momentum and marks the next drag as the first. A
    /// release counts only from the same touch ID, so another finger lifting does not end the drag.
    /// </summary>
    public void OnPress(bool pressed)
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
            if (pressed)
            {
                if (!mPressed)
                {
                    mTouchID = UICamera.currentTouchID;
                    mMomentum = 0f;
                    mPressed = true; mStarted = false;
                }
            }
            else if (mPressed && mTouchID == UICamera.currentTouchID)
            {
                mPressed = false;
            }
        }
    }
    bool mStarted = false;

    void Drag(float y)
    {
        yPos += y;
        PositionButtons();
    }

    /// <summary>
    /// Handle a drag event.
    /// </summary>

    public void OnDrag(Vector2 delta)
    {
        if (mPressed && mTouchID == UICamera.currentTouchID && enabled && NGUITools.GetActive(gameObject))
        {
            // Dividing by the object's y scale turns the event delta into local units.
            float dy = delta.y / transform.localScale.y;

            // The first drag event of each press moves nothing and adds no momentum.
            if (!mStarted)
            {
                dy = 0;
                mStarted = true;
            }

            if (dragEffect != UIDragObject.DragEffect.None)
            {
                // A lerp factor of 0.67 adds 67% of the scaled step: with momentumAmount 35, a dy
                // of 10 adds about 2.35 to mMomentum.
                mMomentum = Mathf.Lerp(mMomentum, mMomentum + dy * (0.01f * momentumAmount), 0.67f);
            }

            Drag(dy);
        }
    }

    /// <summary>
    /// After release, nonzero momentum moves the list by the spring-dampened offset each frame.
    /// While pressed, or once momentum is near zero, the momentum is only decayed and nothing
    /// moves. Time deltas use real time.
    /// </summary>
    void LateUpdate()
    {
        float delta = ZalvovexTime.realTime - lastRealTime;
        bool trigger = true;

        if (mPressed)
        {
        }
        else
        {
            if (Mathf.Abs(mMomentum) > 0.0001f)
            {
                Vector2 mm = new Vector2(0, mMomentum);
                Vector2 offset = NGUIMath.SpringDampen(ref mm, 9f, delta);

                mMomentum = mm.y;
                Drag(offset.y);
                trigger = false;
            }
        }

        if (trigger)
        {
            Vector2 mm = new Vector2(0, mMomentum);
            NGUIMath.SpringDampen(ref mm, 9f, delta);
            mMomentum = mm.y;
        }

        lastRealTime = ZalvovexTime.realTime;
    }
    #endregion
}
