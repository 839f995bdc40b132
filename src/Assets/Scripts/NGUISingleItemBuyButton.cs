/*
 * Labels a buy button with an item's shop text and, when pressed for a non-maxed item, passes
 * TryBuy a callback that buys only if the item is still affordable.
 */
using UnityEngine;

public class NGUISingleItemBuyButton : MonoBehaviour
{
	public NGUIButtonChecker button;
	public UILabel label;

	public Item item;

	void Start(){
		CheckActive();
	}
	void CheckActive(){
		label.text = item.inShopDescription;
		
		// Removes the button at once when the item leaves the shop.
		if(!item.displayInShop || !item.enabled || !item.gameObject.activeInHierarchy){
			DestroyImmediate(gameObject);
			return;
		}
	}
	
	void Update(){
		if(button.PressedOnce() && !item.IsMaxed()){
			NGUIItemSelectArea.TryBuy(item, delegate(){
				if(item.CanBuy())
					item.Buy(false);
			});
		}
		
		CheckActive();
	}
}
