/*
 * Moves the player across the tile map from input. Update turns keyboard, stick or pointer input
 * into a direction, rotates it by the camera angle, holds it fixed during a dodge and zeroes it
 * while paused or in blocking UI states. FixedUpdate turns that direction into a new position: it
 * slides along walls, refuses steps steeper than the slope limit on each axis, slides down steep
 * ground, and reports events, animation speed and velocity to the Hitable. The class also applies
 * incoming damage through resistances and caches the player position that other scripts use for
 * proximity checks.
 */
using System;
using UnityEngine;
using static ShmUtils;

/// <summary>
/// Handles player movement.
/// </summary>
[RequireComponent(typeof(Hitable))]
public class PlayerMover : Singleton<PlayerMover>
{
	/// <summary>
	/// The proximity test built on this is an axis-aligned square of side 32 centred on the player.
	/// </summary>
	public const float PlayerDistanceTriggerRadius = 16f;
	public const float PlayerDistanceTriggerRadiusSqr = PlayerDistanceTriggerRadius * PlayerDistanceTriggerRadius;
    /// <summary>
    /// Playermover will move the player relatively to this transform.
    /// </summary>
    public Transform playerCamera;

    /// <summary>
    /// If true, the player moves relative to the camera.
    /// </summary>
    public bool moveRelativeToCamera = true;

    /// <summary>
    /// The angle in degrees between the camera's direction on the XZ plane and the negative local Y
    /// axis, computed in Start; Update rotates the input vector by it.
    /// </summary>
    [NonSerialized]
    public float cameraZrotation;

    /// <summary>
    /// The animator component that animates our player.
    /// </summary>
    public Animator playerAnim;

    /// <summary>
    /// Player velocity magnitude will be multiplied with this constant when setting animator parameters.
    /// </summary>
    public float animVelocityMultiplier = 1.0f;

    /// <summary>
    /// Animation velocity will slowly change to the target. This value is the speed of change.
    /// </summary>
    public float animReportedVelocityChangeSpeed = 1.0f;

    /// <summary>
    /// Sprint (Rush) k�zben h�nyszoros sebess�ggel futsz
    /// </summary>
    [GameVar(true, "Sprint (Rush) k�zben h�nyszoros sebess�ggel futsz")]
    public float sprintSpeedMultiplier = 2f;

    /// <summary>
    /// Dodge k�zben h�nyszoros sebess�ggel haladsz
    /// </summary>
    [GameVar(true, "Dodge k�zben h�nyszoros sebess�ggel haladsz")]
    public float dodgeSpeedMultiplier = 5f;

    /// <summary>
    /// Dodge h�ny mp-ig tart
    /// </summary>
    [GameVar(true, "Dodge h�ny mp-ig tart")]
    public float dodgeTime = 5f;

    /// <summary>
    /// The vector that determines our movement direction.
    /// </summary>
    private Vector2 movement = Vector2.zero;

    /// <summary>
    /// Smoothed speed for the animator; it moves toward the real speed by at most
    /// animReportedVelocityChangeSpeed per second.
    /// </summary>
    private float animReportedVelocity;

    /// <summary>
    /// The last input direction long enough to count, normalized; it sets the facing and the fixed
    /// direction of a dodge.
    /// </summary>
    private Vector2 lastDirection = Vector2.zero;

    /// <summary>
    /// Static cache so GetPlayerHitable skips the scene search; Awake clears it.
    /// </summary>
    private static Hitable playerHitable;

    [NonSerialized]
    public bool godMode = false;

    private Transform cachedTransform;

    public NTDEvent moveEvent;
    public NTDEvent rushEvent;
    public NTDEvent dodgeEvent;

    public AudioClip dodgeSound;
    public AudioClip sprintSound;

    private AudioClip runSound;

    private bool sprintingMomentarily = false;

    public TrailRenderer sprintTrail;
    private float trailTime;

    /// <summary>
    /// Negative infinity keeps dodging false until the first Dodge.
    /// </summary>
    private float dodgeStartTime = float.NegativeInfinity;

    private int hpResource;

    private int genericResistance;
    private int earthResistance;
    private int baseResistance;
    private int fireResistance;
    private int gasResistance;
    private int iceResistance;

    private int runSpeedCode;

    public AudioClip gasSound;
    public AudioClip[] genericDamageSounds;
    private float lastDamageSound = 0f;

    [GameVar(true)]
    public float damageSoundInterval = 5f;

    [GameVar(true)]
    public float delayBeforeDamageSound = 0.5f;

    /// <summary>
    /// True for dodgeTime seconds after the last call to Dodge.
    /// </summary>
    public bool dodging
    {
        get
        {
            return ZalvovexTime.time < dodgeStartTime + dodgeTime;
        }
    }

    /// <summary>
    /// Screen position of the left-button press, kept current by drags; Vector2.zero means nothing
    /// is pressed.
    /// </summary>
    private Vector2 movementPressPosition = Vector2.zero;

    [NonSerialized]
    public bool secondaryButtonPressed = false;

    private void ResetMouseState()
    {
        secondaryButtonPressed = false;
        movementPressPosition = Vector2.zero;
    }

    /// <summary>
    /// NGUI reports touch ID -1 for the left mouse button. That press drives analog movement, while
    /// any other button or touch only sets secondaryButtonPressed.
    /// </summary>
    private void OnPress(bool pressed)
    {
        if (UICamera.currentTouchID == -1)
        {
            if (pressed)
            {
                movementPressPosition = UICamera.currentTouch.pos;
            }
            else
            {
                movementPressPosition = Vector2.zero;
            }
        }
        else
        {
            secondaryButtonPressed = pressed;
        }
    }

    private void OnDrag(Vector2 newPosition)
    {
        if (UICamera.currentTouchID == -1)
        {
            // Drag deltas add onto the press point so it follows the pointer.
            movementPressPosition += newPosition;
        }
    }

    public static Hitable GetPlayerHitable()
    {
        if (playerHitable == null)
        {
            var playerMover = (PlayerMover)FindObjectOfType(typeof(PlayerMover));

            if (playerMover)
            {
                playerHitable = playerMover.GetComponent<Hitable>();
            }
        }

        return playerHitable;
    }

    /// <summary>
    /// Measured in local map coordinates from the Hitable's lastPos rather than from the player's
    /// transform.
    /// </summary>
    public static float DistanceFromPlayer(Transform transform)
    {
        Vector2 transformPos = TileBase.WorldToLocal(transform.position);

        return Vector2.Distance(GetPlayerHitable().lastPos, transformPos);
    }

	public static bool IsInPlayerRadius(Transform transform)
	{
        Vector2 pos = TileBase.WorldToLocal(transform.position);

        return IsInPlayerRadius(pos);
	}

    /// <summary>
    /// Square test: cachedPlayerLastPosLL is the lower-left corner and the side is 32, so a point
    /// 15 units off on both axes counts as inside although it is about 21 units away. The cached
    /// corner changes only in FixedUpdate.
    /// </summary>
    public static bool IsInPlayerRadius(Vector2 pos)
    {
        return ZalvovexMath.SquareContainsPoint(cachedPlayerLastPosLL, PlayerDistanceTriggerRadius * 2f, pos);
    }

    public static Vector2 cachedPlayerLastPos;
    public static Vector2 cachedPlayerLastPosLL;

	/// <summary>
	/// Saves the trail length and sets it to zero so the trail shows only while sprinting; Update
	/// switches between the two values.
	/// </summary>
	private void Awake()
    {
        cachedTransform = transform;

        // Clears the static cache so a Hitable from an earlier scene is not reused.
        playerHitable = null;

        trailTime = sprintTrail.time;
        sprintTrail.time = 0f;

        runSound = GetComponent<AudioController>().movementSound;
    }

    private void Start()
    {
        if (moveRelativeToCamera && playerCamera != null)
        {
            Vector3 diff = playerCamera.position - cachedTransform.position;
            Vector2 d2 = new Vector2(diff.x, diff.z).normalized;
            cameraZrotation = ZalvovexMath.SignedAngleBetween(-Vector2.up, d2, Vector2.right);
        }

        movement = Vector2.up;

        // FixedUpdate supplies the velocity itself through AddVelocity.
        GetPlayerHitable().automaticVelocityCalculation = false;

        StopSprintingMomentarily();

        // Resource identifiers are looked up by name once; HandleHit and FixedUpdate read them.
        hpResource = ResourceManager.Instance.GetResourceType("HP").identifier;

        genericResistance = ResourceManager.Instance.GetResourceType("GenericResistance").identifier;
        earthResistance = ResourceManager.Instance.GetResourceType("EarthResistance").identifier;
        baseResistance = ResourceManager.Instance.GetResourceType("BaseResistance").identifier;
        fireResistance = ResourceManager.Instance.GetResourceType("FireResistance").identifier;
        gasResistance = ResourceManager.Instance.GetResourceType("GasResistance").identifier;
        iceResistance = ResourceManager.Instance.GetResourceType("IceResistance").identifier;

        runSpeedCode = ResourceManager.Instance.GetResourceType("RunSpeedMultiplier").identifier;

        lastDamageSound = 0f;

        ResetMouseState();
    }

    /// <summary>
    /// Example: damage 20 with generic resistance 50 and fire resistance 20 gives 20 × 0.5 × 0.8 =
    /// 8. That result is then scaled by a multiplier that eases from the minimum to the maximum as
    /// the current map index approaches the map count.
    /// </summary>
    private void HandleHit(Damager damager)
    {
        if (!godMode)
        {
            float resistance = ResourceManager.Instance.GetResource(genericResistance);

            float specialResistance = 0f;

            switch (damager.damageType)
            {
            case Damager.ElementType.Earth:
                    specialResistance = ResourceManager.Instance.GetResource(earthResistance);
                    break;
            case Damager.ElementType.Base:
                specialResistance = ResourceManager.Instance.GetResource(baseResistance);
                break;
            case Damager.ElementType.Fire:
                specialResistance = ResourceManager.Instance.GetResource(fireResistance);
                break;
            case Damager.ElementType.Gas:
                specialResistance = ResourceManager.Instance.GetResource(gasResistance);
                break;
            case Damager.ElementType.Ice:
                specialResistance = ResourceManager.Instance.GetResource(iceResistance);
                break;
            }

            // Only the element resistance is clamped to 0–100; the generic value is used as
            // stored.
            specialResistance = Mathf.Clamp(specialResistance, 0f, 100f);

            float dealtDamage = damager.damage * ((100f - resistance) / 100f) * ((100f - specialResistance) / 100f);


            float currentMapIndex = MapManager.Instance.currentMap;
            float mapCount = MapManager.Instance.maps.Count;

            float damageMultiplier = Mathf.SmoothStep(
                NTDSettings.Instance.playerSettings.minDamageMultiplier, 
                NTDSettings.Instance.playerSettings.maxDamageMultiplier, 
                currentMapIndex / mapCount);

            dealtDamage *= damageMultiplier;


            if (dealtDamage > 0f)
            {
                // Rumble and the hurt sound are held to once per damageSoundInterval, but every
                // positive hit still lowers HP below.
                if (ZalvovexTime.time > lastDamageSound + damageSoundInterval)
                {
                    ZalvovexInput.Instance.ForceFeedback(0.1f);

                    lastDamageSound = ZalvovexTime.time;

                    if (damager.damageType == Damager.ElementType.Gas)
                    {
                        NGUITools.PlaySound(gasSound);
                    }
                    else
                    {
                        if (genericDamageSounds != null && genericDamageSounds.Length > 0)
                        {
                            // Random.Range with integer bounds leaves out the upper bound, so the
                            // index is always valid.
                            AudioClip sound = genericDamageSounds[UnityEngine.Random.Range(0, genericDamageSounds.Length)];
                            StartCoroutine(PlayDelayed(sound, delayBeforeDamageSound));
                        }
                    }
                }

                ResourceManager.Instance.AddResource(hpResource, -dealtDamage, ResourceManager.AdditionSource.none);
            }
        }
    }

    System.Collections.IEnumerator PlayDelayed(AudioClip clip, float delay)
    {
        yield return new WaitForSeconds(delay);
        NGUITools.PlaySound(clip);
    }

    public void ResetMovement()
    {
        movement = Vector2.up;
        lastDirection = Vector2.up;
        dodgeStartTime = float.NegativeInfinity;

         playerAnim.SetFloat("velocity", 0f);
         playerAnim.SetBool("dodging", false);
         GetComponent<Hitable>().averageMovementVelocity = Vector2.zero;

         ResetMouseState();
    }

    private void OnMenuChange()
    {
        StopSprintingMomentarily();
        ResetMouseState();
    }

	/// <summary>
	/// Builds this frame's movement vector for FixedUpdate and drives the facing, the trail and the
	/// animator.
	/// </summary>
	private void Update()
	{
		if (!dodging)
		{
			movement = ZalvovexInput.Instance.GetMovementVector();

			if (ZalvovexInput.Instance.GetInputMode() == ZalvovexInput.InputMode.Analog)
			{
				if (movementPressPosition != Vector2.zero)
				{
					// sc ends up as half the screen size, which is its centre. On 1920×1080 a
					// press at (1460, 540) gives the direction (1, 0). The direction is
					// normalized, so a pointer press always moves at full input strength.
					Vector2 sc = new Vector2(Screen.width, Screen.height);
					sc -= sc * .5f;
					Vector2 d = movementPressPosition - sc;
					Vector2 analog = d.normalized;
					movement = analog;
				}
			}

			if (moveRelativeToCamera && playerCamera != null)
			{
				movement = Quaternion.Euler(new Vector3(0f, 0f, cameraZrotation)) * movement;
			}

			// Input shorter than 0.1 leaves the facing unchanged. While sprinting the vector is
			// normalized, so sprint speed does not depend on how far the stick is pushed.
			if (movement.sqrMagnitude > 0.01f)
			{
				lastDirection = movement.normalized;

                if (sprintingMomentarily)
                {
                    movement = movement.normalized;
                }
			}

		}
		else
		{
			// During a dodge, input is ignored and the player keeps moving in the last direction.
			movement = lastDirection;
		}

		// These are the same blocking conditions Dodge checks; zeroing movement here keeps
		// FixedUpdate from moving the player.
		if (ZalvovexTime.paused || NGUIItemCaller.consoleAssigning || PlayerBombTargeter.canBomb)
		{
			StopSprintingMomentarily();
			movement = Vector2.zero;
            ResetMouseState();
		}

        // Turns the model around its vertical axis to face lastDirection.
        if (movement.sqrMagnitude > 0)
        {
            float rotation = ZalvovexMath.SignedAngleBetween(Vector2.up, lastDirection, Vector2.right);

            playerAnim.transform.localRotation = Quaternion.Euler(0f, rotation, 0f);
        }

        sprintTrail.time = sprintingMomentarily ? trailTime : 0f;

        playerAnim.SetFloat("velocity", animReportedVelocity * animVelocityMultiplier);
        playerAnim.SetBool("dodging", dodging);
	}

    private void OnDeath()
    {
        playerAnim.SetFloat("velocity", 0f);
    }

    public void Dodge()
    {
		if (ZalvovexTime.paused || NGUIItemCaller.consoleAssigning || PlayerBombTargeter.canBomb)
		{
			return;
		}

		ZalvovexAnalytics.GAAction("dodge:" + TileBase.Instance.saveName);
		ZalvovexAnalytics.Instance.Action("dodge");

        dodgeStartTime = ZalvovexTime.time;
        NTDEvent.ReportEvent(dodgeEvent);
        NGUITools.PlaySound(dodgeSound);
    }

    public void SprintMomentarily()
    {
        sprintingMomentarily = true;
        GetComponent<AudioController>().SetMovementSound(sprintSound);
    }

    public void StopSprintingMomentarily()
    {
        GetComponent<AudioController>().SetMovementSound(runSound);
        sprintingMomentarily = false;
    }
	
	/// <summary>
	/// Works in local 2D map coordinates and writes a height-mapped world position back at the end.
	/// </summary>
	private void FixedUpdate()
    {
		if (!ZalvovexTime.paused)
        {
            Vector2 cur = TileBase.WorldToLocal(cachedTransform.position);

            float maxMovementSlope = ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.maxMovementSlope;

            float xRot = 0f;

            if (movement.sqrMagnitude > 0)
            {
                NTDSettings settings = ZalvovexUtils.Singleton<NTDSettings>.Instance;

				float speed = settings.playerSettings.playerSpeed;
				float playerRadius = settings.playerSettings.playerRadius;


                float speedMultiplier = 1f;
                // Sprint overrides dodge because it is assigned second. The resource then adds a
                // fraction: sprint 2 with a run-speed value of 0.25 gives 2 + 0.5 = 2.5.
                if (ZalvovexTime.time < dodgeStartTime + dodgeTime)
                {
                    speedMultiplier = dodgeSpeedMultiplier;
                }

                if (sprintingMomentarily)
                {
                    speedMultiplier = sprintSpeedMultiplier;
                }

                speedMultiplier += speedMultiplier * ResourceManager.Instance.GetResource(runSpeedCode);


				Vector2 forward = movement * speed;

                float cy = cachedTransform.position.y;
                float newY = cy;

				Vector2 newPos = cur + forward * speedMultiplier * ZalvovexTime.deltaTime;

                RaycastHit hit;
                // When the predicted position collides, the two directions perpendicular to the
                // hit normal are compared with the input and the closer one is used, so the player
                // slides along the obstacle.
                if (NTDSettings.GetPointCollision(newPos, playerRadius, out hit, true))
                {
                    Vector2 d1 = ZalvovexMath.Rotate90(TileBase.WorldToLocal(hit.normal), false);
                    Vector2 d2 = ZalvovexMath.Rotate90(TileBase.WorldToLocal(hit.normal), true);

                    Vector2 moveTo = d2;
                    if (Vector2.Angle(d1, movement) < Vector2.Angle(d2, movement))
                    {
                        moveTo = d1;
                    }

                    newPos = cur + moveTo.normalized * speed * speedMultiplier * ZalvovexTime.deltaTime;
                }

                // X and Y are tried separately, so a block on one axis still lets the other move.
                // Each step needs a walkable point and a slope below maxMovementSlope: a rise of
                // 0.1 over a 0.1 step is atan(1) = 45 degrees. hypo is zero when this axis does
                // not change, which skips the division.
                Vector2 xPos = new Vector2(newPos.x, cur.y);
                if (NTDSettings.IsPointWalkable(xPos, playerRadius, true))
                {
                    float hypo = (cur - xPos).magnitude;
                    if (hypo > 0)
                    {
                        newY = NTDSettings.GetTerrainHeight(xPos, false);
                        float height = newY - cy;

                        float xSlope = Mathf.Atan(height / hypo) * Mathf.Rad2Deg;
                        if (xSlope < maxMovementSlope)
                        {
                            xRot = xSlope;
                            cur.x = newPos.x;
                        }
                    }
                }
                
                // Starts from cur.x as already updated, so the Y test builds on an accepted X
                // move; an accepted Y slope replaces the X slope in xRot.
                Vector2 yPos = new Vector2(cur.x, newPos.y);
                if (NTDSettings.IsPointWalkable(yPos, playerRadius, true))
                {
                    float hypo = (cur - yPos).magnitude;
                    if (hypo > 0)
                    {
                        newY = NTDSettings.GetTerrainHeight(yPos, false);
                        float height = newY - cy;

                        float ySlope = Mathf.Atan(height / hypo) * Mathf.Rad2Deg;
                        if (ySlope < maxMovementSlope)
                        {
                            xRot = ySlope;
                            cur.y = newPos.y;
                        }
                    }
                }


                // One pooled event object is reused for the move and rush reports, with counts
                // scaled by frame time, and then returned to the pool.
                NTDEvent evt = ZalvovexObjectPool<NTDEvent>.Get();
                evt.name = moveEvent.name;
                evt.count = moveEvent.count * ZalvovexTime.deltaTime;
                NTDEvent.ReportEvent(evt);
                if (sprintingMomentarily)
                {
                    evt.name = rushEvent.name;
                    evt.count = rushEvent.count * ZalvovexTime.deltaTime;
                    NTDEvent.ReportEvent(evt);
                }
                ZalvovexObjectPool<NTDEvent>.Put(evt);

                // Measured against the current transform, so blocked axes report no motion.
                Vector2 actualMovement = cur - TileBase.WorldToLocal(cachedTransform.position);

                animReportedVelocity = Mathf.MoveTowards(animReportedVelocity, actualMovement.magnitude / ZalvovexTime.deltaTime, animReportedVelocityChangeSpeed * ZalvovexTime.deltaTime);

                // Dividing by the speed multiplier removes sprint, dodge and bonus speed from the
                // reported velocity.
                playerHitable.AddVelocity(actualMovement / ZalvovexTime.deltaTime / speedMultiplier);
            }
            else
            {
                Vector3 normal = NTDSettings.GetTerrainNormal(cur);
                
                // When standing still, xRot becomes the ground's tilt from horizontal.
                xRot = Vector3.Angle(normal, Vector3.up);

                playerHitable.AddVelocity(Vector2.zero);
                animReportedVelocity = Mathf.MoveTowards(animReportedVelocity, 0f, animReportedVelocityChangeSpeed * ZalvovexTime.deltaTime);
            }

            // Ground steeper than half the slope limit pushes the player along the horizontal part
            // of the normal. With a limit of 40 and xRot 30, the factor is ((30 - 20) / 40)² =
            // 0.0625 times playerSlopeSlideSpeed.
            if (Mathf.Abs(xRot) > maxMovementSlope / 2f)
            {
                Vector3 normal = NTDSettings.GetTerrainNormal(cur);
                Vector2 n2D = TileBase.WorldToLocal(normal).normalized;

                float slideSpeed = ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.playerSlopeSlideSpeed * ZalvovexMath.Sqr((xRot - maxMovementSlope / 2f) / maxMovementSlope);

                cur += n2D * ZalvovexTime.deltaTime * slideSpeed;
            }

            float posZ = 0f;

            cachedTransform.position = TileBase.LocalToWorldHeightMapped(cur, posZ, false);

            // Refreshes the statics IsInPlayerRadius reads; the LL value is the lower-left corner,
            // 16 units below and to the left of the player.
            cachedPlayerLastPos = playerHitable.lastPos;
            cachedPlayerLastPosLL = playerHitable.lastPos - (Vector2.one * PlayerDistanceTriggerRadius);
        }
    }

    private void OnDrawGizmosSelected()
    {
        float playerRadius = ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.playerRadius;
        Gizmos.DrawWireSphere(transform.position, playerRadius);

        Gizmos.DrawWireSphere(transform.position, PlayerDistanceTriggerRadius);
    }
}
