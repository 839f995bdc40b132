/*
 * Broadcasts OnDeath and despawns the object as soon as a watched player resource rises strictly
 * above greaterThan. The resource code is resolved in Awake so that it is ready when OnEnable
 * registers the listener for that code.
 */
using UnityEngine;

public class DestroyOnResource : MonoBehaviour, ResourceManager.Listener
{
    [ResourcePopup.PopUp]
    public string resource;
    private int resCode;

    public DetatchedSerialization.DetachedFloat greaterThan = 0;

    void Awake()
    {
        resCode = ShmUtils.Singleton<ResourceManager>.Instance.GetResourceType(resource).identifier;
    }

    void OnEnable()
    {
        ShmUtils.Singleton<ResourceManager>.Instance.RegisterListener(this, resCode);
    }
    void OnDisable()
    {
        if (Application.isPlaying && ShmUtils.Singleton<ResourceManager>.Instance)
        { // Prevent a bug that happens on scene change
            ShmUtils.Singleton<ResourceManager>.Instance.UnRegisterListener(this, resCode);
        }
    }

    #region ResourceManager.Listener
    public void OnPlayerResourceChange(int name, float delta, float newAmount)
    {
        // For example, with greaterThan 5 an amount of exactly 5 keeps the object and 5.1 removes
        // it.
        if (name.Equals(resCode) && newAmount > greaterThan)
        {
            BroadcastedFunctions.OnDeath(gameObject);
            ShmPool.Despawn(gameObject);
        }
    }
    #endregion
}
