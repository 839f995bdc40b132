/*
 * Shows a speech bubble near an object until the player has "noticed" it. The noticed state is
 * stored in PlayerPrefsEnc as a real-world UTC timestamp under a key built from the guid. It
 * counts only if that timestamp is newer than InGameTutorialManager.lastTutorialReset, so a reset
 * hides every earlier notice without deleting any keys. A tutorial becomes noticed when the player
 * comes within noticeInRadius, optionally after a noticeAfterTime delay, or on death when
 * noticeOnDeath is set. Start registers unnoticed tutorials with the manager, which may disable
 * duplicates.
 */
using UnityEngine;

[RequireComponent(typeof(ZalvovexGuid))]
public class InGameTutorial : RareUpdateable, QuadTree.QuadTreeElement
{
    [GameVar(false, ""), Multiline]
    public string tutorialText;

    public Vector3 targetPosition = new Vector3(0, 0, 0);
    /// <summary>
    /// When true, death marks the tutorial noticed even if the player never approached it.
    /// </summary>
    public bool noticeOnDeath = true;
    public DetatchedSerialization.DetachedString detachedTutorialText;
    private GameObject mySpeechBubble;

    /// <summary>
    /// A value of zero or less disables proximity noticing.
    /// </summary>
    public float noticeInRadius;
    /// <summary>
    /// If positive, entering the radius starts a timer, and the tutorial becomes noticed only once
    /// this many seconds have elapsed.
    /// </summary>
    public float noticeAfterTime;
    public Vector2 GetPosition()
    {
        return TileBase.WorldToLocal(cachedTransform.position);
    }

    public void SetPosition(Vector2 position)
    {
        // The position always comes from the transform; this method only logs an error.
        Debug.LogError("InGameTutorial SetPosition");
    }

    string _guid;
    bool registered = false;
    public string guid
    {
        get
        {
            if (string.IsNullOrEmpty(_guid))
            {
                _guid = GetComponent<ZalvovexGuid>().zalvovexGUID;
                // When detached text is used, the save name is appended, so the noticed state is
                // kept separately for each save.
                if (!string.IsNullOrEmpty(detachedTutorialText))
                {
                    _guid += "/" + ZalvovexUtils.Singleton<TileBase>.Instance.saveName;
                }
            }
            return _guid;
        }
    }

    /// <summary>
    /// Time at which the notice timer started; -1 means it has not started.
    /// </summary>
    float startTime = -1;
    string noticedKey { get { return "InGameTutorial/noticed+" + guid; } }
    /// <summary>
    /// Cached stored timestamp; -1 means it has not been read yet.
    /// </summary>
    int _noticed = -1;
    bool noticed
    {
        get
        {
            if (_noticed < 0)
            {
                _noticed = PlayerPrefsEnc.Instance.GetInt(noticedKey, 0);
            }

            // Example: a notice at time 1000 followed by a reset at 2000 gives 1000 > 2000, which
            // is false, so the tutorial shows again.
            return _noticed > InGameTutorialManager.lastTutorialReset;
        }
        set
        {
            // Stores the current UTC time when marked noticed, or 0 when cleared.
            int nv = value ? ZalvovexTime.realWorldUtcTime : 0;
            if (_noticed != nv)
            {
                _noticed = nv;
                PlayerPrefsEnc.Instance.SetInt(noticedKey, _noticed);
                PlayerPrefsEnc.Instance.Save(false);

                // Reinit tutorials based on this one
                var roots = ZalvovexUtils.GetAllActiveRootObjects();
                for (int i = 0; i < roots.Count; i++)
                {
                    var its = roots[i].GetComponentsInChildren<InGameTutorial>(true);
                    for (int j = 0; j < its.Length; j++)
                    {
                        // Clears the cache even on inactive tutorials, so each one re-reads its
                        // key on its next access.
                        its[j]._noticed = -1;
                    }
                }
            }
        }
    }


    void OnDeath()
    {
        // A notice timer that has already started counts as noticed when the object dies, even if
        // the delay has not elapsed.
        if (noticeOnDeath || (noticeAfterTime > 0 && startTime >= 0))
        {
            noticed = true;
        }
        Remove();
    }

    void OnDisable()
    {
        // Disabling while the timer is running also counts as noticed.
        if (noticeAfterTime > 0 && startTime >= 0)
        {
            noticed = true;
        }
        var itm = ZalvovexUtils.Singleton<InGameTutorialManager>.Instance;
        if (itm && registered)
        {
            ZalvovexUtils.Singleton<InGameTutorialManager>.Instance.UnRegisterObject(this);
        }
        Remove();
        base.OnDisable();
    }
    
    void Start()
    {
        registered = false;
        var itm = ZalvovexUtils.Singleton<InGameTutorialManager>.Instance;
        Remove();
        // The timer restarts on every Start, so progress from an earlier run is discarded.
        startTime = -1;
        if (!noticed)
        {
            if (itm && !registered)
            {
                ZalvovexUtils.Singleton<InGameTutorialManager>.Instance.RegisterObject(this);
                registered = true;
            }
        }
    }

    void SetUpText()
    {
        if (!string.IsNullOrEmpty(tutorialText) || !string.IsNullOrEmpty(detachedTutorialText))
        {
            if (!mySpeechBubble)
            {
                mySpeechBubble = NGUISpeechBubble.Spawn(true);
            }

            // Inline text wins over detached text when both are set.
            if (!string.IsNullOrEmpty(tutorialText))
            {
                NGUISpeechBubble.SetText(mySpeechBubble, tutorialText);
            }
            else if (!string.IsNullOrEmpty(detachedTutorialText))
            {
                NGUISpeechBubble.SetText(mySpeechBubble, detachedTutorialText);
            }

            NGUISpeechBubble.Position(mySpeechBubble, transform.position + targetPosition);
        }
        else
        {
            // With no text at all, any existing bubble is released.
            Remove();
        }
    }

    public void Remove()
    {
        if (mySpeechBubble)
        {
            ZalvovexPool.Despawn(mySpeechBubble);
            mySpeechBubble = null;
        }
    }

    protected override void RareUpdate()
    {
        // The timer keeps running after the player leaves the radius; only the first entry sets
        // startTime.
        if (startTime >= 0 && noticeAfterTime > 0 && startTime + noticeAfterTime < ZalvovexTime.time)
        {
            noticed = true;
        }
        // The bubble shows only in Normal update mode and while not noticed; otherwise it is
        // despawned.
        bool show = currentUpdateMode == UpdateMode.Normal && !noticed;
        if (show)
        {
            if (!mySpeechBubble)
            {
                SetUpText();
            }
            NGUISpeechBubble.Position(mySpeechBubble, transform.position + targetPosition);

            if (noticeInRadius > 0)
            {
                Vector2 pos = TileBase.WorldToLocal(cachedTransform.position);
                if (Vector2.Distance(PlayerMover.GetPlayerHitable().lastPos, pos) < noticeInRadius)
                {
                    if (noticeAfterTime > 0)
                    {
                        if (startTime < 0)
                        {
                            startTime = ZalvovexTime.time;
                        }
                    }
                    else
                    {
                        noticed = true;
                    }
                }
            }
        }
        else if (mySpeechBubble)
        {
            Remove();
        }
    }
    void OnDrawGizmosSelected()
    {
        Gizmos.DrawCube(transform.position + targetPosition, Vector3.one * 0.1f);
        if (noticeInRadius > 0)
        {
            Gizmos.DrawWireSphere(transform.position, noticeInRadius);
        }
    }
}
