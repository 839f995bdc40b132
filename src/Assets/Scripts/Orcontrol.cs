/*
 * Makes a unit walk toward the player for a while instead of toward its usual target. StartControl
 * records the start time and duration, can turn off the TargetFollower's local avoidance, saves
 * the CombinedTargeter's aimAdd, and adds the unit to the Orcontroler singleton's set. StopControl
 * undoes each of these steps. Update ends control once the duration has passed; until then it
 * keeps aimAdd pointing from the unit to the player. Awake must run before StartControl, because
 * StartControl uses both cached components.
 */
using UnityEngine;

public class Orcontrolable : Targeter
{

    float orControlTime;

    bool controlled = false;
    [GameVar(true, "Milyen k�zel �lljon a j�t�koshoz (m)")]
    public float stopRadius = 1.0f;
    [GameVar(false, "")]
    public bool disableLocalAvoidance;

    CombinedTargeter mainTargeter;
    TargetFollower tf;

    bool originalLocalAvoidance;
    Vector2 originalXYAdd;
    /// <summary>
    /// Starting at negative infinity keeps IsOrcontroling false before any StartControl, since
    /// negative infinity plus the default duration of 0 never exceeds the current time.
    /// </summary>
    float controlStartTime = float.NegativeInfinity;


    public override bool IsTargetingPreciseTimed() {
        return false;
    }

    void OnEnable()
    {
        base.OnEnable();

        controlled = false;
    }

    void Awake()
    {
        tf = GetComponent<TargetFollower>();
        mainTargeter = GetComponent<CombinedTargeter>();
    }

    void OnDeath()
    {
        StopControl();
    }

    public void StartControl(float time = float.PositiveInfinity)
    {
        if (!controlled)
        {
            controlled = true;
            controlStartTime = ZalvovexTime.time;
            orControlTime = time;
        

            originalLocalAvoidance = tf.localAvoidance;

            if (disableLocalAvoidance)
                tf.localAvoidance = false;

            originalXYAdd = mainTargeter.aimAdd;

            Orcontroler.Instance.controledOrcs.Add(this);
        }
        else
        {
            // A repeat call only replaces the duration, which is still measured from the first
            // start. The saved avoidance and aimAdd values are left as they were, so they are not
            // overwritten with values set while under control.
            orControlTime = time;
        }
    }

    public void StopControl()
    {
        if (controlled)
        {
            Orcontroler.Instance.controledOrcs.Remove(this);

            orControlTime = 0;
            controlStartTime = 0;
            controlled = false;
            tf.localAvoidance = originalLocalAvoidance;

            mainTargeter.aimAdd = originalXYAdd;
        }
    }

    public bool IsOrcontroling() {
        // Example: a start at 10 s with a duration of 5 stays true until 15 s. The default
        // infinite duration never expires, and after StopControl both values are 0, so the check
        // is false again.
        return controlStartTime + orControlTime > ZalvovexTime.time;
    }

    void Update()
    {
        if (!IsOrcontroling())
        {
            StopControl();
        }
        else
        {
            Hitable playerHitable = PlayerMover.GetPlayerHitable();
            if (playerHitable)
            {
                Vector2 orcMapPosition = TileBase.WorldToLocal(transform.position);
                Vector2 playerMapPosition = playerHitable.lastPos;

                // Offsets the main targeter's aim by the vector from the unit to the player, both
                // in map coordinates.
                mainTargeter.aimAdd = playerMapPosition - orcMapPosition;
            }
        }
		
    }

    public override Targeter.TargetInfo GetTargetPosition(float shotSpeed)
    {
        if (!IsOrcontroling())
            return null;

        Hitable playerHitable = PlayerMover.GetPlayerHitable();
        if (playerHitable)
        {

            Vector2 orcMapPosition = TileBase.WorldToLocal(transform.position);
            Vector2 playerMapPosition = playerHitable.lastPos;

            TargetInfo info = TargetInfo.Get();
            info.attackableTarget = false;
            info.canFire = true;


            // Inside stopRadius the unit's own position becomes the target and it halts for a
            // moment, so it does not push into the player.
            if (ZalvovexMath.CircleContainsPoint(playerMapPosition, stopRadius, orcMapPosition))
            {
                tf.StopMomentarily();

                info.position = orcMapPosition;
            }
            else
            {
                info.position = playerMapPosition;
            }      
            return info;
        }

        return null;
    }

	
}
