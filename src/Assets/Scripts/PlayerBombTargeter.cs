/*
 * Supplies a one-off bomb target for the player's tower. Bomb arms it with a radius. For touch
 * input the target comes from the screen point recorded by OnPress and OnDrag. Other active input
 * modes run ConsoleBomb, which steers a crosshair with the movement input until B1 is pressed.
 * GetTargetPosition turns the press into a map position, snaps it to a nearby hitable and returns
 * it with the bomb radius. ShotFired, death and disabling all clear the armed state.
 */
using UnityEngine;
using System.Collections;

public class PlayerBombTargeter : Targeter
{

    public Vector2 startPosAdd = new Vector2(3f, 3f);
    /// <summary>
    /// Zero means no position has been resolved yet; GetTargetPosition raycasts only in that case.
    /// Disable sets it back to zero.
    /// </summary>
    Vector2 tilePos = Vector2.zero;

    bool pressing;
    Vector2 pressPos;

    [GameVar(true, "")]
    public float targetSnapRadius = 3.0f;
    [GameVar(true, "")]
    public float aimMoveSpeed = 4f;
    float bombRadius = 2.0f;


    /// <summary>
    /// Static, so every instance shares it; Start and Disable reset it.
    /// </summary>
    public static bool canBomb = false;


    [GameVar(true, "")]
    public int tutorialOnFinish = 42;

    void Start()
    {
        canBomb = false;
        pressing = false;
    }

    public void Bomb(float radius)
    {
        bombRadius = radius;
        canBomb = true;

        if (ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() != ZalvovexInput.InputMode.Touch && ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() != ZalvovexInput.InputMode.None)
        {
            // The Touch and None modes skip the crosshair and rely on OnPress instead.
            StartCoroutine(ConsoleBomb());
        }

    }

    void OnDeath()
    {
        Disable();
    }

	void OnDisable() {
		base.OnDisable ();
        Disable();
    }

    private void Disable()
    {
        canBomb = false;
        pressing = false;
        tilePos = Vector2.zero;
    }

    IEnumerator ConsoleBomb()
    {
        Vector2 playerPos = PlayerMover.GetPlayerHitable().lastPos;

        GameObject cross = ZalvovexPool.Spawn(GetComponent<Tower>().shot.crosshair);
        Vector2 pos = playerPos + startPosAdd;
        tilePos = pos;

        float crossHeight = NTDSettings.RenderValues.GetCrosshairHeight();

        bool first = true;

        // The loop keeps running while the game is paused, so pressing B1 during a pause does not
        // confirm the target.
        while (ZalvovexTime.paused || !ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetGenericKeyDown(ZalvovexInput.GenericKey.B1))
        {
            Vector2 move = ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetMovementVector();
            // On the first pass the crosshair is placed at the start offset even with no input.
            if (move != Vector2.zero || first)
            {

                if (!first)
                {
                    // Rotates the input by the camera's z rotation so stick directions follow the
                    // camera's view.
                    move = Quaternion.Euler(0, 0, ZalvovexUtils.Singleton<PlayerMover>.Instance.cameraZrotation) * move;
                    pos += move * ZalvovexTime.deltaTime * aimMoveSpeed;
                }
                Vector3 target = TileBase.LocalToWorldHeightMapped(pos, crossHeight, false);
                Vector3 screenPos = Camera.main.WorldToScreenPoint(target );
                
                // If the new point would fall off screen, pos goes back to the last accepted
                // tilePos, which keeps the crosshair visible.
                if (screenPos.x > 0 && screenPos.x < Screen.width && screenPos.y > 0 && screenPos.y < Screen.height)
                {
                    tilePos = pos;
                    cross.transform.position = target;
                }
                else
                {
                    pos = tilePos;
                }
            }


            first = false;
            yield return null;
        }

        ZalvovexPool.Despawn(cross);
        ResourceManager.Instance.SetResource("tutorial", tutorialOnFinish);

        // tilePos is already set at this point, so GetTargetPosition uses the crosshair position
        // and skips the raycast.
        pressing = true;
    }

    public override Targeter.TargetInfo GetTargetPosition(float shotSpeed)
    {

        if (pressing && canBomb)
        {
            // Touch path: the recorded screen point is cast into the scene once.
            if (tilePos == Vector2.zero)
            {
                Ray ray = Camera.main.ScreenPointToRay(pressPos);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1281))
                {
                    tilePos = TileBase.WorldToLocal(hit.point);
                }
                else // cast onto a plane instead
                {

                    Vector3 result;
                    // Falls back to the horizontal plane through the world origin.
                    if (ZalvovexMath.LinePlaneIntersection(out result, ray.origin, ray.direction, Vector3.up, Vector3.zero))
                    {
                        tilePos = TileBase.WorldToLocal(result);
                    }
                    else
                    {
                        Debug.LogError("no intersection?!");
                        return null;
                    }
                }
            }

            if (targetSnapRadius > 0)
            {
                // Example: with a radius of 3, a hitable found 2 units away replaces tilePos with
                // that hitable's last position.
                Hitable nearest = Hitable.FindNearestHitableInRadius(tilePos, targetSnapRadius, 5);
                if (nearest)
                {
                    tilePos = nearest.lastPos;
                }
            }
            
            TargetInfo info = TargetInfo.Get();
            info.attackableTarget = true;
            info.canFire = true;
            info.impactRadius = bombRadius;
            info.position = tilePos;
            return info;
           
        }


        return null;
    }


    void OnPress(bool pressed)
    {
        pressing = pressed;
        // The touch position is stored on both press and release.
        pressPos = UICamera.currentTouch.pos;

    }

    void OnDrag(Vector2 delta)
    {
        if (pressing)
        {
            pressPos = UICamera.currentTouch.pos;
        }
    }

    public override void ShotFired()
    {
        Disable();
    }

    public override bool IsTargetingPreciseTimed() {
        return false;
    }
}
