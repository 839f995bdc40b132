/*
 * On each rare update in Normal mode, broadcasts OnDeath and despawns the object once the player's
 * last position comes within radius, optionally requiring line of sight. Gizmos draw that radius
 * when the object is selected, or always when alwaysDrawGizmos is set.
 */
using UnityEngine;

public class DestroyWhenPlayerClose : RareUpdateable
{
    public bool alwaysDrawGizmos = false;

    [GameVar(true, "Milyen k�zel aktiv�l�djon a j�t�koshoz (m)")]
    public DetatchedSerialization.DetachableFloat radius = 0.5f;
    public bool useLineOfSight = true;

    protected override void RareUpdate()
    {
        if (currentUpdateMode == UpdateMode.Normal)
        {
            Vector2 playerPos = PlayerMover.GetPlayerHitable().lastPos;
            Vector2 mypos = TileBase.WorldToLocal(cachedTransform.position);
            // Comparing squared distances avoids a square root. Radius 0.5 gives 0.25, so a player
            // 0.4 away (0.16) triggers.
            if ((playerPos - mypos).sqrMagnitude < ShmMath.Sqr(radius))
            {
                if (!useLineOfSight || NTDSettings.IsInLineOfSightNoCollider(playerPos, mypos, false, true))
                {
                    BroadcastedFunctions.OnDeath(gameObject);
                    ShmPool.Despawn(gameObject);
                }
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, radius);
    }
    void OnDrawGizmos()
    {
        if (alwaysDrawGizmos)
        {
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
