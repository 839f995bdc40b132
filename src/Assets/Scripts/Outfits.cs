/*
 * Tracks which owned outfit item is equipped in each Slot and saves the choice through
 * PlayerPrefsEnc, with one key per slot index. It pushes the matching materials to every
 * registered renderer. The assigned array is built lazily from the saved keys and drops entries
 * whose item is missing or no longer owned. Assign and Unassign update the array, the item and the
 * saved key, then mark the materials dirty. Update rebuilds one material per slot for every
 * renderer. OnSaveLoaded clears the cache, and Load then reapplies the equipped items against the
 * reloaded data.
 */
using UnityEngine;

public class Outfits : ZalvovexUtils.Singleton<Outfits> {

    public enum Slot { Head, Earring, Shirt, Trousers, Hands, Belt, Pauldron, Goggles, Backpack, Greaves, Vambrace };
    /// <summary>
    /// The key is this prefix plus the slot index, so Shirt uses "OutfitSlot+2".
    /// </summary>
    const string AssignedKey = "OutfitSlot+";

    Item[] _assigned;

    Item[] assigned {
        get {
            if (_assigned == null) {
                ZalvovexList<Item> items = Item.allItems;
                var slots = System.Enum.GetValues(typeof(Slot)) as Slot[];
                // There is one entry per Slot value, indexed by the slot's integer value.
                _assigned = new Item[slots.Length];
                for (int i = 0; i < slots.Length; i++) {
                    var key = GetSlotKey(i);
                    string guid = PlayerPrefsEnc.Instance.GetString(key);
                    if (!string.IsNullOrEmpty(guid)) {
                        Item item = items.Find(o => o.guid == guid);
                        if (item == null || item.OwnedCount() <= 0) {
                            // Stale keys are deleted and saved at once, so they are not read again
                            // on the next rebuild.
                            PlayerPrefsEnc.Instance.DeleteKey(key);
                            PlayerPrefsEnc.Instance.Save();
                        } else {
                            _assigned[i] = item;
                        }
                    }
                }
            }
            return _assigned;
        }
    }

    string GetSlotKey(int i) { return AssignedKey + i; }
    string GetSlotKey(Slot slot) { return GetSlotKey((int)slot); }

    void OnSaveLoaded() {
        _assigned = null;
        Load();
    }

    ZalvovexList<Renderer> materialRenderers = new ZalvovexList<Renderer>(4);
    bool materialsDirty = false;
    public Material defaultOutfitMaterial;

    public void AddMaterialRenderer(Renderer rend) {
        materialRenderers.Add(rend);
        materialsDirty = true;
    }

    public void Assign(Item item) {
        if (!Item.IsOutfit(item.slot)) {
            Debug.LogError("trying to assign a non-outfit");
            return;
        }
        if (item.OwnedCount() <= 0)
            return;

        // Clearing the slot first means the item it held gets UnAssign before it is replaced.
        Unassign(item.outfitSlot);

        assigned[(int)item.outfitSlot] = item;
        item.Assign();

        PlayerPrefsEnc.Instance.SetString(GetSlotKey(item.outfitSlot), item.guid);

        PlayerPrefsEnc.Instance.Save();
        materialsDirty = true;
    }

    public void Unassign(Slot slot) {
        if (assigned[(int)slot] != null) {
            assigned[(int)slot].UnAssign();
            assigned[(int)slot] = null;

            PlayerPrefsEnc.Instance.DeleteKey(GetSlotKey(slot));
            PlayerPrefsEnc.Instance.Save();
        }

        // Dirty is set even when the slot was already empty, so Load's unassign pass always
        // triggers a refresh.
        materialsDirty = true;
    }

    void Load() {

        // Snapshot taken before the loop below clears every slot. After OnSaveLoaded this read
        // rebuilds the array from the newly loaded prefs.
        ZalvovexList<Item> previousItems = new ZalvovexList<Item>(assigned);

        var slots = System.Enum.GetValues(typeof(Slot)) as Slot[];
        foreach (var slot in slots) {
            Unassign(slot);
        }

        ZalvovexList<Item> allItems = Item.allItems;
        // Clears the assigned state on every outfit item, including items in no slot, so only the
        // items re-assigned below end up marked.
        foreach (Item item in allItems) {
            if (Item.IsOutfit(item.slot))
                item.UnAssign();
        }

        materialsDirty = true;

        for (int i = 0; i < previousItems.Count; i++) {
            if (previousItems[i] != null)
                Assign(previousItems[i]);
        }

    }

    void Start() {

        materialsDirty = true;
        // Marks the saved items as assigned on the items only; no prefs are written here.
        for (int i = 0; i < assigned.Length; i++) {
            if (assigned[i] != null)
                assigned[i].Assign();
        }
    }

    void Update() {
        if (materialsDirty) {
            materialsDirty = false;
         
            // Material i belongs to slot i. Slots with no item, or whose item has no
            // outfitMaterial, get defaultOutfitMaterial. One array is shared by all renderers.
            Material[] mat = new Material[assigned.Length];
            for (int i = 0; i < assigned.Length; i++) {
                Material thisMat = defaultOutfitMaterial;
                if (assigned[i] != null && assigned[i].outfitMaterial != null)
                    thisMat = assigned[i].outfitMaterial;
                mat[i] = thisMat;
            }

            for (int i = 0; i < materialRenderers.Count; i++) {
                materialRenderers[i].sharedMaterials = mat;
                ColorModifier.UpdateColorInfo(materialRenderers[i], mat);
            }
        }

    }
}
