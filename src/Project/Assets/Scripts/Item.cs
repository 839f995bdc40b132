/*
 * A shop item that can be owned, bought, upgraded, assigned to a slot and used. The owned count
 * and upgrade level are persisted in PlayerPrefsEnc under keys derived from the guid. Pickups and
 * uses go into an unsaved tempCount that Save folds into the stored count. Assign, Upgrade, Use
 * and OnHold broadcast messages to the current level's object, or to the item itself when it has
 * no levels, so that behaviours under that object react. Gold and gem prices are paid through
 * ResourceManager, while USD items go through the IAP callbacks. The static allItems cache feeds
 * AllUpgradeSum, which gates unlocking.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(ZalvovexGuid))]
public class Item : MonoBehaviour, GlobalIAPInterface.IAPProductHolder
{
    /// <summary>
    /// Message names broadcast to the broadcast object's hierarchy; receivers are optional.
    /// </summary>
    public const string UseItemFunctionName = "UseItem";
    public const string AddItemFunctionName = "AddItem";
    public const string RemoveItemFunctionName = "RemoveItem";
    public const string HoldItemFunctionName = "HoldItem";

    [GameVar(true, "Neve (boltban)")]
    public string itemName;

    /// <summary>
    /// True while the item's level object has received AddItem and not yet RemoveItem.
    /// </summary>
    [NonSerialized]
    public bool assigned = false;

    [GameVar(true, "Bolti sorrend, a kisebb el�bb van")]
    public int shopOrder;
    [GameVar(true, "Maximum h�ny lehet n�lad")]
    public int maxCount = 0;

    /// <summary>
    /// Total upgrade levels across all items required before this item can be bought.
    /// </summary>
    [GameVar(false, "")]
    public int upgradesToUnlock = 0;

    public Material outfitMaterial;
    public AudioClip soundOnUse;
    public bool isSeparator = false;
    
    /// <summary>
    /// Uses the IAP promo ID when one is set, otherwise the item name.
    /// </summary>
    public string analyticsName
    {
        get
        {
            string iapName = itemName;
            if (!string.IsNullOrEmpty(iapProduct.promoID))
            {
                iapName = iapProduct.promoID;
            }
            return iapName;
        }
    }

    public List<ItemLevel> itemLevels;

    [Serializable]
    public class ItemLevel
    {
        public string description;
        public GameObject levelObject;
    }

    public enum ItemSlot
    {
        None,
        Button,
        Outfit,
    }

    public ItemSlot slot = ItemSlot.None;
    public Outfits.Slot outfitSlot;

    UISprite sprite;

    string _guid;
    /// <summary>
    /// Pending change not yet written to the stored count. It can go negative after uses.
    /// </summary>
    int _tempCount = 0;
    
    [GameVar(true, "Bolti le�r�s (On assign:...")]
    public string inShopDescription;

    /// <summary>
    /// Time before which the item cannot be used.
    /// </summary>
    float nextUseTime = float.NegativeInfinity;

    public void AddTimeout(float timeout)
    {
        // Max keeps the longer cooldown, so a shorter timeout never cuts an existing one.
        nextUseTime = Mathf.Max(nextUseTime, ZalvovexTime.time + timeout);
    }

    public GlobalIAPProduct iapProduct;
    [GameVar(true, "Valuta: Gold, Gem, USD")]
    public Currency currency = Currency.Gold;
    public enum Currency
    {
        Gold,
        Gem,
        USD
    }
    [GameVar(false, "")]
    public bool displayOwnCountInShop = true;
    [GameVar(false, "")]
    public bool usesResource = true;
    [GameVar(true, "Bolti �r")]
    public int price = 1;
    [GameVar(true, "")]
    public bool permanentItem = false;
    [GameVar(true, "")]
    public bool displayInShop = true;

    string itemLevelKey { get { return "Item/level/" + guid; } }
    int _upgradeLevel = -1;
    int upgradeLevel
    {
        get
        {
            if (_upgradeLevel < 0)
            {
                _upgradeLevel = PlayerPrefsEnc.Instance.GetInt(itemLevelKey, 0);
            }
            return _upgradeLevel;
        }
        set
        {
            if (_upgradeLevel != value)
            {
                _upgradeLevel = value;
                // Clamped so the stored level never passes the last index of itemLevels.
                _upgradeLevel = Mathf.Min(_upgradeLevel, itemLevels.Count - 1);
                PlayerPrefsEnc.Instance.SetInt(itemLevelKey, _upgradeLevel);
                PlayerPrefsEnc.Instance.Save(false);
            }
        }
    }

    void OnSaveLoaded()
    {
        // Caches are cleared so the next read reloads from the newly loaded save, and pending
        // changes are dropped.
        _upgradeLevel = -1;
        _count = -1;
        tempCount = 0;
    }

    void GetIAPProduct(GlobalIAPInterface.ProductCallback callback)
    {
        if (currency == Currency.USD)
        {
            // Only USD items report themselves as IAP products.
            callback(this);
        }
    }

    public GlobalIAPProduct getProduct()
    {
        return iapProduct;
    }

    public void OnIAPProductConsumed(bool restored = false)
    {
        if (currency == Currency.USD && iapProduct.consumable)
        {
            // Consumable USD purchases are granted here once consumed; non-consumables are granted
            // directly in OnIAPProductPurchased.
            Buy(restored);
        }
        if (ZalvovexUtils.Singleton<NGUIItemSelectArea>.Instance)
        {
            ZalvovexUtils.Singleton<NGUIItemSelectArea>.Instance.Refresh();
        }
    }
    public void OnIAPProductPurchased(bool restored = false)
    {
        if (iapProduct.consumable)
        {
            ZalvovexUtils.Singleton<GlobalIAPManager>.Instance.Consume(this);
        }
        else
        {
            Buy(restored);
        }
        if (ZalvovexUtils.Singleton<NGUIItemSelectArea>.Instance)
        {
            ZalvovexUtils.Singleton<NGUIItemSelectArea>.Instance.Refresh();
        }
    }

    public void SetVisible(bool visible)
    {
        displayInShop = visible;
    }

    public bool IsUnlocked()
    {
        // Example: if every item together has 3 upgrade levels and upgradesToUnlock is 4, the item
        // stays locked.
        return AllUpgradeSum() >= upgradesToUnlock;
    }
    public int GetUseLevel()
    {
        return upgradeLevel;
    }

    public ItemLevel GetCurrentLevel()
    {
        // Indexes itemLevels directly, so it needs at least one level.
        return itemLevels[GetUseLevel()];
    }

    public GameObject GetBroadcastObject()
    {
        if (itemLevels.Count > 0)
        {
            return GetCurrentLevel().levelObject;
        }
        else
        {
            return gameObject;
        }
    }

    void OnLevelWasLoaded(int level)
    {
        // The cache is rebuilt from the newly loaded scene on next access.
        _allItems.Clear();
    }

    static ZalvovexList<Item> _allItems = new ZalvovexList<Item>();
    public static ZalvovexList<Item> allItems
    {
        get
        {
            // Lazily filled with all Items under MapDataBase, inactive ones included. It rescans
            // on every access while the result is empty.
            if (_allItems.Count == 0)
            {
                _allItems.AddRange(ZalvovexUtils.Singleton<MapDataBase>.Instance.GetComponentsInChildren<Item>(true));
            }
            return _allItems;
        }
    }
    public static int AllUpgradeSum()
    {
        int ret = 0;
        for (int i = 0; i < allItems.Count; i++)
        {
            ret += allItems[i].upgradeLevel;
        }
        return ret;
    }

    public bool IsAssignable()
    { 
        return slot != ItemSlot.None;
    }
    public static bool IsOutfit(ItemSlot slot)
    {
        return slot == ItemSlot.Outfit;
    }

    public UISprite GetSprite()
    {
        if (sprite == null)
        {
            // Takes the first UISprite among children, inactive ones included, and caches it.
            sprite = GetComponentsInChildren<UISprite>(true)[0];
        }
        return sprite;
    }

    public bool HasUpgrades()
    {
        return itemLevels.Count > 0;
    }

    public bool CanBeUpgraded()
    {
        return upgradeLevel < itemLevels.Count - 1;
    }
    public bool HasMoneyForUpgrade()
    {
        return CanBeUpgraded() && ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(this.GetCurrencyResource()) >= UpgradeCost();
    }
    public int UpgradeCost()
    {
        if (!CanBeUpgraded())
            return 0;

        // Cost doubles with each level: price 10 at level 2 costs 10 * 2^2 = 40. A fully upgraded
        // item costs 0.
        return Mathf.FloorToInt(price * Mathf.Pow(2, upgradeLevel));
    }
    public void Upgrade(bool ignoreMoney = false)
    {
        if (CanBeUpgraded())
        {
            int cost = UpgradeCost();
            if (ignoreMoney || ZalvovexUtils.Singleton<ResourceManager>.Instance.UseResource(this.GetCurrencyResource(), UpgradeCost()))
            {
                // The old level object gets RemoveItem before the level changes and the new one
                // gets AddItem afterwards, because GetBroadcastObject depends on upgradeLevel.
                if (assigned)
                {
                    GetBroadcastObject().BroadcastMessage(RemoveItemFunctionName, SendMessageOptions.DontRequireReceiver);
                }

                // The level setter persists the value immediately.
                upgradeLevel = upgradeLevel + 1;

                if (assigned)
                {
                    GetBroadcastObject().BroadcastMessage(AddItemFunctionName, SendMessageOptions.DontRequireReceiver);
                }
                ZalvovexAnalytics.GAAction("itemUpgrade:" + analyticsName);
                if (currency == Currency.USD)
                {
                    // The USD amount is sent as price multiplied by 100.
                    ZalvovexAnalytics.GABusinessAction("itemUpgrade:" + analyticsName, "USD", price * 100);
                }
                ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.Action("itemUpgrade", "item", analyticsName, "price", cost, "currency", currency);
                ZalvovexUtils.Singleton<ResourceManager>.Instance.SaveValues();
            }
        }
    }

    public string guid
    {
        get
        {
            if (string.IsNullOrEmpty(_guid))
            {
                ZalvovexGuid gui = GetComponent<ZalvovexGuid>();
                if (gui == null)
                {
                    Debug.LogError("No GUID for " + gameObject.name);
                }
                else
                {
                    _guid = gui.zalvovexGUID;
                }
            }
            return _guid;
        }
    }
    
    string itemCountKey { get { return "Item/count/" + guid; } }
    int _count = -1;
    int count
    {
        get
        {
            // Items that don't use a resource always count as one owned, and writes to count are
            // ignored.
            if (!usesResource)
            {
                return 1;
            }

            if (_count < 0)
            {
                _count = PlayerPrefsEnc.Instance.GetInt(itemCountKey, 0);
            }
            return _count;
        }
        set
        {
            if (usesResource)
            {
                if (_count != value)
                {
                    _count = value;
                    PlayerPrefsEnc.Instance.SetInt(itemCountKey, _count);
                    PlayerPrefsEnc.Instance.Save(false);
                }
            }
        }
    }
    int tempCount
    {
        get
        {
            return _tempCount;
        }
        set
        {
            _tempCount = value;
            // With saveEverythingOnPickup set, every change is folded into the stored count at
            // once.
            if (ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.saveEverythingOnPickup)
            {
                Save();
            }
        }
    }
    void Save()
    {
        // Example: count 3 after one use leaves tempCount -1 and OwnedCount 2; Save makes count 2
        // and tempCount 0.
        count += _tempCount;
        _tempCount = 0;
    }

    void Awake()
    {
        // Awake also runs in edit mode, and the assignment state is reset only in play mode.
        if (Application.isPlaying)
        {
            assigned = false;
        }
    }

    public void Add(int num = 1)
    {
        if (num < 0)
        {
            Debug.LogError("Add < 0");
            return;
        }
        if (num == 0)
        {
            return;
        }
        // The count only goes through the temp counter; persistence happens in Save.
        tempCount += num;
    }

    public void Assign()
    {
        GetBroadcastObject().BroadcastMessage(AddItemFunctionName, SendMessageOptions.DontRequireReceiver);
        assigned = true;
    }

    public void UnAssign()
    {
        GetBroadcastObject().BroadcastMessage(RemoveItemFunctionName, SendMessageOptions.DontRequireReceiver);
        assigned = false;
    }

    public void Use()
    {
        if (CanBeUsed())
        {
            if (usesResource)
            {
                ZalvovexUtils.Singleton<NGUIFloatingTextManager>.Instance.CreateFloatingText("-1 " + itemName);
            }
            // This decrement also applies to permanent items. OwnedCount then nets it against the
            // stored count.
            tempCount--;
            GetBroadcastObject().BroadcastMessage(UseItemFunctionName, SendMessageOptions.DontRequireReceiver);
            if (usesResource)
            {
                ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.Action("itemUse", "item", analyticsName);
                ZalvovexAnalytics.GAAction("itemUse:" + analyticsName);
            }
            NGUITools.PlaySound(soundOnUse);

        }
    }

    public void OnHold(bool held)
    {
        GetBroadcastObject().BroadcastMessage(HoldItemFunctionName, held, SendMessageOptions.DontRequireReceiver);
    }

    public virtual bool CanBeUsed()
    {
        if (!ZalvovexUtils.Singleton<TileBase>.Instance)
        {
            return false;
        }
        // Usable when owned or permanent, past its cooldown, with the player alive and bomb
        // targeting off.
        return (permanentItem || OwnedCount() > 0) && ZalvovexTime.time >= nextUseTime && !PlayerMover.GetPlayerHitable().IsDead() && !PlayerBombTargeter.canBomb;
    }

    public static string CurrencyToLabelString(Currency curr)
    {
        if (curr == Currency.Gold)
        {
            return "#gold";
        }
        if (curr == Currency.Gem)
        {
            return "#gem";
        }
        return " USD";
    }

    public int OwnedCount()
    {
        return count + tempCount;
    }

    public static string GetCurrencyResource(Currency currency)
    {
        if (currency == Currency.Gem)
        {
            return "gem";
        }
        else if (currency == Currency.Gold)
        {
            return "gold";
        }
        else if (currency == Currency.USD)
        {
            // USD logs a message and maps to the "HP" resource name.
            Debug.Log("USD buy not yet implemented");
            return "HP";
        }
        return null;
    }

    public string GetCurrencyResource()
    {
        return GetCurrencyResource(currency);
    }
    public bool CanBuy()
    {
        if (currency == Currency.USD)
        {
            // USD items skip the unlock and balance checks because payment goes through IAP.
            return true;
        }
        return IsUnlocked() && ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(this.GetCurrencyResource()) >= price;
    }

    public bool IsMaxed()
    {
        // Outfits count as maxed once one is owned.
        return (maxCount != 0 && OwnedCount() >= maxCount) || ((IsOutfit(slot) && OwnedCount() > 0));
    }
    public void Buy(bool forFree = false)
    {
        if (!IsMaxed() && CanBuy())
        {
            // Only gold and gem items spend a resource here; USD items are added without a charge.
            if (currency == Currency.USD || ZalvovexUtils.Singleton<ResourceManager>.Instance.UseResource(this.GetCurrencyResource(), price))
            {
                count++;
                BroadcastedFunctions.OnBuy(gameObject, 1);
                // forFree only suppresses analytics; the item is still granted and saved.
                if (!forFree)
                {
                    ZalvovexAnalytics.GAAction("itemBuy:" + analyticsName);
                    ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.Action("itemBuy", "item", analyticsName, "price", price, "currency", currency);
                    if (currency == Currency.USD)
                    {
                        ZalvovexAnalytics.GABusinessAction("itemBuy:" + analyticsName, "USD", price * 100);
                    }
                }
                ZalvovexUtils.Singleton<ResourceManager>.Instance.SaveValues();
                ZalvovexUtils.Singleton<ResourceManager>.Instance.SaveGold();
                // A newly bought outfit is equipped at once, and a button item is offered to a
                // free button slot.
                if (IsOutfit(slot))
                {
                    ZalvovexUtils.Singleton<Outfits>.Instance.Assign(this);
                }
                else if (slot == ItemSlot.Button)
                {
                    NGUIItemCaller.TryAssign(this);
                    NGUIItemCaller.DirtyAll();
                }
            }
        }
    }

    public static void SaveAll()
    {
        // Folds each item's pending tempCount into its stored count.
        foreach(var item in allItems)
        {
            item.Save();
        }
    }

    public static void DrawCheatGUI()
    {
        GUILayout.BeginHorizontal();
        int maxPerLine = 3;
        int sum = 0;
        for (int i = 0; i < allItems.Count; i++)
        {
            if (allItems[i].usesResource)
            {
                // sum cycles 1, 2, 0, and each 0 starts a new row before that button. The first
                // row therefore holds two items and later rows three.
                sum = (sum + 1) % maxPerLine;
                if (sum == 0)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }
                if (GUILayout.Button(allItems[i].itemName + ": " + allItems[i].OwnedCount()))
                {
                    allItems[i].Add(1);
                }

                if (allItems[i].itemLevels.Count > 0)
                {
                    if (GUILayout.Button(allItems[i].upgradeLevel + ""))
                    {
                        // The cheat upgrade ignores cost.
                        allItems[i].Upgrade(true);
                    }
                }
            }
        }
        GUILayout.EndHorizontal();
    }
}
