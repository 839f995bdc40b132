/*
 * Sends analytics events that include the current map's save name, once at Start and once on the
 * first death. Repeated OnDeath calls are ignored until Start runs again.
 */
using UnityEngine;

public class PlayerDeathReporter : MonoBehaviour
{

    bool dead;

    void Start()
    {
        dead = false;

        ZalvovexAnalytics.GAAction("start:" + TileBase.Instance.saveName);
    }

    public void OnDeath()
    {
        if (!dead)
        {
            ZalvovexAnalytics.GAAction("death:" + TileBase.Instance.saveName);
            dead = true;
        }
    }
}
