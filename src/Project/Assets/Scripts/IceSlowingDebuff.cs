/*
 * Slows a hitable by pushing it back against its own last movement velocity on each rare fixed
 * step, scaled by speedRatio. It also tints the object while it is active. Reset starts a window
 * of duration seconds, and RareUpdate disables the component when that window ends. For the
 * player, the IceResistance resource reduces the push, and full resistance removes the debuff.
 */
using UnityEngine;

public class IceSlowingDebuff : RareUpdateable
{
    private float startTime;

    public Color colorMultiplier;
    /// <summary>
    /// Seconds the effect lasts after each Reset.
    /// </summary>
    public float duration = 1.0f;
    public float speedRatio = 1.0f;

    /// <summary>
    /// Looked up once and shared by all instances, as in IceDebuff.
    /// </summary>
    static int iceResCode = -1;
    void Start()
    {
        if (iceResCode < 0)
        {
            iceResCode = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("IceResistance").identifier;
        }
    }

    public void Reset()
    {
        startTime = ZalvovexTime.time;
        enabled = true;
    }

    public void Remove()
    {
        enabled = false;
    }
    void OnDeath()
    {
        Remove();
    }

    protected override void RareUpdate()
    {
        if (startTime + duration < ZalvovexTime.time)
        {
            Remove();
        }
        else
        {
            if (currentUpdateMode == UpdateMode.Normal)
            {
                // The tint is given an expiry 0.25 s ahead and re-added on every rare update, so
                // it lapses shortly after the debuff stops refreshing it.
                ColorModifier.AddColor(gameObject, colorMultiplier, ZalvovexTime.time + 0.25f);
            }
        }
    }

    protected override void RareFixedUpdate(float dt)
    {
        if (!ZalvovexTime.paused)
        {
            if (currentUpdateMode == UpdateMode.Normal)
            {
                if (!hitable.IsUntargetable())
                {
                    var averageVelocity = hitable.lastMovementVelocity;
                    // A stationary hitable gets no push.
                    if (averageVelocity != Vector2.zero)
                    {
                        float resistAmount = speedRatio;
                        if (PlayerMover.GetPlayerHitable() == hitable)
                        {
                            float iceResist = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(iceResCode);
                            iceResist = Mathf.Clamp(iceResist, 0, 100);
                            // Example: speedRatio 0.5 with 40 resistance gives 0.5 * 60 / 100 =
                            // 0.3 of the velocity pushed back.
                            resistAmount *= (100 - iceResist) / 100;

                            if (iceResist == 100.0f)
                            {
                                Remove();
                            }
                        }

                        // The delta opposes the last movement, so the object ends up moving less
                        // than it tried to. Unlike IceDebuff, only walkability is checked here.
                        var delta = (-averageVelocity) * resistAmount * dt;
                        var pos = TileBase.WorldToLocal(cachedTransform.position);

                        if (NTDSettings.IsPointWalkable(pos + delta, ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.playerRadius))
                        {
                            cachedTransform.position = TileBase.LocalToWorldHeightMapped(pos + delta);
                        }
                    }
                }
            }
        }
    }
}
