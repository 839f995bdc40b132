/*
 * Displays one shop row for an Item: name, icon, owned count, price, level pips and, when
 * selected, the description and the buy, equip and upgrade buttons. SetItem fills the row, and
 * SetSelected toggles the detail widgets and resizes the background and collider;
 * NGUIItemSelectArea stacks rows by that collider height. In Update, button presses go through the
 * area's TryBuy balance or purchase checks before changing the item, then the row is redrawn and
 * reselected. Drags and presses on the row are forwarded to the area so the list scrolls.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIItemSelectButton : MonoBehaviour
{
    /// <summary>
    /// Added to the collider's z center in SetSelected; bgOversize is the extra height the
    /// background gets over the measured widgets.
    /// </summary>
    public float addToColliderCenter = 2;
    public float bgOversize = 10;

    public UILabel nameLabel;
    public UILabel ownedLabel;
    public UISprite icon;
    public UISprite background;
    NGUIItemSelectArea selectArea;

    public UILabel itemDescriptionLabel;

    public NGUIButtonChecker buyButton;
    public NGUIButtonChecker assignButton;
    public NGUIButtonChecker upgradeButton;
    public UILabel unlockLabel;

    [System.NonSerialized]
    public Item currentItem;
    /// <summary>
    /// Separators always end up false here, so their rows never show item details.
    /// </summary>
    bool currentlySelected = true;

    public List<NGUISelectableButton> upgradeLevels;

    public UILabel separatorLabel;

    /// <summary>
    /// Must be called before drag or press events reach this row, since OnDrag and OnPress forward
    /// to the area.
    /// </summary>
    public void SetSelectArea(NGUIItemSelectArea area)
    {
        selectArea = area;
    }

    /// <summary>
    /// Shows the unlock hint for locked items. With upgradesToUnlock 5 and an upgrade total of 3 it
    /// reads 2 more upgrades; 1 or less takes the singular wording. It then redraws all texts.
    /// </summary>
    public void Refresh()
    {
        if (currentItem.IsUnlocked())
        {
            unlockLabel.gameObject.SetActive(false);
        }
        else
        {
            unlockLabel.gameObject.SetActive(true);
            int toUnlock = currentItem.upgradesToUnlock - Item.AllUpgradeSum();

            if (toUnlock > 1)
            {
                unlockLabel.text = toUnlock + " more upgrades to unlock!";
            }
            else
            {
                unlockLabel.text = toUnlock + " more upgrade to unlock!";
            }
        }

        UpdateTexts();
    }

    /// <summary>
    /// Redraws only for a selected row selling a USD item, since that price text comes from the IAP
    /// product.
    /// </summary>
    void OnIAPUpdate()
    {
        if (currentItem != null && currentlySelected && currentItem.currency == Item.Currency.USD)
        {
            UpdateTexts();
        }
    }

    /// <summary>
    /// Separators hide the level pips and show only their name; other items get counts, prices,
    /// button states and the description.
    /// </summary>
    void UpdateTexts()
    {
        if (currentItem.isSeparator)
        {
            for (int i = 0; i < upgradeLevels.Count; i++)
            {
                upgradeLevels[i].gameObject.SetActive(false);
            }

            separatorLabel.text = currentItem.itemName;
        }
        else
        {
            ownedLabel.text = "x" + currentItem.OwnedCount();
            ownedLabel.gameObject.SetActive(currentItem.displayOwnCountInShop);

            // Both buttons start enabled, and the checks below may disable or hide them. Later
            // checks win, so an unavailable IAP product or a blocked merchant disables an
            // otherwise unlocked buy button.
            buyButton.SetButtonEnabled(true);
            upgradeButton.SetButtonEnabled(true);

            string buyLabel = "Buy: ";
            if (currentItem.currency == Item.Currency.USD)
            {
                if (currentItem.iapProduct.enabled)
                {
                    buyLabel += currentItem.iapProduct.priceString;
                }
                else
                {
                    buyLabel += "N/A";
                }
            }
            else
            {
                buyLabel += currentItem.price + Item.CurrencyToLabelString(currentItem.currency);
            }

            buyButton.GetLabel().text = buyLabel;

            // Maxed items hide the buy button even when selected, because SetSelected shows it
            // first and then calls this method.
            if (currentItem.IsMaxed())
            {
                buyButton.gameObject.SetActive(false);
            }
            else if (currentItem.IsUnlocked())
            {
                buyButton.SetButtonEnabled(true);
            }
            else
            {
                buyButton.SetButtonEnabled(false);
            }

            if (currentItem.currency == Item.Currency.USD && !currentItem.iapProduct.enabled)
            {
                buyButton.SetButtonEnabled(false);
            }

            if (currentItem.slot == Item.ItemSlot.Button && !Merchant.CanBuyItems())
            {
                buyButton.SetButtonEnabled(false);
            }

            // One pip per item level, up to upgradeLevels.Count. Pip i is lit when i is at most
            // the use level, the item is unlocked and, for outfits, owned; a use level of 1 lights
            // pips 0 and 1.
            for (int i = 0; i < upgradeLevels.Count; i++)
            {
                if (i < currentItem.itemLevels.Count)
                {
                    upgradeLevels[i].gameObject.SetActive(true);
                    upgradeLevels[i].SetSelected(currentItem.GetUseLevel() >= i 
                                                    && currentItem.IsUnlocked()                                                  
                                                    && (!Item.IsOutfit(currentItem.slot) || currentItem.OwnedCount() > 0)
                                                );
                }
                else
                {
                    upgradeLevels[i].gameObject.SetActive(false);
                }
            }

            upgradeButton.GetLabel().text = "Upgrade: " + currentItem.UpgradeCost() + Item.CurrencyToLabelString(currentItem.currency);

            // Upgrade is hidden when no upgrade is possible; otherwise it is enabled only under
            // the same unlock and ownership rule as the pips.
            if (!currentItem.CanBeUpgraded())
            {
                upgradeButton.gameObject.SetActive(false);
            }
            else
            {
                if (
                    currentItem.IsUnlocked() &&
                    (
                        !Item.IsOutfit(currentItem.slot) || currentItem.OwnedCount() > 0
                    )
                    )
                {
                    upgradeButton.SetButtonEnabled(true);
                }
                else
                {
                    upgradeButton.SetButtonEnabled(false);
                }
            }

            // An already assigned item keeps the button enabled so it can be unequipped even when
            // the other conditions fail.
            assignButton.SetButtonEnabled((currentItem.IsAssignable() && currentItem.OwnedCount() > 0) || currentItem.assigned);
            assignButton.GetLabel().text =  currentItem.assigned ? "Unequip" : "Equip";

            // Selected items with levels show the current level and, if upgradable, the level at
            // use level + 1. Locked items describe their first level, and anything else shows the
            // shop description.
            if (currentlySelected && currentItem.itemLevels.Count > 0)
            {
                string s;
                if (currentItem.IsUnlocked())
                {
                    s = "Current level: " + currentItem.GetCurrentLevel().description;
                    if (currentItem.CanBeUpgraded())
                    {
                        s += "\nNext: " + currentItem.itemLevels[currentItem.GetUseLevel() + 1].description;
                    }
                }
                else
                {
                    s = "First level: " + currentItem.GetCurrentLevel().description;
                }
                itemDescriptionLabel.text = s;
            }
            else
            {
                itemDescriptionLabel.text = currentItem.inShopDescription;
            }
        }
    }



    /// <summary>
    /// Sets which widgets show, then resizes the row. The background is hidden while bounds are
    /// measured so only the content counts, then stretched to that height plus bgOversize and
    /// centered on it. The bounds are measured again with the background to size the collider,
    /// which the area uses as this row's height.
    /// </summary>
    public void SetSelected(bool selected)
    {
        currentlySelected = selected;

        if (currentItem.isSeparator)
        {
            currentlySelected = false;

            itemDescriptionLabel.gameObject.SetActive(false);
            buyButton.gameObject.SetActive(false);
            assignButton.gameObject.SetActive(false);
            upgradeButton.gameObject.SetActive(false);
            ownedLabel.gameObject.SetActive(false);
            nameLabel.gameObject.SetActive(false);
            separatorLabel.gameObject.SetActive(true);
        }
        else
        {
            separatorLabel.gameObject.SetActive(false);

            itemDescriptionLabel.gameObject.SetActive(selected);
            buyButton.gameObject.SetActive(selected);
            // Equip is shown only for the Outfit slot, and upgrade only when the item has
            // upgrades.
            assignButton.gameObject.SetActive(selected && currentItem.slot == Item.ItemSlot.Outfit);
            upgradeButton.gameObject.SetActive(selected && currentItem.HasUpgrades());
            ownedLabel.gameObject.SetActive(true);
            nameLabel.gameObject.SetActive(true);
        }

        background.gameObject.SetActive(false);
        UpdateTexts();
        Bounds prevBounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
        background.transform.localScale = new Vector3(background.transform.localScale.x, prevBounds.size.y + bgOversize, background.transform.localScale.z);
        background.transform.localPosition = new Vector3(background.transform.localPosition.x, prevBounds.center.y, background.transform.localPosition.z);
        background.gameObject.SetActive(true);

        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
        BoxCollider bc = GetComponent<BoxCollider>();
        bc.center = b.center;
        bc.center += new Vector3(0, 0, addToColliderCenter);
        bc.size = b.size;
        // Rebuilding the size from two components sets the collider's z size to 0.
        bc.size = new Vector3(bc.size.x, bc.size.y);
    }

    /// <summary>
    /// A null item switches the row off, which marks the end of the active rows for the area.
    /// Otherwise the icon copies the atlas and sprite name of the UISprite on the item itself, and
    /// SetSelected(false) gives the row its collapsed size.
    /// </summary>
    public void SetItem(Item si)
    {
        currentItem = si;

        if (currentItem == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            UISprite itemSprite = currentItem.GetComponent<UISprite>();

        
            nameLabel.text = currentItem.itemName;

            icon.atlas = itemSprite.atlas;
            icon.spriteName = itemSprite.spriteName;
            icon.MakePixelPerfect();

            Refresh();
            SetSelected(false);
            
            background.GetComponent<NGUISelectableButton>().SetSelected(currentItem.isSeparator);
        }
    }

    public void OnDrag(Vector2 dir)
    {
        selectArea.OnDrag(dir);
    }

    public void OnPress(bool pressed)
    {
        selectArea.OnPress(pressed);
    }
    
    NGUIButtonChecker checker;
    /// <summary>
    /// Separators never count as pressed; the checker on this row is fetched once and cached.
    /// </summary>
    public bool PressedOnce()
    {
        if (currentItem.isSeparator)
        {
            return false;
        }

        if (checker == null)
        {
            checker = GetComponent<NGUIButtonChecker>();
        }
        return checker.PressedOnce();
    }

    /// <summary>
    /// Buy and upgrade go through TryBuy, which checks the balance or runs the IAP purchase; the
    /// callbacks check again before acting.
    /// </summary>
    void Update()
    {
        if (currentItem != null && !currentItem.isSeparator)
        {
            if (buyButton.PressedOnce())
            {
                NGUIItemSelectArea.TryBuy(currentItem, delegate ()
                {
                    if (currentItem.CanBuy())
                    {
                        if (currentItem.currency != Item.Currency.USD)
                        {
                            // Only non-USD items are bought here; for USD items this callback runs
                            // after a successful in-app purchase and only redraws.
                            currentItem.Buy(false);
                        }

                        UpdateTexts();
                        // Reselects this row in the list; if it is already the selected row, the
                        // area returns early.
                        selectArea.SetItem(currentItem);
                    }
                });
            }

            if (assignButton.PressedOnce())
            {
                if (currentItem.slot == Item.ItemSlot.Button)
                {
                    Debug.LogError("assign from item");
                }
                else if (Item.IsOutfit(currentItem.slot))
                {
                    if (currentItem.assigned)
                    {
                        Outfits.Instance.Unassign(currentItem.outfitSlot);
                        UpdateTexts();
                    }
                    else
                    {
                        Outfits.Instance.Assign(currentItem);
                        UpdateTexts();
                    }
                }
            }

            if (upgradeButton.PressedOnce())
            {
                if(currentItem.CanBeUpgraded())
                {
                    int cost = currentItem.UpgradeCost();
                    NGUIItemSelectArea.TryBuy(cost, currentItem.currency, delegate ()
                    {
                        if (currentItem.HasMoneyForUpgrade())
                        {
                            currentItem.Upgrade(false);
                            UpdateTexts();
                            // All rows refresh because each row's unlock hint depends on the total
                            // upgrade count.
                            selectArea.Refresh();
                            selectArea.SetItem(currentItem);
                        }
                    });
                }
            }
        }
    }

    void OnMenuChange()
    {
        Refresh();
    }
}
