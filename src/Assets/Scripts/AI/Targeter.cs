/*
 * Base for components that propose a target for their GameObject. Several can sit on one object,
 * and the static helpers pick the highest-priority result, reset all of them, or tell all of them
 * that a shot was fired. TargetInfo results are pooled and returned with Put.
 */
using System;
using UnityEngine;

public abstract class Targeter : RareUpdateable
{
    /// <summary>
    /// Reset restores the flags and impactRadius but leaves position unchanged.
    /// </summary>
    public class TargetInfo : Resetable
    {
        public Vector2 position;
        public bool attackableTarget = false;
        public bool canFire = true;
        public float impactRadius = 1;

        public void Reset()
        {
            canFire = true;
            attackableTarget = false;
            impactRadius = 1;
        }

        public static TargetInfo Get()
        {
            return ShmObjectPool<TargetInfo>.Get();
        }

        public static void Put(TargetInfo info)
        {
            ShmResetablePool<TargetInfo>.Put(info);
        }
    }

    [NonSerialized]
    public Targeter[] targeters = null;

    public float priority = 1;

    public abstract TargetInfo GetTargetPosition(float shotSpeed);

    public virtual void ResetTargeting()
    {

    }

    public virtual void ShotFired()
    {

    }

    public abstract bool IsTargetingPreciseTimed();

    /// <summary>
    /// Keeps the non-null result with the strictly highest priority. For example, priorities 1, 3,
    /// 2 select the second; on ties the earlier one wins, and priorities at or below 0 are never
    /// chosen.
    /// </summary>
    public static TargetInfo GetBestTargetPosition(GameObject obj, float shotSpeed)
    {
        TargetInfo bestResult = null;
        float currentPriority = 0;
        var targeters = GetTargeters(obj);
        for (int i = 0; i < targeters.Length; i++)
        {
            var result = targeters[i].GetTargetPosition(shotSpeed);
            if ((targeters[i].priority > currentPriority) && (result != null))
            {
                TargetInfo.Put(bestResult);
                bestResult = result;
                // Clearing result keeps the Put below from returning the chosen info to the pool.
                result = null;
                currentPriority = targeters[i].priority;
            }
            TargetInfo.Put(result);
        }

        return bestResult;
    }

    public static void ResetTargeters(GameObject obj)
    {
        var targeters = GetTargeters(obj);
        for (int i = 0; i < targeters.Length; i++)
        {
            targeters[i].ResetTargeting();
        }
    }

    public static void ShotFired(GameObject obj)
    {
        var targeters = GetTargeters(obj);
        for (int i = 0; i < targeters.Length; i++)
        {
            targeters[i].ShotFired();
        }
    }

    /// <summary>
    /// The array is computed once and cached on the first Targeter component, so the object must
    /// carry at least one Targeter.
    /// </summary>
    public static Targeter[] GetTargeters(GameObject obj)
    {
        var first = obj.GetComponent<Targeter>();
        if (first.targeters == null)
        {
            first.targeters = obj.GetComponents<Targeter>();
        }

        return first.targeters;
    }
}
