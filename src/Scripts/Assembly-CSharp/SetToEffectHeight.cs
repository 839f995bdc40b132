/*
 * On each rare update, moves this object to the same tile-local position at the effect height read
 * once in Start.
 */
using UnityEngine;

public class SetToEffectHeight : RareUpdateable
{
    float height = 0;

    void Start()
    {
        height = NTDSettings.RenderValues.GetEffectHeight();
    }

    protected override void RareUpdate()
    {
        Vector2 local = TileBase.WorldToLocal(cachedTransform.position);
        cachedTransform.position = TileBase.LocalToWorld(local, height);
    }
}
