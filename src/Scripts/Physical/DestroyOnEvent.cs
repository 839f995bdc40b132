/*
 * Counts occurrences of one NTDEvent while enabled. Once the running total strictly exceeds
 * greaterThan, it broadcasts OnDeath and despawns the object through ShmPool.
 */
using UnityEngine;

public class DestroyOnEvent : MonoBehaviour, NTDEvent.Listener
{
    public NTDEvent.Event eventToTrigger;
    public bool drawBox = true;
    public DetatchedSerialization.DetachedFloat greaterThan = 0;
    float count;

    void Start()
    {
        count = 0;
    }
    void OnDrawGizmos()
    {
        if (drawBox)
        {
            Gizmos.DrawCube(transform.position, Vector3.one);
        }
    }

    void OnEnable()
    {
        NTDEvent.RegisterListener(this);
    }
    void OnDisable()
    {
        if (Application.isPlaying)
        {
            NTDEvent.UnRegisterListener(this);
        }
    }

    #region NTDEvent.Listener
    public void OnEvent(NTDEvent ev)
    {
        if (ev.name == eventToTrigger)
        {
            // The comparison is strict, so with greaterThan 2 and counts of 1 the third event
            // triggers. The total is reset only in Start.
            count += ev.count;
            if (count > greaterThan)
            {
                BroadcastedFunctions.OnDeath(gameObject);
                ShmPool.Despawn(gameObject);
            }
        }
    }
    #endregion
}
