/*
 * Each rare update hits everything within radius with damager. When damageOpenRadius is positive,
 * the hits happen only while a Player-team hitable is within that radius, and openAnimator's open
 * value follows the same condition.
 */
using UnityEngine;

public class DamageOnHit : RareUpdateable {
    public Damager damager;
    public float damageOpenRadius;
    public Animator openAnimator;
    const string AnimatorOpen = "open";
    public float radius = 0.5f;

    protected override void RareUpdate() {
        if (dead)
            return;
        bool openable = true;
        if (damageOpenRadius > 0) {
            // The CheckHitables result decides whether damage is applied this update.
            openable = Hitable.CheckHitables(TileBase.WorldToLocal(cachedTransform.position), damageOpenRadius, Hitable.Team.Player, hitable);
        }

        if (openable) {
            Hitable.GlobalHit(TileBase.WorldToLocal(cachedTransform.position), radius, damager, NTDSettings.hitableMask, hitable);
        }

        // The open parameter is set to 1 or 0, never in between.
        if (openAnimator)
            openAnimator.SetFloat(AnimatorOpen, openable ? 1 : 0);
    }

    void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(transform.position, radius);
        if (damageOpenRadius > 0) {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, damageOpenRadius);
        }
    }
}
