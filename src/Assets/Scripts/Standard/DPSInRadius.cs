/*
 * Each rare update damages hitables within a radius, scaling per-second damage by the frame delta
 * time through a pooled Damager copy, so the configured dps Damager itself is left unchanged.
 */
using UnityEngine;

public class DPSInRadius : RareUpdateable {
    public Damager dps;
    [GameVar(true, "")]
    public float radius = 0.5f;
    [GameVar(true, "")]
    public bool scaleWithObjectRadius = true;

    protected override void RareUpdate() {
        float realRadius = radius;
        // The radius scales with the x scale: 0.5 at scale 2 gives 1.
        if (scaleWithObjectRadius)
            realRadius *= transform.localScale.x;

        Vector2 selfPos = TileBase.WorldToLocal(cachedTransform.position);
        if (dps.damage > 0) {
            Damager dam = ZalvovexObjectPool<Damager>.Get();
            // Damage is per second: 10 at a deltaTime of 0.02 deals 0.2 per hit.
            dam.damage = dps.damage * ZalvovexTime.deltaTime;
            dam.damageType = dps.damageType;
            Hitable.GlobalHit(selfPos, realRadius, dam, NTDSettings.hitableMask, hitable);
            ZalvovexObjectPool<Damager>.Put(dam);
        }
    }

    void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
