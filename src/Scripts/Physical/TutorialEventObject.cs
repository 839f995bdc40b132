/*
 * Shows one tutorial step while the tutorial resource level lies in [enableAt, disableAt), with
 * disableAt 0 meaning there is no upper end. Start checks the current level and then listens for
 * level changes. A change into range only sets start, and Update calls Enable on the next frame;
 * reaching disableAt calls Disable. Enable shows the children and applies the step's options: an
 * input-blocking collider, touch or event triggers that set the level to disableAt, pausing, gold,
 * item unassignment, a resource reset and a chain of dialog popups. Disable reverts the collider
 * and listener changes and deactivates the object, and the set flag makes both calls idempotent.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialEventObject : MonoBehaviour, ResourceManager.Listener, NTDEvent.Listener
{
    private int tutorialCode;

    public float enableAt = 0;
    public float disableAt = 0;

    public bool blockColliders = false;
    public Collider enabledCollider;
    public bool advanceOnTouch = false;
    bool colliderEnabled = false;
    float colliderOriginalZ;
    /// <summary>
    /// True between Enable and Disable.
    /// </summary>
    bool set = false;

    public NTDEvent continueOnEvent;
    /// <summary>
    /// Running total of continueOnEvent occurrences, compared against continueOnEvent.count.
    /// </summary>
    float eventCount = 0;

    public bool pauseWhenActive = false;
    public bool unPauseWhenInactive = false;
    public float addGoldBefore = 0;
    public bool unassignAllItems = false;

    [ResourcePopup.PopUp]
    public string resetResource = "invalid";

    [GameVar(true, "")]
    public bool removeIfTilebaseTutorialZero;

    // Dialog stuff:
    [MultilineAttribute]
    public List<string> dialogMessages = null;

    void Awake()
    {
        tutorialCode = ShmUtils.Singleton<ResourceManager>.Instance.GetResourceType("tutorial").identifier;

        // Create the blink effects:
        foreach (UISprite s in GetComponentsInChildren<UISprite>(true))
        {
            // Every child UISprite, including inactive ones, gets a ping-pong alpha tween from 0
            // to 1 that runs independently of Unity's time scale.
            TweenAlpha blinkEffect = s.gameObject.AddComponent<TweenAlpha>();
            blinkEffect.method = UITweener.Method.EaseInOut;
            blinkEffect.from = 0;
            blinkEffect.to = 1;
            blinkEffect.ignoreTimeScale = true;
            blinkEffect.duration = ShmUtils.Singleton <NTDSettings>.Instance.playerSettings.tutorialSpriteBlinkTime;
            blinkEffect.style = UITweener.Style.PingPong;
        }

        foreach (Transform child in transform)
        {
            // The children stay hidden until Enable.
            child.gameObject.SetActive(false);
        }

        start = false;
    }

    void Enable()
    {
        if (set)
        {
            return;
        }
        set = true;

        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
    
        if (blockColliders)
        {
            Camera cam = UICamera.mainCamera;
            BoxCollider coll = gameObject.AddComponent<BoxCollider>();
            // A huge blocking box. Its z centre is placed two world units past the UI camera's
            // near plane, and dividing by lossyScale.z turns that distance into local units.
            coll.size = new Vector3(1, 1, 0) * 100000;
            coll.center = Vector3.forward * (cam.transform.position.z + cam.nearClipPlane - transform.position.z + 2) / transform.lossyScale.z;
            if (enabledCollider && enabledCollider is BoxCollider)
            {
                BoxCollider bc = enabledCollider as BoxCollider;
                colliderOriginalZ = bc.center.z;
                // The allowed collider is placed one unit past the near plane, one unit short of
                // the blocker. Its old z is kept so Disable can restore it.
                bc.center = new Vector3(bc.center.x, bc.center.y, (cam.transform.position.z + cam.nearClipPlane - bc.transform.position.z + 1) / bc.transform.lossyScale.z);
            }

            colliderEnabled = true;
        }

        if (advanceOnTouch)
        {
            // Touch advancing sets the level to disableAt, so a non-positive disableAt is only
            // warned about.
            if (disableAt <= 0)
            {
                Debug.LogWarning("advanceOnTouch enabled but disableAt == " + disableAt);
            }
            if (enabledCollider)
            {
                ContinueTutorialOnTouch bringTutorialOnTouch = enabledCollider.gameObject.AddComponent<ContinueTutorialOnTouch>();
                bringTutorialOnTouch.targetTutorialLevel = disableAt;
            }
            else if (colliderEnabled)
            { // Add touchcollider on the base collider if there's one
                ContinueTutorialOnTouch bringTutorialOnTouch = gameObject.AddComponent<ContinueTutorialOnTouch>();
                bringTutorialOnTouch.targetTutorialLevel = disableAt;
            }
        }

        // Register for the event
        if (continueOnEvent.name != NTDEvent.Event.invalid && continueOnEvent.name != NTDEvent.Event.timeout)
        {
            if (disableAt <= 0)
            {
                Debug.LogWarning("continueOnEvent enabled but disableAt == " + disableAt);
            }
            // Only events other than invalid and timeout are listened for. Disable uses the same
            // test to unregister.
            NTDEvent.RegisterListener(this);
        }

        if (pauseWhenActive)
        {
            ShmTime.paused = true;
        }

        // Runs on every Enable. With the default of 0, no gold is added.
        ShmUtils.Singleton<ResourceManager>.Instance.AddResource("gold", addGoldBefore, ResourceManager.AdditionSource.none);

        if (unassignAllItems)
        {
            // Searches every active root object, including inactive children, and clears each
            // assignable item caller.
            ZalvovexList<GameObject> ro = ShmUtils.GetAllActiveRootObjects();
            foreach (GameObject g in ro)
            {
                NGUIItemCaller[] callers = g.GetComponentsInChildren<NGUIItemCaller>(true);
                foreach (NGUIItemCaller caller in callers)
                {
                    if (caller.assignable)
                    {
                        caller.Assign(null);
                    }
                }
            }
        }

        // An empty value or the "invalid" sentinel skips the reset. Otherwise the resource returns
        // to its type's startAmount.
        if (!string.IsNullOrEmpty(resetResource) && resetResource != "invalid")
        {
            ShmUtils.Singleton<ResourceManager>.Instance.SetResource(resetResource, ShmUtils.Singleton<ResourceManager>.Instance.GetResourceType(resetResource).startAmount);
        }
            
        if (dialogMessages != null && dialogMessages.Count > 0)
        {
            // Starts the dialog chain at the first message.
            DisplayDialog(0);
        }
    }

    void DisplayDialog(int current)
    {
        // Dialog:
        NGUIPopupMenu.PopUpDescriptor pud = new NGUIPopupMenu.PopUpDescriptor();
        pud.title = "Tutorial";
        pud.mainText = dialogMessages[current];
        // With three messages, indexes 0 and 1 show Next and index 2 shows OK, which goes back in
        // the menu and disables the step.
        if (current >= dialogMessages.Count - 1)
        { // Ez az utolso
            pud.yesButton = "OK";
            pud.yesHandler = () =>
                        {
                            ShmUtils.Singleton<MenuManager>.Instance.Back();
                            Disable();
                        };
        }
        else
        {
            pud.yesButton = "Next";
            pud.yesHandler = () =>
                        {
                            // The lambda captures current, so each popup opens the message after
                            // it.
                            DisplayDialog(current + 1);
                        };
        }

        NGUIPopupMenu.ShowPopup(pud);
    }

    void Disable()
    {
        if (!set)
        {
            return;
        }
        set = false;
        // The collider restore and the touch handler removal run only when blockColliders took
        // effect in Enable.
        if (colliderEnabled && enabledCollider)
        {
            if (enabledCollider is BoxCollider)
            {
                BoxCollider bc = enabledCollider as BoxCollider;
                bc.center = new Vector3(bc.center.x, bc.center.y, colliderOriginalZ);
            }
            ContinueTutorialOnTouch bringTutorialOnTouch = enabledCollider.GetComponent<ContinueTutorialOnTouch>();
            if (bringTutorialOnTouch)
            {
                Destroy(bringTutorialOnTouch);
            }
        }
        colliderEnabled = false;

        // Deactivates the whole object, not just the children.
        gameObject.SetActive(false);
        if (ShmUtils.Singleton<ResourceManager>.Instance)
        { // Check to make sure the game isn't quitting

            ShmUtils.Singleton<ResourceManager>.Instance.UnRegisterListener(this, tutorialCode);
        }

        // Unregister for the event
        if (continueOnEvent.name != NTDEvent.Event.invalid && continueOnEvent.name != NTDEvent.Event.timeout)
        {
            NTDEvent.UnRegisterListener(this);
        }

        if (unPauseWhenInactive)
        {
            ShmTime.paused = false;
        }
    }

    void Start ()
    {
        set = false;
        start = false;
        float level = ShmUtils.Singleton<ResourceManager>.Instance.GetResource(tutorialCode);

        // With removeIfTilebaseTutorialZero set, a tutorial level of 0 removes the object at once
        // and skips all setup.
        if (level == 0 && removeIfTilebaseTutorialZero)
        {
            DestroyImmediate(gameObject);
            return;
        }

        // Example with enableAt 3 and disableAt 5: level 2 hides the children, level 3 or 4
        // enables the step, and level 5 or above hides it.
        if (level >= enableAt && (disableAt == 0 || disableAt > level))
        {
            Enable();
        }
        else
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        }

        // Register for stuff
        if ((level < enableAt && disableAt == 0) || level < disableAt)
        {
            // Registers while the level can still enter or leave the range. With enableAt 3 and
            // disableAt 5, any level below 5 registers. With disableAt 0, only levels below
            // enableAt register, so an open-ended step that is already enabled does not listen for
            // later level changes.
            ShmUtils.Singleton<ResourceManager>.Instance.RegisterListener(this, tutorialCode);
        }

    }

    void OnDestroy()
    {
        if (Application.isPlaying)
        { // Ugly way of not executing this while changing scenes
            // Disable does nothing for a step that was never enabled, so the second unregister
            // covers that case.
            Disable();
            if (ShmUtils.Singleton<ResourceManager>.Instance)
            {
                ShmUtils.Singleton<ResourceManager>.Instance.UnRegisterListener(this, tutorialCode);
            }
        }
    }

    #region ResourceManager.Listener
    public void OnPlayerResourceChange(int name, float delta, float newAmount)
    { // If this event is caused by unlocking something there will probably not be a problem, but NOT GUARANTEED
        if (name == tutorialCode)
        {
            // Disable takes priority when both limits are reached. Enabling is deferred to Update
            // through start.
            if (newAmount >= disableAt && disableAt > 0)
            {
                Disable();
            }
            else if (newAmount >= enableAt)
            {
                start = true;
            }
        }
    }
    #endregion

    #region  NTDEvent.Listener
    public void OnEvent(NTDEvent ev)
    {
        // Counts only while the step is enabled. Reaching continueOnEvent.count sets the tutorial
        // level to disableAt.
        if (set && ev.name == continueOnEvent.name)
        {
            eventCount += ev.count;
            if (eventCount >= continueOnEvent.count)
            {
                ShmUtils.Singleton<ResourceManager>.Instance.SetResource(tutorialCode,disableAt);
            }
        }
    }
    #endregion

    #region Load indicator
    /// <summary>
    /// Set by the level listener and consumed once in Update.
    /// </summary>
    bool start = false;
    #endregion
    void Update ()
    {
        if (start)
        { // Fix to load indicator disabling
            start = false;
            Enable();
        }
    }
}
