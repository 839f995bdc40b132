/*
 * Opens once the player comes within radius, optionally requiring line of sight, checked on rare
 * updates in Normal mode. Opening sets the animator flag, plays the sound and, deathDelay seconds
 * later, broadcasts OnDeath; the object itself is not removed here. The open flag stops all
 * further proximity checks, so the sequence runs only once.
 */
using UnityEngine;
using System.Collections;

public class OpenWhenPlayerClose : RareUpdateable
{
    private const string AnimatorOpen = "open";

    public bool alwaysDrawGizmos = false;

    public Animator openAnimator;
    public AudioClip sound;
    bool open = false;

    public float radius = 1.5f;
    public bool useLineOfSight = true;

    [GameVar(true, "H�ny mp-el kiny�l�s ut�n adja ki az itemeket")]
    public float deathDelay = 0.5f;

    void Start()
    {
        // Starts closed in both the animator and the flag.
        openAnimator.SetBool(AnimatorOpen, false);
        open = false;
    }
    IEnumerator DoDeath()
    {
        yield return new WaitForSeconds(deathDelay);
        BroadcastedFunctions.OnDeath(gameObject);
    }

    protected override void RareUpdate()
    {
        if (!open)
        {
            if (currentUpdateMode == UpdateMode.Normal)
            {
                Vector2 playerPos = PlayerMover.GetPlayerHitable().lastPos;
                Vector2 mypos = TileBase.WorldToLocal(cachedTransform.position);
                if (ShmMath.CircleContainsPoint(playerPos, radius, mypos))
                {
                    if (!useLineOfSight || NTDSettings.IsInLineOfSightNoCollider(playerPos, mypos, false, true))
                    {
                        // The delayed broadcast is started here, and open, set just below, blocks
                        // any second start on later updates.
                        StartCoroutine(DoDeath());
                        openAnimator.SetBool(AnimatorOpen, true);
                        open = true;
                        NGUITools.PlaySound(sound);
                    }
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
