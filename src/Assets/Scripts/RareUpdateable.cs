/*
 * Lets derived components receive RareUpdate, RareTimedUpdate and RareFixedUpdate calls from a
 * shared RareUpdateCaller instead of their own Update. On enable it checks once per concrete type
 * which of the three hooks the subclass overrides, caches the answer in a static dictionary, and
 * registers with the caller. On disable it unregisters and forgets the caller. The caller drives
 * the public Do* methods, which forward to the protected hooks. hitable, lastPos and
 * currentUpdateMode are all read through the caller.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 
/// replaces the current updating system with a grouping of MonoBehaviours in the Update function, so that normal updates dont have to translate to native (SLOW)
/// methods every frame.
/// 
/// just inherit from this class to have access to it.
/// 
/// use the RareUpdate, RareFixedUpdate, RareTimedUpdate
/// 
/// </summary>
public abstract class RareUpdateable : MonoBehaviour
{
    const string RareUpdateName = "RareUpdate";
    const string RareTimedUpdateName = "RareTimedUpdate";
    const string RareFixedUpdateName = "RareFixedUpdate";

    //Data
    private Transform _cachedTransform;

    /// <summary>
    /// Per-type flags, shared with every instance of the same type through updateInfos and set on
    /// the first OnEnable.
    /// </summary>
    private UpdateInfo updateInfo;
    private RareUpdateCaller _caller;

    public class UpdateInfo
    {
        public bool hasRareUpdate;

        public bool hasRareTimedUpdate;

        public bool hasRareFixedUpdate;
    }

    /// <summary>
    /// Keyed by concrete type, so the override checks run once per type rather than once per
    /// instance.
    /// </summary>
    private static Dictionary<System.Type, UpdateInfo> updateInfos = new Dictionary<System.Type, UpdateInfo>();

    /// <summary>
    /// Observed is equal to Normal, and NotActive and Hidden0 are equal to Slow, so a comparison
    /// with Normal also matches Observed.
    /// </summary>
    public enum UpdateMode
    {
        Slow,
        Normal,
        Observed = Normal,
        NotActive = Slow,
        Hidden0 = Slow
    }

    //Functions
    protected bool dead
    {
        get
        {
            return hitable && hitable.IsDead();
        }
    }

    public Hitable hitable
    {
        get
        {
            return caller.hitable;
        }
    }

    public Vector2 lastPos
    {
        get
        {
            // With no Hitable on the caller, the position is converted from the cached transform,
            // which is only set once OnEnable has run.
            if (hitable == null)
                return TileBase.WorldToLocal(cachedTransform.position);

            return hitable.lastPos;
        }
    }

    public Transform cachedTransform
    {
        get
        {
            return _cachedTransform;
        }
    }

    public UpdateMode currentUpdateMode
    {
        get
        {
            return caller.currentUpdateMode;
        }
    }

    public RareUpdateCaller caller
    {
        get
        {
            // Outside play mode nothing is looked up and the field is returned as is. The lookup
            // order is: a caller on this object; if the TileBase singleton exists but is disabled,
            // one on a parent, then one on the outermost GameVarName ancestor (added there if
            // missing); otherwise a new one is added on this object.
            if (_caller == null && Application.isPlaying)
            {
                _caller = this.GetComponent<RareUpdateCaller>();
            
                if (ZalvovexUtils.Singleton<TileBase>.Instance && !ZalvovexUtils.Singleton<TileBase>.Instance.enabled)
                {
                    if (_caller == null)
                        _caller = this.GetComponentInParent<RareUpdateCaller>();
                    if (_caller == null)
                    {
                        GameVarName gvn = this.GetComponentInParent<GameVarName>();
                        
                        if (gvn != null)
                        {
                            // Each step searches from the parent of the current GameVarName, so
                            // the loop ends on the outermost one, or on one that sits at the root.
                            for (GameVarName gvni = gvn; gvni != null && gvni.transform.parent; gvni = gvni.transform.parent.GetComponentInParent<GameVarName>())
                            {
                                gvn = gvni;
                            }
                            
                            _caller = gvn.GetComponent<RareUpdateCaller>();

                            if (_caller == null)
                                _caller = gvn.gameObject.AddComponent<RareUpdateCaller>();
                        }
                    }
                }

                if (_caller == null)
                    _caller = this.gameObject.AddComponent<RareUpdateCaller>();
            }
            return _caller;
        }
    }

    //Functions
    protected void OnEnable()
    {
        if (!Application.isPlaying)
            return;

        if (_cachedTransform == null)
            _cachedTransform = this.transform;
        
        if (updateInfo == null)
        {
            // The first instance of each type fills the cache, and later instances only read it.
            if (!updateInfos.TryGetValue(this.GetType(), out updateInfo))
            {
                updateInfo = new UpdateInfo();
                updateInfo.hasRareUpdate = ZalvovexUtils.IsMethodOverriden(this.GetType(), RareUpdateName
                    , typeof(RareUpdateable));
                updateInfo.hasRareTimedUpdate = ZalvovexUtils.IsMethodOverriden(this.GetType(), RareTimedUpdateName
                    , typeof(RareUpdateable));
                updateInfo.hasRareFixedUpdate = ZalvovexUtils.IsMethodOverriden(this.GetType(), RareFixedUpdateName
                    , typeof(RareUpdateable));
                updateInfos.Add(this.GetType(), updateInfo);
            }
        }
        // The flags tell the caller which hooks this instance actually implements.
        caller.AddUpdate(this, updateInfo.hasRareUpdate, updateInfo.hasRareTimedUpdate, updateInfo.hasRareFixedUpdate);
    }

    protected virtual void OnDisable()
    {
        if (!Application.isPlaying)
            return;

        caller.RemoveUpdate(this);
        // Cleared so the next OnEnable resolves the caller again from the current hierarchy.
        _caller = null;
    }

    public void DoRareUpdate()
    {
        RareUpdate();
    }

    public void DoRareTimedUpdate(float dt)
    {
        RareTimedUpdate(dt);
    }

    public void DoRareFixedUpdate(float dt)
    {
        RareFixedUpdate(dt);
    }

    /// <summary>
    /// These are empty by default. The flags come from ZalvovexUtils.IsMethodOverriden, which
    /// checks these names against this base class.
    /// </summary>
    protected virtual void RareUpdate()
    {
    }

    protected virtual void RareTimedUpdate(float deltaTime)
    {
    }

    protected virtual void RareFixedUpdate(float dt)
    {
    }
}
