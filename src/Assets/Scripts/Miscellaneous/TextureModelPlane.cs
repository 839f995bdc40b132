/*
 * A map layer under TileBase that carries fill descriptions and references to two generated child
 * objects. Each fill description pairs a color with a prefab loaded by file name, a rotation and a
 * high flag. RemoveGenerated destroys both generated objects and marks the owning TileBase dirty.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureModelPlane : TileBase.TileBasePlane
{
    /// <summary>
    /// Static fields are shared by every instance, and Unity does not serialize them, so their
    /// contents do not travel with a saved scene or prefab.
    /// </summary>
    public static List<TextureFillData> fillDatas = new List<TextureFillData>();
    public static TextureFillData basicFillData = null;

    public TileBase tileBase;

    public GameObject generatedModelPlane;
    public GameObject generatedHighModelPlane;

    public string layerName = "layer";

    public class TextureFillData
    {
        public Color color;
        public GameObject filler;
        public int rotation;
        public bool high;

        public TextureFillData(string fillerName, Color color, int rotation, bool high)
        {
            this.color = color;
            this.rotation = rotation;
            // The prefab is loaded once, when the fill data is constructed, rather than each time
            // it is used.
            this.filler = ZalvovexAssets.LoadAssetFromFileName<GameObject>(fillerName);
            this.high = high;
        }
    }

    public override void UpdateEditorValues()
    {
    }
    public override void RenameTileBase(string newName, string oldName)
    {
    }

    public void RemoveGenerated()
    {
        // Unity's bool conversion treats destroyed objects as missing. The field is cleared
        // afterwards either way.
        if (generatedModelPlane)
            DestroyImmediate(generatedModelPlane);
        generatedModelPlane = null;
        if (generatedHighModelPlane)
            DestroyImmediate(generatedHighModelPlane);
        generatedHighModelPlane = null;
        // tileBase must be assigned first, as AddTextureModelPlane does, or this line throws a
        // NullReferenceException.
        tileBase.MarkDirty(true);
    }

    public void Fill()
    {
    }
}
