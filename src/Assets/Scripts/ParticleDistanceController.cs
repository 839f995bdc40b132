/*
 * Plays this object's particle system only while its RareUpdateable mode is Normal, calling Play
 * or Stop only when that state changes. In Awake, when removeIfSlowSystem is set on a device rated
 * slow, it destroys both the particle system and itself.
 */
using UnityEngine;

public class ParticleDistanceController : RareUpdateable {

    ParticleSystem particles;

    bool isPlaying;
    public bool removeIfSlowSystem;

    void Awake()
    {
        particles = particleSystem;

        if (removeIfSlowSystem && DeviceSpeedManager.Instance.speed == DeviceSpeedManager.Speed.slow)
        {
            DestroyImmediate(particles);
            DestroyImmediate(this);
        }
    }

    void Start()
    {
        // Starting from false means the first RareUpdate in Normal mode calls Play.
        isPlaying = false;
    }

    protected override void RareUpdate()
    {
        bool currentPlaying = currentUpdateMode == RareUpdateable.UpdateMode.Normal;
        if (isPlaying != currentPlaying)
        {
            if (currentPlaying)
                particles.Play();
            else
                particles.Stop();

            isPlaying = currentPlaying;
        }
    }
}
