/*
 * Grants a resource while an item is in effect. AddItem and RemoveItem toggle the added flag and
 * ignore repeated calls. With addOnce, AddItem gives amount once, raising the resource's max as
 * well when increaseMax is set, and RemoveItem takes it back. Otherwise Update adds amount per
 * second, scaled by frame time.
 */
using UnityEngine;

public class PassiveAddResource : MonoBehaviour {

    bool added = false;

    [GameVar(true, "Megn�velje az er�forr�s maxim�lis �rt�k�t?")]
    public bool increaseMax;

    [ResourcePopup.PopUp]
    public string resource;
    int resCode;

    [GameVar(true, "H�ny egys�gnyi er�forr�st ad (m�sodpercenk�nt, ha addOnce = False)")] // increase resource by this
    public float amount = 30;

    [GameVar(true, "Egyszer adja hozz�, vagy folyamatosan")]
    public bool addOnce = true;

	void Awake () {
        // The identifier is resolved once here, so resource must already be set when Awake runs.
        resCode = ResourceManager.Instance.GetResourceType(resource).identifier;
	}

    public void AddItem()
    {
        if (!added)
        {
            added = true;

            if (addOnce)
            {
                if (increaseMax)
                    ResourceManager.Instance.GetResourceType(resCode).max += amount;

                ResourceManager.Instance.AddResource(resCode, amount, ResourceManager.AdditionSource.itemUse);
            }
        }
    }

    public void RemoveItem()
    {
        if (added)
        {
            added = false;

            if (addOnce)
            {
                ResourceManager.Instance.UseResource(resCode, amount);

                if (increaseMax)
                    ResourceManager.Instance.GetResourceType(resource).max -= amount;
            }
        }
    }

    void Update()
    {
        if (added && !addOnce)
        {
            // Example: an amount of 30 over a 0.02 s frame adds 0.6.
            ResourceManager.Instance.AddResource(resCode, amount * ZalvovexTime.deltaTime, ResourceManager.AdditionSource.itemUse);
        }
    }

}
