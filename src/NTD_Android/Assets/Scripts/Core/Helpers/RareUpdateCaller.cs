/*
 * Schedules throttled update callbacks for the RareUpdateable scripts on one object. Scripts
 * register through AddUpdate into up to three lists taken from a pool. Once Start has run, three
 * coroutines serve them: one classifies the object from its distance to the player, one calls the
 * rare and rare-timed updates, and one calls the rare fixed updates. In Normal mode the updates
 * run every frame or fixed step, and in any other mode every 0.6 seconds. When the last script is
 * removed, the lists go back to the pool and every coroutine stops until a new registration
 * arrives.
 */
using UnityEngine;
using static ShmUtils;
using System.Collections;

/// <summary>
/// This class automatically checks if we're close to the player.
/// </summary>
public class RareUpdateCaller : MonoBehaviour
{
	/// <summary>
	/// How often should update get called?
	/// </summary>
    public const float RareUpdateInterval = .6f;

	/// <summary>
	/// How often should fixed update get called?
	/// </summary>
    public const float RareFixedUpdateInterval = .6f;

	/// <summary>
	/// How often should we do the distance check, updates deactivated?
	/// </summary>
    public const float CheckInterval = .3f;

	/// <summary>
	/// How often should we do the distance check, updates activated?
	/// </summary>
    public const float CheckNearInterval = 1f;

    /// <summary>
    /// Normal until the distance check first runs; from then on CheckDistanceCoroutine sets it to
    /// Observed or Slow whenever the component is enabled.
    /// </summary>
    public RareUpdateable.UpdateMode currentUpdateMode = RareUpdateable.UpdateMode.Normal;

	[System.NonSerialized]
	public Transform cachedTransform;

	[System.NonSerialized]
	public Hitable hitable;

    /// <summary>
    /// Static and shared by all instances, so a wait creates no new yield instruction.
    /// </summary>
    static YieldInstruction waitForCheck = new WaitForSeconds(CheckInterval);
    static YieldInstruction waitForCheckNear = new WaitForSeconds(CheckNearInterval);

    static YieldInstruction waitForRareUpdate = new WaitForSeconds(RareUpdateInterval);
    static YieldInstruction waitForRareFixedUpdate = new WaitForSeconds(RareFixedUpdateInterval);
	static YieldInstruction waitForFixedUpdate = new WaitForFixedUpdate();

    ZalvovexList<RareUpdateable> _rareUpdates;
    /// <summary>
    /// Takes a list from the object pool on first access. RemoveUpdate returns the list and nulls
    /// the field once it is empty, so code that only checks for work reads the underscored field
    /// and creates no list.
    /// </summary>
    ZalvovexList<RareUpdateable> rareUpdates
    {
        get
        {
            if (_rareUpdates == null)
            {
                _rareUpdates = ZalvovexObjectPool<ZalvovexList<RareUpdateable>>.Get();
            }
            return _rareUpdates;
        }
    }

    ZalvovexList<RareUpdateable> _rareTimedUpdates;
    ZalvovexList<RareUpdateable> rareTimedUpdates
    {
        get
        {
            if (_rareTimedUpdates == null)
            {
                _rareTimedUpdates = ZalvovexObjectPool<ZalvovexList<RareUpdateable>>.Get();
            }
            return _rareTimedUpdates;
        }
    }
    ZalvovexList<RareUpdateable> _rareFixedUpdates;
    ZalvovexList<RareUpdateable> rareFixedUpdates
    {
        get
        {
            if (_rareFixedUpdates == null)
            {
                _rareFixedUpdates = ZalvovexObjectPool<ZalvovexList<RareUpdateable>>.Get();
            }
            return _rareFixedUpdates;
        }
    }

    bool distanceCheckRunning = false;
    bool rareTimedUpdateRunning = false;
    bool rareFixedUpdateRunning = false;

    /// <summary>
    /// Adds the script to each list that was asked for. Before Start has run, only the lists are
    /// filled and Start launches the coroutines. After that, each coroutine is launched here the
    /// first time a script needs it, and the running flags keep it from starting twice.
    /// </summary>
    public void AddUpdate(RareUpdateable script, bool rareUpdate, bool rareTimedUpdate, bool rareFixedUpdate)
    {
        if (rareUpdate)
        {
            rareUpdates.Add(script);
        }

        if (rareTimedUpdate)
        {
            rareTimedUpdates.Add(script);
        }

        if (rareFixedUpdate)
        {
            rareFixedUpdates.Add(script);
        }

        if (started)
        {
            if (!distanceCheckRunning)
            {
                // Any kind of registration starts the distance check, since both update loops read
                // currentUpdateMode.
                if (rareUpdate || rareTimedUpdate || rareFixedUpdate)
                {
                    StartCoroutine(CheckDistanceCoroutine());
                    distanceCheckRunning = true;
                }
            }

            if (!rareTimedUpdateRunning)
            {
                // Rare and rare-timed updates share one coroutine.
                if (rareUpdate || rareTimedUpdate)
                {
                    StartCoroutine(RareTimedUpdateCoroutine());
                    rareTimedUpdateRunning = true;
                }
            }

            if (!rareFixedUpdateRunning && rareFixedUpdate)
            {
                StartCoroutine(RareFixedUpdateCoroutine());
                rareFixedUpdateRunning = true;
            }
        }
    }

    /// <summary>
    /// Removes the script from every list it may be in and returns any emptied list to the
    /// collection pool. When all three are gone, Disable stops the coroutines and clears the flags,
    /// so a later AddUpdate restarts them.
    /// </summary>
    public void RemoveUpdate(RareUpdateable script)
    {
        if (_rareUpdates != null)
        {
            _rareUpdates.Remove(script);
            if (_rareUpdates.Count == 0)
            {
                ZalvovexCollectionPool<ZalvovexList<RareUpdateable>, RareUpdateable>.Put(_rareUpdates);
                _rareUpdates = null;
            }
        }

        if (_rareTimedUpdates != null)
        {
            _rareTimedUpdates.Remove(script);
            if (_rareTimedUpdates.Count == 0)
            {
                ZalvovexCollectionPool<ZalvovexList<RareUpdateable>, RareUpdateable>.Put(_rareTimedUpdates);
                _rareTimedUpdates = null;
            }
        }

        if (_rareFixedUpdates != null)
        {
            _rareFixedUpdates.Remove(script);
            if (_rareFixedUpdates.Count == 0)
            {
                ZalvovexCollectionPool<ZalvovexList<RareUpdateable>, RareUpdateable>.Put(_rareFixedUpdates);
                _rareFixedUpdates = null;
            }
        }

        if (_rareUpdates == null && _rareTimedUpdates == null && _rareFixedUpdates == null)
        {
            Disable();
        }
    }

    /// <summary>
    /// A transform or Hitable that is already set is kept, and each is looked up only when null.
    /// </summary>
    void Awake()
    {
        if (cachedTransform == null)
        {
            cachedTransform = transform;
        }

        currentUpdateMode = RareUpdateable.UpdateMode.Normal;

        if (hitable == null)
        {
            hitable = GetComponent<Hitable>();
        }

        started = false;
    }

    bool started;

    /// <summary>
    /// Starts the coroutines that registrations made before Start require; setting started hands
    /// later registrations over to AddUpdate.
    /// </summary>
    void Start()
    {
        if (!started)
        {
            started = true;

            if (!distanceCheckRunning)
            {
                if (_rareUpdates != null || _rareTimedUpdates != null || _rareFixedUpdates != null)
                {
                    StartCoroutine(CheckDistanceCoroutine());
                    distanceCheckRunning = true;
                }
            }

            if (!rareTimedUpdateRunning)
            {
                if (_rareUpdates != null || _rareTimedUpdates != null)
                {
                    StartCoroutine(RareTimedUpdateCoroutine());
                    rareTimedUpdateRunning = true;
                }
            }

            if (!rareFixedUpdateRunning && _rareFixedUpdates != null) 
            {
                StartCoroutine(RareFixedUpdateCoroutine());
                rareFixedUpdateRunning = true;
            }
        }

        currentUpdateMode = RareUpdateable.UpdateMode.Normal;
    }

    /// <summary>
    /// Stops every coroutine on this component and clears the flags so the loops can be started
    /// again.
    /// </summary>
    void Disable()
    {
        distanceCheckRunning = false;
        rareTimedUpdateRunning = false;
        rareFixedUpdateRunning = false;
        
		StopAllCoroutines();
    }

    /// <summary>
    /// Unity calls Start only once, so loops stopped by disabling come back only through a later
    /// AddUpdate.
    /// </summary>
    void OnDisable()
    {
        Disable();
    }

    /// <summary>
    /// Waits a frame. Then, while enabled, it marks the object Observed inside the player's square
    /// trigger area and Slow outside it. The next check comes after 1 second if the mode is still
    /// Normal and after 0.3 seconds otherwise.
    /// </summary>
    IEnumerator CheckDistanceCoroutine()
    {
        while (true)
        {
            yield return null;

            if (enabled)
            {
                currentUpdateMode = PlayerMover.IsInPlayerRadius(cachedTransform) ? RareUpdateable.UpdateMode.Observed : RareUpdateable.UpdateMode.Slow;
            }

            if (currentUpdateMode == RareUpdateable.UpdateMode.Normal)
            {
                yield return waitForCheckNear;
            }
            else
            {
                yield return waitForCheck;
            }
        }
    }

    /// <summary>
    /// Calls the rare-timed updates with the game time that passed since the previous pass, then
    /// the plain rare updates. In Normal mode it loops every frame. Otherwise the first wait is a
    /// random fraction of 0.6 seconds, which spreads out objects that started together, and later
    /// waits are the full 0.6 seconds. While disabled it only resets its clock, so the first delta
    /// after re-enabling leaves out the disabled time.
    /// </summary>
    IEnumerator RareTimedUpdateCoroutine()
    {
        float oldStartTime = ZalvovexTime.time;
        
        bool waitedRandom = false;

        // Yielding null resumes on the next frame.
        YieldInstruction waitForNextFrame = null;

        //we wait the first frame because scripts may register themselves on the first frame
        yield return waitForNextFrame;

        while (true)
        {
            if (enabled)
            {
                float newStartTime = ZalvovexTime.time;

                float deltaTime = newStartTime - oldStartTime;

                // Checks the backing field so an absent list is not taken from the pool just to be
                // iterated.
                if (_rareTimedUpdates != null)
                {
                    for (int i = 0; i < rareTimedUpdates.Count; i++)
                    {
                        rareTimedUpdates[i].DoRareTimedUpdate(deltaTime);
                    }
                }

                if (_rareUpdates != null)
                {
                    for (int i = 0; i < rareUpdates.Count; i++)
                    {
                        rareUpdates[i].DoRareUpdate();
                    }
                }

                if (currentUpdateMode != RareUpdateable.UpdateMode.Normal)
                {
                    if (waitedRandom)
                    {
                        yield return waitForRareUpdate;
                    }
                    else
                    {
                        waitedRandom = true;
                        // Example: Random.value 0.5 gives a first wait of 0.3 seconds.
                        yield return new WaitForSeconds(RareUpdateInterval * UnityEngine.Random.value);
                    }
                }
                else
                {
                    yield return waitForNextFrame;
                }

                // Runs after the yield, so the next delta covers the wait that just ended.
                oldStartTime = newStartTime;
            }
            else
            {
                oldStartTime = ZalvovexTime.time;
                yield return waitForRareUpdate;
            }
        }
    }

    /// <summary>
    /// Follows the timed loop's pattern for fixed updates. In Normal mode it yields
    /// WaitForFixedUpdate and passes fixedDeltaTime instead of the measured time; in other modes it
    /// passes the time measured over roughly 0.6 seconds.
    /// </summary>
    IEnumerator RareFixedUpdateCoroutine()
    {
        float oldStartTime = ZalvovexTime.time;

        bool waitedRandom = false;

        //we wait the first frame because scripts may register themselves on the first frame
        yield return null;

        while (true)
        {
            if (enabled)
            {
                float newStartTime = ZalvovexTime.time;

                float deltaTime = newStartTime - oldStartTime;

                if (currentUpdateMode == RareUpdateable.UpdateMode.Normal)
                {
                    deltaTime = ZalvovexTime.fixedDeltaTime;
                }

                if (_rareFixedUpdates != null)
                {
                    for (int i = 0; i < rareFixedUpdates.Count; i++)
                    {
                        rareFixedUpdates[i].DoRareFixedUpdate(deltaTime);
                    }
                }

                if (currentUpdateMode != RareUpdateable.UpdateMode.Normal)
                {
                    if (waitedRandom)
                    {
                        yield return waitForRareFixedUpdate;
                    }
                    else
                    {
                        waitedRandom = true;
                        // The random first wait is scaled by RareUpdateInterval; both intervals
                        // are 0.6 seconds.
                        yield return new WaitForSeconds(RareUpdateInterval * UnityEngine.Random.value);
                    }
                }
                else
                {
                    yield return waitForFixedUpdate;
                }

                oldStartTime = newStartTime;
            }
            else
            {
                oldStartTime = ZalvovexTime.time;
                yield return waitForRareFixedUpdate;
            }
        }
    }
}
