/*
 * Scales the particle start size in step with the object's world x scale relative to its scale at
 * Awake; scale going from 1 to 2 doubles the size. Updates only in Normal mode while the system is
 * playing.
 */
using UnityEngine;

public class ScaleParticleSize : RareUpdateable {

    float origScale;
    float origSize;

    ParticleSystem system;

    void Awake()
    {
        system = this.GetComponent<ParticleSystem>();

        origScale = this.transform.lossyScale.x;
        if (system != null)
            origSize = system.startSize;
    }

    protected override void RareUpdate()
    {
        if( currentUpdateMode == UpdateMode.Normal )
            if (system != null && system.isPlaying)
                system.startSize = origSize * cachedTransform.lossyScale.x / origScale;
    }
}
