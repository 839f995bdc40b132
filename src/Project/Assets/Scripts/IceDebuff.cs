/*
 * Makes an object slide as if on ice. While enabled and inside the player radius, each rare fixed
 * step eases slideVelocity toward the hitable's average movement velocity and moves the transform
 * along it. Reset opens a short active window from the current time, and RareUpdate removes the
 * debuff once that window passes, so it lasts only while Reset keeps being called. An enabled
 * IceSlowingDebuff on the same hitable takes priority and suppresses the slide. For the player,
 * the IceResistance resource scales the slide down, and full resistance removes the debuff.
 */
using UnityEngine;
using System;

using Random = UnityEngine.Random;

public class IceDebuff : RareUpdateable
{
    /// <summary>
    /// Length in seconds of the active window after each Reset. RareUpdate removes the debuff once
    /// this has passed.
    /// </summary>
    private const float duration = 0.1f;
    private const float delayAfterIceStart = 0;

    [NonSerialized]
    public IceDebuffDescriptor descriptor;

    private float startTime;
    private TargetFollower tf;

    private Vector2 slideVelocity;
    /// <summary>
    /// Time from which sliding may start; negative infinity means unset. Reset stamps it only while
    /// it is unset, so repeated Resets keep the first start time.
    /// </summary>
    private float onIceStart;

    [Serializable]
    public class IceDebuffDescriptor
    {
        public float slideFactor;
        public float slideChangeSpeed;

        public float movementMultiplier = 0.5f;
    }

    /// <summary>
    /// Shared by every instance; the first Start to run looks up the resource identifier once.
    /// </summary>
    static int iceResCode = -1;
    void Awake()
    {
        tf = GetComponent<TargetFollower>();
    }
    void Start()
    {
        Reset();

        if (iceResCode < 0)
        {
            iceResCode = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("IceResistance").identifier;
        }
        // The Reset call above sees the default 0, which is not below zero. It is cleared here so
        // that the next Reset stamps a real start time.
        onIceStart = float.NegativeInfinity;

    }

    public void Reset()
    {
        startTime = ZalvovexTime.time;
        enabled = true;
        if (onIceStart < 0)
        {
            onIceStart = ZalvovexTime.time;
        }
    }

    void OnDeath()
    {
        Remove();
    }
    public void Remove()
    {
        enabled = false;
        onIceStart = float.NegativeInfinity;
        slideVelocity = Vector2.zero;
    }

    protected override void RareUpdate()
    {
        if (ZalvovexTime.time > duration + startTime)
        {
            Remove();
        }

        if (tf)
        {
            // Refreshed to the current time on every rare update while the debuff is still
            // enabled.
            tf.avoidanceTimeoutStart = ZalvovexTime.time;
        }
    }

    protected override void RareFixedUpdate(float dt)
    {
        if (!ZalvovexTime.paused)
        {
            if (PlayerMover.IsInPlayerRadius(hitable.lastPos))
            {
                if (!hitable.IsUntargetable())
                {
                    if (hitable.iceSlowingDebuff != null && hitable.iceSlowingDebuff.enabled)
                    {
                        // Use ice slowing if applicable
                        return;
                    }
                    if (ZalvovexTime.time > onIceStart)
                    {
                        var averageVelocity = hitable.averageMovementVelocity;

                        // The velocity changes by at most slideChangeSpeed * dt per step. With a
                        // speed of 4 and dt of 0.05 it moves 0.2 toward the target, and this lag
                        // is what reads as sliding.
                        slideVelocity = Vector2.MoveTowards(slideVelocity, averageVelocity, descriptor.slideChangeSpeed * dt);

                        float multiplier = 1;
                        if (hitable == PlayerMover.GetPlayerHitable()) {
                            float iceResist = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(iceResCode);
                            iceResist = Mathf.Clamp(iceResist, 0, 100);

                            // Resistance, clamped to 0..100, becomes a fraction. A value of 40
                            // gives ratio 0.4 and multiplier 0.6, and 100 zeroes the slide and
                            // removes the debuff.
                            float slippingRatio = iceResist / 100;

                            multiplier = 1 - slippingRatio;
                            if (slippingRatio == 1)
                            {
                                Remove();
                            }
                        }

                        var pos = TileBase.WorldToLocal(cachedTransform.position);
                        // Example: slideVelocity (2,0), slideFactor 1, dt 0.1, movementMultiplier
                        // 0.5 and multiplier 0.6 give a step of (0.06, 0).
                        var delta = slideVelocity * descriptor.slideFactor * dt * descriptor.movementMultiplier * multiplier;
                        // The step is applied only if the destination is walkable for the player
                        // radius and reachable in a straight line. Otherwise the position stays
                        // put, but slideVelocity keeps its update.
                        if (NTDSettings.IsPointWalkable(pos + delta, ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.playerRadius))
                        {
                            if (NTDSettings.IsInLineOfSightNoCollider(pos, (pos + delta), false, true))
                            {
                                cachedTransform.position = TileBase.LocalToWorldHeightMapped(pos + delta);
                            }
                        }
                    }
                }
            }
        }
    }
}
