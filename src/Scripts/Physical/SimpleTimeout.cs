/*
 * Despawns the object after lifeSpan seconds, broadcasting OnDeath first, unless an OnDeath
 * message arrives sooner and cancels the countdown.
 */
using UnityEngine;
using System.Collections;

public class SimpleTimeout : MonoBehaviour
{
    private const string DoTimeoutName = "DoTimeout";

    public bool removeOnDeath = false;
    public float lifeSpan = 3;

    void Start()
    {
        // Started by name so that StopCoroutine with the same name can cancel it.
        StartCoroutine(DoTimeoutName);
    }

    void OnDeath()
    {
        StopCoroutine(DoTimeoutName);
        if (removeOnDeath)
        {
            // Removes only this component, not the object.
            Destroy(this);
        }
    }

    IEnumerator DoTimeout()
    {
        yield return new WaitForSeconds(lifeSpan);
        BroadcastedFunctions.OnDeath(gameObject);
        ShmPool.Despawn(gameObject);
    }
}
