/*
 * Advances the tutorial by counting one NTDEvent while the tutorial level lies in [enableAt,
 * disableAt), with disableAt 0 meaning there is no upper end. Once the count reaches
 * triggerEvent.count, it sets the level to disableAt. Start decides once whether to listen, stay
 * idle or destroy the object, and OnDisable and OnEnable pause and resume listening through
 * wasSet.
 */
using UnityEngine;

public class TutorialTriggerEvent : MonoBehaviour, NTDEvent.Listener
{
    private int tutorialCode;

    // Maximalisan tutorial szint-en belul
    public float enableAt = 0;
    // Ha hatarertek alatt van akkor letiltja az egeszet (pl az elso 3 szintben), kikapcsol az itteni szint
    public float disableAt = 0;

    public NTDEvent triggerEvent;

    bool set = false;
    bool wasSet = false;
    float eventCount = 0;

    void Awake()
    {
        tutorialCode = ShmUtils.Singleton<ResourceManager>.Instance.GetResourceType("tutorial").identifier;

    }

    void Enable()
    {
        if (set)
        {
            return;
        }
        set = true;
        
        // Register for the event
        NTDEvent.RegisterListener(this);
    }

    void Disable()
    {
        if (!set)
        {
            return;
        }
        set = false;

        // Unregister for the event
        NTDEvent.UnRegisterListener(this);
    }

    void Start()
    {
        eventCount = 0;
        set = false;
        float level = ShmUtils.Singleton<ResourceManager>.Instance.GetResource(tutorialCode);

        // Tutorial off
        if (level == 0 || (enableAt < level && disableAt < level && disableAt != 0))
        {
            // Destroyed when the tutorial is off or the level is past both limits. With enableAt 2
            // and disableAt 4, level 5 destroys the object but level 4 does not, and level 4 also
            // fails the enable check below.
            DestroyImmediate(gameObject);
            return;
        }

        // A level below enableAt leaves the object idle, and nothing here re-checks later level
        // changes.
        if (level >= enableAt)
        {
            if (disableAt == 0 || disableAt > level)
            {
                Enable();
            }
        }
    }

    void OnEnable()
    {
        if (wasSet)
        {
            Enable();
        }
    }

    void OnDisable()
    {
        // Remembers whether it was listening so that OnEnable can resume. The first OnEnable runs
        // before Start and does nothing.
        wasSet = set;
        Disable();
    }

    #region NTDEvent.Listener
    public void OnEvent(NTDEvent ev)
    {
        if (ev.name == triggerEvent.name)
        {

            eventCount += ev.count;
            if (eventCount >= triggerEvent.count)
            {
                ShmUtils.Singleton<ResourceManager>.Instance.SetResource(tutorialCode,disableAt);
            }
        }
    }
    #endregion
}
