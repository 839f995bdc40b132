/*
 * Pulses damage around the object: each rare update passes the object as the collector over
 * hitables near lastPos, and Collect hits each target at most once per damageDelay. Nothing
 * happens while a BurstCrawler on the same object is stunned.
 */
using UnityEngine;

public class DelayedDpsInRadius : RareUpdateable, QuadTree.Collector {
    public Damager damage;
    [GameVar(true, "Mekkora sugárban sebez (m)")]
    public float radius = 0.5f;
    [GameVar(true, "Hány mp-nként sebez")]
    public float damageDelay = 0.3f;
    [GameVar(true, "")]
    public bool scaleWithObjectRadius = true;
    BurstCrawler bc;

    void Awake() {
        bc = GetComponent<BurstCrawler>();
    }

    protected override void RareUpdate() {
        if (bc && bc.isStunned)
            return;
        float realRadius = radius;
        // The radius scales with the x scale, the same as in the gizmo below.
        if (scaleWithObjectRadius)
            realRadius *= cachedTransform.localScale.x;
        Hitable.ApplyCollector(lastPos, realRadius, NTDSettings.hitableMask, this, hitable);
    }

    void OnDrawGizmosSelected() {
        float realRadius = radius;
        if (scaleWithObjectRadius)
            realRadius *= transform.localScale.x;

        Gizmos.DrawWireSphere(transform.position, realRadius);
    }

    #region QuadTree.Collector Members

    public void Collect(QuadTree.QuadTreeElement element) {
        Hitable hitable = element as Hitable;
        // The timestamp is stored on the hitable, so the gap is per target: with a delay of 0.3
        // and the last hit at 2.0, the next hit can land after 2.3.
        if (hitable.lastDmgTime + damageDelay < ZalvovexTime.time && !dead) {
            hitable.GotHit(damage);
            hitable.lastDmgTime = ZalvovexTime.time;
        }
    }

    #endregion
}
