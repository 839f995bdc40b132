/*
 * Hides the sibling Item from the shop as soon as the object awakes.
 */
using UnityEngine;

public class UnlockFullGameOnBuy : MonoBehaviour
{
    void Awake()
    {
        GetComponent<Item>().displayInShop = false;
    }
}
