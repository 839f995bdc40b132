/*
 * Spawns pooled orc instances around this object's map position and puts each one under control
 * right away. It also holds the set of controlled units, which Orcontrolable adds itself to and
 * removes itself from.
 */
using UnityEngine;
using System.Collections.Generic;

public class Orcontroler : ZalvovexUtils.Singleton<Orcontroler> {

    public GameObject orc;

    [GameVar(false, "")]
    public float randomSpawnRadius = 1f;

    public HashSet<Orcontrolable> controledOrcs = new HashSet<Orcontrolable>();

    public void SpawnOrcs(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Passes half of randomSpawnRadius and the full radius to the walkable-point query,
            // then converts the result back to world space at height 0.
            Vector3 pos = TileBase.LocalToWorld(NTDSettings.GetRandomWalkablePointInRadius(TileBase.WorldToLocal(transform.position), randomSpawnRadius / 2, randomSpawnRadius), 0);

            GameObject go = ZalvovexPool.Spawn(orc, pos, Quaternion.identity);
            Orcontrolable orcComp = go.GetComponent<Orcontrolable>();
            orcComp.StartControl();
        }
    }

	public void Orcontrol(float count)
    {
        // The float count is truncated, so 2.9 spawns 2 orcs.
        SpawnOrcs((int)count);
    }

}
