/*
 * Singleton store of float amounts, one for each configured resource type and indexed by the
 * type's position in resourceTypes. Awake assigns the indices, finds HP, loads saved values and
 * sizes the listener tables. After that, SetResource, AddResource and UseResource change values,
 * clamp all of them through CheckValues and notify the listeners registered for that index. Update
 * applies regen per second while the player is alive, shows floating text for changes that have
 * built up, and writes pending saves once saveSoonInterval real seconds have passed since the last
 * SaveSoon. Positive HP gains also heal nearby orcs through Collect.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ResourceManager : ZalvovexUtils.Singleton<ResourceManager>, QuadTree.Collector
{
    [Serializable]
    public class ResourceType
    {
        public string name;
        public float startAmount;
        public float min;
        public float max;

        /// <summary>
        /// Per-second rate; Update multiplies it by deltaTime, so a rate of 2 at a deltaTime of 0.5
        /// adds 1.
        /// </summary>
        public float regenRate = 0; //how much does it increase/decrease automatically, if not zero
        /// <summary>
        /// When true, regen applies only while the value is below max.
        /// </summary>
        public bool regenIfNotMaxed = false; // regen stops when maxed (for hp)

        public bool saveValue; // save it!?


        // for floating text
        public bool floatingText;
        /// <summary>
        /// Minimum absolute accumulated change before text is shown.
        /// </summary>
        public float floatingTextDisplayDiff = 1;
        /// <summary>
        /// Seconds that must pass after the first unshown change before text is shown.
        /// </summary>
        public float floatingTextDisplayDiffTime = 0;
        [System.NonSerialized]
        public float floatingTextCounter = 0;
        [System.NonSerialized]
        public float floatingTextLastDisplayTime = 0;
        public string prettyName = null;

        [System.NonSerialized]
        public int identifier;
        public const string INVALID = "invalid";
        public const string HP = "HP";

        public const string GenericResistance = "GenericResistance";

        public const string BaseResistance = "BaseResistance";
        public const string FireResistance = "FireResistance";
        public const string EarthResistance = "EarthResistance";
        public const string IceResistance = "IceResistance";
        public const string GasResistance = "GasResistance";

        public const string Gold = "gold";
        public const string Gem = "gem";
        public const string GoldMultiplier = "GoldMultiplier";
        public const string Tutorial = "tutorial";

        public const string RunSpeedMultiplier = "RunSpeedMultiplier";


        public string GetSaveName()
        {
            return ResourceManager.savePrefix + this.name;
        }

        public bool IsMaxed()
        {
            // A max of 0 or less counts as no cap, so such a type never reports maxed.
            return max > 0 && ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(identifier) >= max;
        }
    }

    public const string savePrefix = "PlayerResourceManager/";

    [GameVar(false, "")]
    public float saveSoonInterval = 5.0f;

    /// <summary>
    /// When true, gold from pickups counts double.
    /// </summary>
    public static SavedValue.Bool hasGoldDoubler = new SavedValue.Bool("ResourceManager/hasGoldDoubler", false);
    
    public List<ResourceType> resourceTypes; // contains attributes for each resource type

    /// <summary>
    /// One list per resource index, created on first registration.
    /// </summary>
    private ZalvovexList<Listener>[] listeners;
    /// <summary>
    /// Removals waiting to happen, so UnRegisterListener can be called from inside a callback
    /// without changing the list being walked.
    /// </summary>
    private ZalvovexList<Listener>[] destroyables;
    private int destroyableCount;
    private bool inResourceChange; // cannot delete listeners while scanning through listeners
    private int _goldType = -1;
    private int  _gemType = -1;
    /// <summary>
    /// -1 means not looked up yet; the lookup by name throws if no "gold" type exists.
    /// </summary>
    private int goldType
    {
        get{
            if(_goldType < 0)
		        _goldType = GetResourceType("gold").identifier;
            return _goldType;
        }
    }
    private int gemType
    {
        get{
            if(_gemType < 0)
		        _gemType = GetResourceType("gem").identifier;
            return _gemType;
        }
    }
    /// <summary>
    /// Stays 0 when no type is named "HP".
    /// </summary>
    private int _hpType;

    /// <summary>
    /// Real time of the last SaveSoon call; 0 means no save is pending.
    /// </summary>
    private float saveSoonStart;

    
    public interface Listener
    {
        void OnPlayerResourceChange(int name, float delta, float newAmount);
    }


    private float[] resources;
    /// <summary>
    /// Static, so totals build up until SaveResource reports them for gold.
    /// </summary>
    static float obtainedGold = 0;
    static float spentGold = 0;

    public void RegisterListener(Listener listener, int type)
    {
        // Requires the arrays from ResetListeners, which Awake calls, and a type within range.
        if (listeners[type] == null)
            listeners[type] = new ZalvovexList<Listener>();
        listeners[type].Add(listener);
    }

    public void UnRegisterListener(Listener listener, int type)
    {
        // The removal is deferred: it happens at the start of the next event sent outside another
        // event, and until then dispatch skips this listener for this type.
        destroyableCount++;
        if (destroyables[type] == null)
            destroyables[type] = new ZalvovexList<Listener>();
        destroyables[type].Add(listener);
    }

    public void ResetListeners()
    {
        // Refused during dispatch. Otherwise it drops every registration and pending removal.
        if (inResourceChange)
        {
            Debug.LogError("ResetListeners while inResourceChange!");
            return;
        }
        listeners = new ZalvovexList<Listener>[resources.Length];
        destroyables = new ZalvovexList<Listener>[resources.Length];
        destroyableCount = 0;
    }

    private void SendResourceChangeEvent(int name, float delta, float newAmount)
    {
        // Remembers whether this call is nested inside a listener callback, so only the outermost
        // call flushes removals and clears the flag.
        bool localinResourceChange = inResourceChange;
        if (!inResourceChange && destroyableCount > 0)
        {
            for (int i = 0; i < destroyables.Length; i++)
            {
                if (destroyables[i] != null)
                {
                    for (int o = 0; o < destroyables[i].Count; o++)
                    {
                        if (listeners[i] != null)
                            listeners[i].Remove(destroyables[i][o]);
                    }
                }
            }
            destroyables = new ZalvovexList<Listener>[resources.Length];
            destroyableCount = 0;
        }
        if (!localinResourceChange)
        {
            inResourceChange = true;
        }
        if (listeners[name] != null)
        {
            for (int i = 0; i < listeners[name].Count; i++)
            {
                var listener = listeners[name][i];
                // Skips listeners queued for removal that have not been flushed yet.
                if (destroyableCount == 0 || (destroyables[name] == null || !destroyables[name].Contains(listener)))
                    listener.OnPlayerResourceChange(name, delta, newAmount);
            }
        }
        if (!localinResourceChange)
        {
            inResourceChange = false;
        }
    }

    public enum AdditionSource
    {
        pickup,
        purchase,
        itemUse,
        extra,
        none,
    }

    public ResourceType GetResourceType(string name)
    {
        foreach (var resourceType in resourceTypes)
        {
            if (resourceType.name.Equals(name))
            {
                return resourceType;
            }
        }

        // Unknown names throw, and every string overload depends on this lookup.
        throw new Exception("resource type " + name + " does not exist!!!");
    }

    public ResourceType GetResourceType(int code)
    {
        return resourceTypes[code];
    }

    public string[] GetResources()
    {
        string[] resultArray = new string[resourceTypes.Count];

        for (int i = 0; i < resourceTypes.Count; i++)
        {
            resultArray[i] = resourceTypes[i].name;
        }
        return resultArray;
    }

    public bool HasResource(int type)
    {
        // Strictly positive; an amount of exactly 0 counts as none.
        return GetResource(type) > 0;
    }

    public float GetResource(int type)
    {
        return resources[type];
    }

    public float GetResource(string type)
    {
        return GetResource(GetResourceType(type).identifier);
    }

    public void SetResource(int type, float amount)
    {
        // The delta is taken before clamping, so it can differ from the real change: HP 50 with
        // max 100, set to 150, reports a delta of 100 and a new value of 100. CheckValues also
        // clamps every other resource, and the event is sent even when nothing changed.
        float deltaAmount = amount - resources[type];
        resources[type] = amount;

        CheckValues();

        SendResourceChangeEvent(type, deltaAmount, resources[type]);
    }

    public void SetResource(string type, float amount)
    {
        SetResource(GetResourceType(type).identifier, amount);
    }

    public bool UseResource(string type, float amount)
    {
        return UseResource(GetResourceType(type).identifier, amount);
    }

    public bool UseResource(int type, float amount)
    {
        // A zero amount returns false without spending anything. With gold at 30, using 50 returns
        // false and leaves it unchanged, while using 20 leaves 10 and returns true.
        if (amount == 0)
            return false;
            
        float oldAmount = GetResource(type);
        //Return false if not enough resources
        if (oldAmount < amount)
            return false;

        this.AddResource(type, -amount, AdditionSource.none);
        return true;
    }

    public void AddResource(string type, float amount, AdditionSource source)
    {
        AddResource(GetResourceType(type).identifier, amount, source);
    }

    public void AddResource(int type, float amount, AdditionSource source)
    {
        // Index 0 is never changed through AddResource, although SetResource can still change it.
        if (type == 0)
            return;
        if (amount != 0)
        {
            // Analytics bookkeeping runs before the amount is applied. A pickup of 5 with the
            // doubler adds 10 to obtainedGold, and spending 20 adds 20 to spentGold.
            if (type == goldType)
            {
                if (amount > 0)
                    obtainedGold += (bool)hasGoldDoubler && source == AdditionSource.pickup ? amount * 2 : amount;
                else
                    spentGold -= amount;
            }
            else if (type == gemType)
            {
                if (amount > 0)
                    ZalvovexAnalytics.GAAction("obtainGem", amount);
                else
                    ZalvovexAnalytics.GAAction("spendGem", -1 * amount);
            }
            else if (type == _hpType)
            {
                if (amount > 0)
                {
                    // Stored for Collect, which ApplyCollector calls back for elements within
                    // orcHealRadius of the player.
                    lastHealAmount = amount;
                    if (ZalvovexUtils.Singleton<TileBase>.Instance)
                    {
                        Hitable.ApplyCollector(PlayerMover.GetPlayerHitable().lastPos,
                            ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.orcHealRadius,
                            2, this);
                    }
                }
            }

            float oldValue = resources[type];
            // Doubling is applied here, so the listener event carries the doubled amount.
            if (type == goldType && (bool)hasGoldDoubler && amount > 0 && source == AdditionSource.pickup)
            {
                amount *= 2;
            }
            resources[type] += amount;
            CheckValues();

            float newValue = resources[type];
            // Events, floating text and saving happen only if clamping left a real change; for
            // example, adding gold while it is at max does nothing further.
            if (oldValue != newValue)
            {
                SendResourceChangeEvent(type, amount, newValue);

                // show floating text if feasable
                if (resourceTypes[type].floatingText && ZalvovexUtils.Singleton<TileBase>.Instance)
                {
                    // Adds the clamped change, not the requested amount.
                    resourceTypes[type].floatingTextCounter += newValue - oldValue;
                    // Set only on the first change of a batch, so the display delay counts from
                    // the first unshown change.
                    if (resourceTypes[type].floatingTextLastDisplayTime == 0)
                    {
                        resourceTypes[type].floatingTextLastDisplayTime = ZalvovexTime.time;
                    }
                }
                    


                // save if it changed
                if (resourceTypes[type].saveValue)
                    SaveSoon();
            }
        }
    }

    public void SaveSoon() {
        // Only restarts the timer, so repeated calls delay the write until changes pause for
        // saveSoonInterval.
        saveSoonStart = ZalvovexTime.realTime;
    }

    void OnDisable()
    {
        // Writes every type marked saveValue immediately.
        SaveValues();
    }

    private float lastHealAmount = 0;

    public void Collect(QuadTree.QuadTreeElement element)
    {
        // Expects each collected element to be a Hitable, and heals only enabled, active Orcs, by
        // the last HP gain.
        Hitable h = element as Hitable;

        Orc orc = h.GetComponent<Orc>();
        if (orc && orc.enabled && orc.gameObject.activeInHierarchy)
        {
            BroadcastedFunctions.PlayerHeal(orc.gameObject, lastHealAmount);
        }
    }

    /// <summary>
    /// Raises each value to its min and lowers it to its max only when max is greater than min, so
    /// min 0 with max 0 leaves no upper cap. It then raises OnDeath if HP is 0 or less and the
    /// player exists and is not dead yet.
    /// </summary>
    void CheckValues()
    {
        for (int i = 0; i < resourceTypes.Count; i++)
        {
            resources[resourceTypes[i].identifier] = Mathf.Max(resources[resourceTypes[i].identifier]
                , resourceTypes[i].min);

            if (resourceTypes[i].max > resourceTypes[i].min)
                resources[resourceTypes[i].identifier] = Mathf.Min(resources[resourceTypes[i].identifier],
                        resourceTypes[i].max);
        }

        if (resources[_hpType] <= 0.0
            && PlayerMover.GetPlayerHitable()
            && !PlayerMover.GetPlayerHitable().IsDead())
            BroadcastedFunctions.OnDeath(PlayerMover.GetPlayerHitable().gameObject);
    }

    void Update()
    {
        if (!Application.isPlaying)
            return;

        // Regen is added raw here and clamped just after by CheckValues.
        if (PlayerMover.GetPlayerHitable() && !PlayerMover.GetPlayerHitable().IsDead())
        {
            foreach (ResourceType type in resourceTypes)
            {
                if (type.regenRate != 0)
                {
                    // HP at 100 with max 100 stops regenerating while regenIfNotMaxed is set.
                    if (!type.regenIfNotMaxed || type.max > resources[type.identifier])
                    {
                        float amountToApply = type.regenRate * ZalvovexTime.deltaTime;
                        resources[type.identifier] += amountToApply;
                    }
                }
            }
        }

        CheckValues();

        foreach (ResourceType type in resourceTypes)
        {
            if (type.regenRate != 0)
            {
                float amountToApply = type.regenRate * ZalvovexTime.deltaTime;
                // Sent every frame for regen types, even while the player is dead. The delta is
                // the nominal rate times deltaTime, not the actual change.
                SendResourceChangeEvent(type.identifier, amountToApply, resources[type.identifier]);
            }


            // display floating text if feasable
            if( Mathf.Abs(type.floatingTextCounter) >= type.floatingTextDisplayDiff
                && type.floatingTextDisplayDiffTime + type.floatingTextLastDisplayTime < ZalvovexTime.time
                && ZalvovexUtils.Singleton<NGUIFloatingTextManager>.Instance )
            {
                // The cast truncates toward zero: a counter of 3.7 shows "+ 3" and keeps 0.7, and
                // a counter of -2.4 shows "- 2" and keeps -0.4.
                int count = (int)type.floatingTextCounter;
                if( count > 0 )
                    ZalvovexUtils.Singleton<NGUIFloatingTextManager>.Instance.CreateFloatingText("+ "+count+" "+type.prettyName);
                else
                    ZalvovexUtils.Singleton<NGUIFloatingTextManager>.Instance.CreateFloatingText("- "+(count*-1)+" "+type.prettyName);
                type.floatingTextCounter -= count;
                // Reset so the next change starts a new delay.
                type.floatingTextLastDisplayTime = 0;
            }

            // Sits inside the per-type loop, but SaveValues clears saveSoonStart, so it writes at
            // most once per frame.
            if (saveSoonStart > 0 && saveSoonStart + saveSoonInterval < ZalvovexTime.realTime)
                SaveValues();
        }
    }

    void Awake()
    {
        saveSoonStart = 0;
        // Order matters: indices and the HP index come first, goldType needs those indices, Load
        // fills the array, and the listener tables are sized from it.
        resources = new float[resourceTypes.Count];

        for (int i = 0; i < resourceTypes.Count; i++)
        {
            resourceTypes[i].identifier = i;
            resourceTypes[i].floatingTextCounter = 0;
            if (resourceTypes[i].name == "HP")
            {
                _hpType = resourceTypes[i].identifier;
            }
            resourceTypes[i].floatingTextLastDisplayTime = 0;
        }

        if (ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.saveEverythingOnPickup)
        {
            resourceTypes[goldType].saveValue = true;
        }

        Load(); //This should be before verything else.

        this.ResetListeners();
    }

    void Load()
    {
        for (int i = 0; i < resourceTypes.Count; i++)
        {
            // Keys are savePrefix plus the name, and missing keys fall back to startAmount.
            // Nothing is clamped or announced here.
            resources[resourceTypes[i].identifier] = PlayerPrefsEnc.Instance.GetFloat(resourceTypes[i].GetSaveName(),
                resourceTypes[i].startAmount);
        }
    }

    private void OnSaveLoaded()
    {
        // Reloads every value from storage, with no clamping and no listener events.
        Load();
    }

    void Start()
    {
        saveSoonStart = 0;

        // Goes through SetResource, so the value is clamped and tutorial listeners are notified.
        if (ZalvovexUtils.Singleton<TileBase>.Instance)
            SetResource("tutorial", ZalvovexUtils.Singleton<TileBase>.Instance.tutorialLevel);
        else
            SetResource("tutorial", 0);
    }

    public void SaveValues()
    {
        saveSoonStart = 0;
        for (int i = 0; i < resourceTypes.Count; i++)
        {
            if (resourceTypes[i].saveValue)
            {
                SaveResource(i);
            }
        }
    }

    public void SaveGold()
    {
        this.SaveResource(goldType);
    }

    public void SaveResource(int identifier)
    {
        // Checks that the stored index still matches the list position.
        if (resourceTypes[identifier].identifier != identifier)
            Debug.LogError("resourceTypes[i].identifier != i");

        // Gold analytics totals are reported and reset only when gold is saved.
        if (identifier == goldType)
        {
            if (obtainedGold > 0)
            {
                ZalvovexAnalytics.GAAction("obtainGold", obtainedGold);
                obtainedGold = 0;
            }
            if (spentGold > 0)
            {
                ZalvovexAnalytics.GAAction("spendGold", spentGold);
                spentGold = 0;
            }
        }

        PlayerPrefsEnc.Instance.SetFloat(resourceTypes[identifier].GetSaveName(),
            resources[identifier]);

        // Storage is flushed once per saved type, so SaveValues can write several times in a row.
        PlayerPrefsEnc.Instance.Save();
    }

    public void OnPickUpCollectable(int type, float amount)
    {
        this.AddResource(type, amount, AdditionSource.pickup);
    }

    public void ResetAll()
    {
        for (int i = 0; i < resourceTypes.Count; i++)
        {
            // Restores start amounts with no clamping, no events and no save.
            resources[resourceTypes[i].identifier] = resourceTypes[i].startAmount;
        }
    }

    public void DrawCheatGUI()
    {
        if (GUILayout.Button("Reset all"))
        {
            ResetAll();
        }
        GUILayout.BeginHorizontal();
        // part is incremented before the wrap check: for indices 0, 1, 2 it becomes 1, 2, 0, so
        // the first row holds two buttons and later rows three.
        int part = 0;
        for (int i = 0; i < resources.Length; i++)
        {
            bool cheatable = false;
            string name = "ERR";
            foreach (ResourceType type in resourceTypes)
            {
                if (type.identifier == i)
                {
                    name = type.name;
                    cheatable = true;
                    break;
                }
            }

            if (cheatable)
            {
                part = (part + 1) % 3;
                if (part == 0)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }

                if (GUILayout.Button(name + ": " + resources[i].ToString("F2") + " +100"))
                {
                    // The extra source means gold doubling does not apply.
                    ZalvovexUtils.Singleton<ResourceManager>.Instance.AddResource(i, 100, ResourceManager.AdditionSource.extra);
                }
            }
        }

        GUILayout.EndHorizontal();
    }
}
