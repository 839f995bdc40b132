/*
 * Plays a single bounce: for bounceTime seconds the object slides along direction at movementSpeed
 * per second while its height follows ShmMath.Bounce scaled by bounceHeight. After that it
 * broadcasts OnDeath and destroys itself.
 */
using UnityEngine;

public class BounceAndDie : MonoBehaviour
{
    public float bounceHeight = 2;
    public float bounceTime = 2;
    public float movementSpeed = 1;
    public Vector2 direction;
    float bounceStart;

    void Start()
    {
        bounceStart = ShmTime.time;
    }

    void FixedUpdate()
    {
        if (!ShmTime.paused)
        {
            float t = ShmMath.GetTimeRatio(bounceStart, bounceTime);
            if (t <= 1)
            {
                float height = ShmMath.Bounce(t) * bounceHeight;
                transform.position = TileBase.WorldToWorld(transform.position, height);
                transform.position = TileBase.LocalToWorld(TileBase.WorldToLocal(transform.position) + direction * movementSpeed * ShmTime.deltaTime, height);
            }
            else
            {
                BroadcastedFunctions.OnDeath(gameObject);
                Destroy(gameObject);
            }
        }
    }
    void SetDirection(Vector2 val)
    {
        // Normalized so that movementSpeed alone sets the pace. A direction set directly in the
        // inspector is used as it is.
        direction = val.normalized;
    }
}
