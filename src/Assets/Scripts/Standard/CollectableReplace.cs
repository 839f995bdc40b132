/*
 * Decides at spawn whether a collectable is swapped for the switchTo prefab because too much of
 * its reported type has been picked up recently. Pickup amounts per type are kept in a static ring
 * buffer of time buckets (PickupData). The buffers are fed by the OnCollectablePickup message that
 * Collectable broadcasts and are persisted through PlayerPrefsEnc. Start reloads the buffers that
 * are not saved once per batch of Awakes. ShouldBeReplaced then compares the bucket average with
 * maxPickupsInPeriod and, when that limit is reached, spawns the replacement and despawns this
 * object.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Collectable))]
public class CollectableReplace : RareUpdateable {
    public GameObject switchTo;
    static bool loadedDirty = false;
    [GameVar(true, "")]
    public int measurementPeriod = 60;
    [GameVar(true, "")]
    public int periodCount = 10;
    [GameVar(true, "")]
    public float maxPickupsInPeriod = 1;
    [GameVar(true, "")]
    public bool saveImmediately = true;
    [GameVar(true, "")]
    public int replaceAfterLastUnlockedPlayCount = 2;
    bool dontSwitch;

    /// <summary>
    /// A circular buffer of periodCount buckets, each measurementPeriod seconds long: pickupTimes
    /// holds the bucket number (UTC seconds divided by the period), pickups holds the total amount
    /// in that bucket, and currentIndex points to the newest bucket.
    /// </summary>
    class PickupData {
        float[] pickups;
        int[] pickupTimes;
        int currentIndex;
        int measurementPeriod;
        bool saveImmediately;
        string type;
        bool saveAtAll;

        public PickupData(CollectableReplace repl, string type) {
            this.currentIndex = 0;
            this.pickups = new float[repl.periodCount];
            this.pickupTimes = new int[repl.periodCount];
            this.measurementPeriod = repl.measurementPeriod;
            this.saveImmediately = repl.saveImmediately;
            this.type = type;
            // When the resource settings say not to persist, Save calls are skipped, and
            // LoadIfNotSaved rereads whatever is stored.
            saveAtAll = true;
            if (type == "gold") {
                if(!ResourceManager.Instance.GetResourceType("gold").saveValue)
                    saveAtAll = false;
            } else {
                if(!NTDSettings.Instance.playerSettings.saveEverythingOnPickup)
                    saveAtAll = false;
            }
            Load();
        }

        float _avgPickups = -1;
        int _avgPickupCountTime = -1;

        public float AveragePickups() {
            // The bucket number is integer division: a period of 60 at time 600 gives bucket 10.
            int thisTime = ZalvovexTime.realWorldUtcTime / measurementPeriod;

            // The result is cached per bucket; RegisterPickup invalidates it by setting the value
            // to -1.
            if (_avgPickups < 0 || _avgPickupCountTime != thisTime) {
                int count = 0;
                _avgPickups = 0;
                float maxPickups = 0;
                for (int i = 0; i < pickups.Length; ++i) {
                    // Only buckets from the last pickups.Length periods are summed, but count
                    // grows for every slot, so the sum is divided by the whole buffer: ten slots
                    // with three recent pickups of 1 average 0.3.
                    if (pickupTimes[i] >= thisTime - pickups.Length)
                        _avgPickups += pickups[i];
                    // The largest amount in the current or previous bucket acts as a floor, so one
                    // busy recent bucket alone can reach the limit: a single pickup of 1 in the
                    // last minute returns at least 1.
                    if (pickupTimes[i] >= thisTime - 1)
                        maxPickups = Mathf.Max(maxPickups, pickups[i]);
                    ++count;
                }
                if (count > 0)
                    _avgPickups /= count;
                _avgPickups = Mathf.Max(_avgPickups, maxPickups);
                _avgPickupCountTime = thisTime;
            }
            return _avgPickups;
        }

        public void RegisterPickup(float amount) {
            bool doSave = saveImmediately;
            int thisTime = ZalvovexTime.realWorldUtcTime / measurementPeriod;
            // Entering a new bucket advances the ring, overwrites the oldest slot and forces a
            // save even when saveImmediately is off.
            if (pickupTimes[currentIndex] != thisTime) {
                currentIndex = (currentIndex + 1) % pickups.Length;
                pickupTimes[currentIndex] = thisTime;
                pickups[currentIndex] = 0;
                doSave = true;
            }
            pickups[currentIndex] += amount;
            _avgPickups = -1;
            if (doSave && saveAtAll)
                Save();
        }

        public void Save() {
            for (int i = 0; i < pickups.Length; ++i) {
                PlayerPrefsEnc.Instance.SetFloat("CollectableReplace/PickupData/" + type + "/pickup/" + i, pickups[i]);
                PlayerPrefsEnc.Instance.SetInt("CollectableReplace/PickupData/" + type + "/pickupTime/" + i, pickupTimes[i]);
            }
            PlayerPrefsEnc.Instance.Save(false);
        }

        void Load() {
            currentIndex = 0;
            for (int i = 0; i < pickups.Length; ++i) {
                pickups[i] = PlayerPrefsEnc.Instance.GetFloat("CollectableReplace/PickupData/" + type + "/pickup/" + i, 0);
                pickupTimes[i] = PlayerPrefsEnc.Instance.GetInt("CollectableReplace/PickupData/" + type + "/pickupTime/" + i, 0);
                // The slot with the latest time becomes currentIndex, so counting continues from
                // it after a restart.
                if (pickupTimes[i] > pickupTimes[currentIndex])
                    currentIndex = i;
            }
        }

        public void LoadIfNotSaved() {
            if (!saveAtAll)
                Load();
        }
    }

    /// <summary>
    /// Shared by all instances and keyed by reported type. It is created lazily by
    /// ShouldBeReplaced, so OnCollectablePickup records only types that have already been checked.
    /// </summary>
    static Dictionary<string, PickupData> datas = null;

    public static void LoadAll() {
        if (datas != null) {
            foreach (PickupData data in datas.Values)
                data.LoadIfNotSaved();
        }
    }

    public static void SaveAll() {
        if (datas != null) {
            foreach (PickupData data in datas.Values)
                data.Save();
        }
    }

    void OnCollectablePickup(float amount) {
        if (datas != null) {
            string type = GetComponent<Collectable>().reportedType;
            PickupData data = null;
            if (datas.TryGetValue(type, out data)) {
                data.RegisterPickup(amount);
            }
        }
    }

    public bool ShouldBeReplaced() {
        if (!switchTo)
            return false;

        // The last unlocked map is exempt until it has been played
        // replaceAfterLastUnlockedPlayCount times, which is 2 by default.
        if (MapManager.lastUnlockedMap == ZalvovexUtils.Singleton<MapManager>.Instance.currentMap && MapManager.lastUnlockedMapPlayCount < replaceAfterLastUnlockedPlayCount)
            return false;

        string type = GetComponent<Collectable>().reportedType;
        if (type == "gold") // we don't ever replace gold
            return false;
        if (datas == null)
            datas = new Dictionary<string, PickupData>();
        PickupData data = null;
        if (!datas.TryGetValue(type, out data)) {
            // The first instance of a type fixes the period settings of its buffer; the values on
            // later instances of that type are not used.
            data = new PickupData(this, type);
            datas.Add(type, data);
        }

        return data.AveragePickups() >= maxPickupsInPeriod;
    }

    void Awake() {
        // Every Awake sets the static flag and the first Start clears it, so a batch of newly
        // woken objects triggers one LoadAll.
        loadedDirty = true;
    }

    // Use this for initialization
    void Start () {
        if (loadedDirty) {
            LoadAll();
            loadedDirty = false;
        }
        // Collectables launched on a trajectory are never switched.
        dontSwitch = GetComponent<OneTimeTrajectory>();

	    if (switchTo && !dontSwitch && ShouldBeReplaced()) {
            ZalvovexPool.Spawn(switchTo, transform.position, Quaternion.identity);
            ZalvovexPool.Despawn(gameObject);
        }
    }

}
