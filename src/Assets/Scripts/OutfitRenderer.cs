/*
 * Registers this object's renderer with Outfits at Start, so its materials follow the equipped
 * outfit.
 */
using UnityEngine;

public class OutfitRenderer : MonoBehaviour {

    void Start()
    {
        Outfits.Instance.AddMaterialRenderer(renderer);
    }
}
