/*
 * Runs a side-on platformer character on a CharacterController, with gravity, jumps, walls, dashes
 * and rope swings all integrated by hand in the XY plane while depth is pinned to lockedZ. Each
 * Update reads keyboard, gamepad and touch input, updates horizontalVelocity and verticalVelocity
 * in a fixed order, and applies them in a single controller.Move. Timers are stored as absolute
 * timestamps on TimeSlow.PlayerTime and compared against it, so a value of -10 reads as long
 * expired. Health's Damaged and Died events set knockback or a death launch, which Update then
 * plays out until Respawn. Other components steer him through public calls such as Knockback,
 * LockMovement, Bounce, Drown and WarpTo.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Vertical-slice platformer controller: walk, jump with coyote/buffer and
/// variable height, air jumps, and wall slide & jump. Physics is driven by a
/// CharacterController with hand-rolled gravity, so behaviour is independent
/// of Unity's physics material/contact-offset quirks.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerController : MonoBehaviour
{
    [Header("Movement")]
    public float moveSpeed = 7f;
    /// <summary>
    /// Also sets the top speed: EndDash clamps to moveSpeed times this, and the animator Speed
    /// value is divided by the same product, so a full sprint at 7 × 1.5 = 10.5 reads as 1.
    /// </summary>
    public float sprintMultiplier = 1.5f;
    /// <summary>
    /// Units per second per second, fed to MoveTowards; at 95, going from rest to 7 takes about 7 /
    /// 95 ≈ 0.074 s.
    /// </summary>
    public float groundAcceleration = 95f;
    public float airAcceleration = 45f;
    [Tooltip("Extra acceleration applied while turning, so a change of direction snaps instead of coasting.")]
    public float turnAccelerationMultiplier = 2.8f;
    [Tooltip("How long the turn boost stays on after the direction key changes.")]
    public float turnBoostTime = 0.22f;
    /// <summary>
    /// Each frame covers 1 - e^(-turnSpeed·dt) of the remaining angle; at 28 and a 60 Hz frame that
    /// is about 37%, independent of frame rate.
    /// </summary>
    public float turnSpeed = 28f;

    [Header("Jump")]
    public float jumpHeight = 2.6f;
    /// <summary>
    /// Must stay negative: the jump formula takes the square root of -2 × gravity, and the swing
    /// pendulum uses -gravity as its pull.
    /// </summary>
    public float gravity = -30f;
    /// <summary>
    /// Negative floor on verticalVelocity, applied with Mathf.Max after gravity and also while
    /// dead.
    /// </summary>
    public float maxFallSpeed = -25f;
    /// <summary>
    /// Seconds after leaving the ground in which a ground jump is still allowed, measured from
    /// lastGroundedTime.
    /// </summary>
    public float coyoteTime = 0.12f;
    /// <summary>
    /// Seconds a jump press is remembered, so a press just before landing or touching a wall still
    /// fires once the jump becomes possible.
    /// </summary>
    public float jumpBufferTime = 0.12f;
    [Tooltip("Gravity multiplier while rising after the jump button is released, for short hops.")]
    public float lowJumpMultiplier = 2.5f;
    /// <summary>
    /// Refilled by landing, grabbing a ring and Bounce; spent one per mid-air jump once coyote time
    /// has passed and no wall is touched.
    /// </summary>
    public int extraAirJumps = 1;

    [Header("Wall Jump")]
    public bool enableWallJump = true;
    /// <summary>
    /// Negative cap on fall speed while pressing into a wall and falling; Mathf.Max keeps him from
    /// falling faster than 3.
    /// </summary>
    public float wallSlideSpeed = -3f;
    /// <summary>
    /// x is applied away from the wall and y upward; facing turns away from the wall.
    /// </summary>
    public Vector2 wallJumpVelocity = new Vector2(7f, 11f);
    /// <summary>
    /// While this lock runs, horizontal velocity is not steered by input and facing does not follow
    /// input.
    /// </summary>
    public float wallJumpLockTime = 0.15f;

    [Header("Wall Climb")]
    public bool enableWallClimb = true;
    [Tooltip("How long the player can scramble up a wall before losing grip. Refills on landing.")]
    public float maxClimbTime = 0.5f;
    /// <summary>
    /// Replaces verticalVelocity outright while climbing, so gravity is skipped and he rises at a
    /// constant speed.
    /// </summary>
    public float climbSpeed = 5.5f;
    [Tooltip("Jumping while still holding into the wall hops up along it instead of leaping away.")]
    public Vector2 wallHopVelocity = new Vector2(2.2f, 11f);
    public float wallHopLockTime = 0.06f;
    [Range(0f, 1f)]
    [Tooltip("Fraction of the climb budget given back by a wall hop, so a tall wall is scaled in stages. A full refill makes a wall endless.")]
    public float climbRefillPerHop = 0.7f;
    [Tooltip("Wall hops he may take before touching ground again. Without a cap a wall of any height is a staircase, and a bot will happily climb the sky.")]
    public int maxWallHops = 3;

    [Header("Enemy contact")]
    [Tooltip("Sideways shove applied when the knight lands on an enemy, so bodies stay solid without turning into platforms.")]
    public float enemySlideOff = 5f;

    [Header("Dash")]
    public float dashSpeed = 24f;
    /// <summary>
    /// At 24 units per second, 0.16 s covers about 3.84 units, with vertical speed held at zero.
    /// </summary>
    public float dashDuration = 0.16f;
    /// <summary>
    /// Measured from the dash start (lastDashTime), not its end.
    /// </summary>
    public float dashCooldown = 0.45f;
    [Tooltip("Dashes allowed while airborne before touching ground or a wall again.")]
    public int airDashes = 1;

    [Header("Rope Swing")]
    [Tooltip("Sideways push from the stick while hanging, pumps the swing.")]
    public float swingPump = 9f;
    [Range(0.5f, 1f)]
    public float swingDamping = 0.995f;
    /// <summary>
    /// Added on a jump release to whichever is higher, the upward swing speed or zero.
    /// </summary>
    public float swingReleaseBoost = 3.5f;
    /// <summary>
    /// Height of the hand above the transform origin; used both to decide reach and to hang the
    /// body below the rope end.
    /// </summary>
    public float swingHandHeight = 1.35f;
    /// <summary>
    /// After a release, a ring cannot be grabbed again for this many seconds, so jumping off does
    /// not reattach at once.
    /// </summary>
    public float swingReattachDelay = 0.4f;

    [Header("Respawn")]
    public float fallLimitY = -12f;

    [Header("Animation")]
    public Animator animator;

    [Header("Damage Reactions")]
    public Vector2 hurtKnockback = new Vector2(5f, 6f);
    public float hurtStunTime = 0.3f;
    /// <summary>
    /// Counted on the player clock from deathTime; Update calls Respawn once it has passed.
    /// </summary>
    public float deathRespawnDelay = 1.8f;

    [Header("Death")]
    [Tooltip("How hard the killing blow throws him: back along the hit, and up.")]
    public Vector2 deathLaunch = new Vector2(4.5f, 5.5f);

    [Header("Idle")]
    [Tooltip("Seconds of standing still before he starts to fidget.")]
    public float fidgetAfter = 6f;

    /// <summary>
    /// Damp time passed to Animator.SetFloat for Speed only, so the blend eases instead of jumping.
    /// </summary>
    public float animDamp = 0.08f;

    /// <summary>
    /// idleTime accumulates still time on the ground; nextFidget is the idleTime value at which the
    /// next fidget fires, and both reset when he moves.
    /// </summary>
    float idleTime;
    float nextFidget;

    /// <summary>
    /// Set for the whole drown sequence; Drown ignores calls while set, and Respawn clears it, so
    /// the coroutine's own respawn is skipped when something else respawned him first.
    /// </summary>
    bool drowning;
    public bool IsDrowning => drowning;

    public bool IsGrounded { get; private set; }
    public bool IsWallSliding { get; private set; }
    public bool IsWallClimbing { get; private set; }
    // 0 to 1, for the scramble gauge.
    public float ClimbCharge => maxClimbTime > 0f ? Mathf.Clamp01(climbTimeRemaining / maxClimbTime) : 0f;
    public int Facing => facing;
    public bool IsStunned => TimeSlow.PlayerTime < stunUntil;
    /// <summary>
    /// Zeroes input, blocks buffered jumps and dashes; it covers a timed lock, the stun window and
    /// death.
    /// </summary>
    public bool MovementLocked => TimeSlow.PlayerTime < movementLockUntil || IsStunned || dead;
    public bool IsDead => dead;
    public bool IsDashing { get; private set; }
    public bool IsSwinging { get; private set; }
    /// <summary>True while a rope or zip line holds him.</summary>
    public bool IsHanging => hanging;
    public float VerticalVelocity => verticalVelocity;
    /// <summary>
    /// The scale from ApplyMoveScale holds only until moveScaleUntil; after that it reads 1.
    /// </summary>
    public float CurrentMoveScale => TimeSlow.PlayerTime < moveScaleUntil ? moveScale : 1f;

    /// <summary>
    /// Parameter ids hashed once, so per-frame animator calls skip the string lookup.
    /// </summary>
    static readonly int SpeedHash = Animator.StringToHash("Speed");
    static readonly int GroundedHash = Animator.StringToHash("Grounded");
    static readonly int VerticalHash = Animator.StringToHash("VerticalVelocity");
    static readonly int JumpHash = Animator.StringToHash("Jump");
    static readonly int HitHash = Animator.StringToHash("Hit");
    static readonly int DieHash = Animator.StringToHash("Die");
    static readonly int ClimbHash = Animator.StringToHash("Climbing");
    static readonly int DashHash = Animator.StringToHash("Dash");
    static readonly int HangingHash = Animator.StringToHash("Hanging");
    static readonly int FidgetHash = Animator.StringToHash("Fidget");
    static readonly int DeathIndexHash = Animator.StringToHash("DeathIndex");
    static readonly int CheerHash = Animator.StringToHash("Cheer");

    static readonly int InteractHash = Animator.StringToHash("Interact");
    static readonly int PickUpHash = Animator.StringToHash("PickUp");
    static readonly int DrownHash = Animator.StringToHash("Drown");

    CharacterController controller;
    InputAction moveAction;
    InputAction jumpAction;
    InputAction sprintAction;

    float horizontalVelocity;
    float verticalVelocity;
    /// <summary>
    /// Timestamps start at -10 so their windows read as expired; ConsumeJump and other methods
    /// write -10 back to cancel a window.
    /// </summary>
    float lastGroundedTime = -10f;
    float lastJumpPressedTime = -10f;
    /// <summary>
    /// Set through SetHanging; while true, Update does not buffer jump presses.
    /// </summary>
    bool hanging;
    int airJumpsLeft;
    bool faceCamera;
    bool greeting;
    PlayerCombat combat;
    /// <summary>
    /// Written by each TouchingWall call; a jump-only wall blocks climbing and wall hops, leaving
    /// only the away leap.
    /// </summary>
    bool wallIsJumpOnly;
    int wallHopsLeft;
    float wallJumpLockUntil = -10f;
    int facing = 1;           // 1 = right, -1 = left
    /// <summary>
    /// The keyboard direction pressed most recently, used when left and right are held together.
    /// </summary>
    int lastDirectionPressed = 1;
    /// <summary>
    /// Last non-zero input sign; a change starts the turn boost, and releasing then pressing the
    /// same way again starts none.
    /// </summary>
    int lastInputDirection;
    float turnBoostUntil = -10f;
    /// <summary>
    /// Grounded state from the previous frame, used to detect the landing moment for the land
    /// sound.
    /// </summary>
    bool wasGrounded;
    /// <summary>
    /// A distance budget in world units, counted down by speed × dt.
    /// </summary>
    float footstepTimer;
    float climbTimeRemaining;
    /// <summary>
    /// Cleared at the top of each Update step and set by ConsumeJump, so later steps can cancel
    /// climbing and dashing.
    /// </summary>
    bool jumpedThisFrame;
    float moveScale = 1f;
    float moveScaleUntil = -10f;
    /// <summary>
    /// Last frame's key states, for edge detection of fresh left and right presses.
    /// </summary>
    bool prevRightHeld;
    bool prevLeftHeld;
    /// <summary>
    /// Resolved lazily; -1 means not looked up yet, and it stays negative if no Enemy layer exists.
    /// </summary>
    int enemyLayer = -1;
    float slideOffUntil = -10f;
    /// <summary>
    /// While the player clock is before this, the perched enemy stays ignored even if it is briefly
    /// not detected underfoot.
    /// </summary>
    float perchUntil = -10f;
    /// <summary>
    /// Depth the body is held to; every Move adds lockedZ - position.z to cancel drift, and WarpTo
    /// resets it.
    /// </summary>
    float lockedZ;
    float movementLockUntil = -10f;
    float stunUntil = -10f;
    Vector3 spawnPosition;
    float slideOffVelocity;
    /// <summary>
    /// The one enemy collider currently set to be ignored by the controller; swapped or restored in
    /// Update and cleared by Respawn.
    /// </summary>
    Collider perchedOn;
    bool dead;
    float deathTime;

    Health health;
    InputAction dashAction;
    DashAfterimage afterimage;
    float dashUntil = -10f;
    float lastDashTime = -10f;
    int dashDir = 1;
    int airDashesLeft;
    GrapplePoint rope;
    /// <summary>
    /// Clamped to the ring's min and max at attach time and fixed for the whole swing.
    /// </summary>
    float ropeLength;
    /// <summary>
    /// Radians from straight down below the ring, positive toward +x.
    /// </summary>
    float swingAngle;
    /// <summary>
    /// Angular velocity in radians per second; multiplied by ropeLength it gives linear speed.
    /// </summary>
    float swingVel;
    float swingReleasedAt = -10f;
    /// <summary>
    /// Frames since attaching, used to skip collision-based release during the first three frames.
    /// </summary>
    int swingFrames;
    /// <summary>
    /// Accumulates platform.Delta across frames and is flushed only once its x or y reaches 0.01,
    /// so tiny platform steps are batched.
    /// </summary>
    Vector3 carryBank;
    /// <summary>
    /// Recorded on every damage event, including while dead, and read by OnDied for the launch
    /// direction and death effect.
    /// </summary>
    Vector3 lastHitSource;
    DeathFx deathFx;

    /// <summary>
    /// Everything the player can hit with a sweep: every layer except the
    /// Player and Enemy layers.
    /// </summary>
    public static int EnvironmentMask
    {
        get
        {
            // Starts with all bits set and clears one bit per found layer; for example, with
            // Player on layer 8 and Enemy on 9, bits 8 and 9 are cleared. It is recomputed on each
            // read.
            int everything = ~0;
            int player = LayerMask.NameToLayer("Player");
            int enemy = LayerMask.NameToLayer("Enemy");
            if (player >= 0) everything &= ~(1 << player);
            if (enemy >= 0) everything &= ~(1 << enemy);
            return everything;
        }
    }

    void Awake()
    {
        // Global layer rules are set before the controller is used, so contacts with enemies
        // behave as Update expects from the first frame.
        ConfigureCharacterCollisions();
        controller = GetComponent<CharacterController>();
        // With zero, the controller applies even the tiny moves of slow frames or small gravity
        // steps instead of dropping them.
        controller.minMoveDistance = 0f;
        if (animator == null) animator = GetComponentInChildren<Animator>();
        health = GetComponent<Health>();
        if (health != null)
        {
            health.Damaged += OnDamaged;
            health.Died += OnDied;
        }
        deathFx = GetComponent<DeathFx>();
        if (deathFx == null) deathFx = gameObject.AddComponent<DeathFx>();

        moveAction = new InputAction("Move");
        moveAction.AddBinding("<Gamepad>/leftStick/x");
        moveAction.AddBinding("<Gamepad>/dpad/x");

        // The actions created here are enabled in OnEnable and disposed in OnDestroy; keyboard and
        // touch input are read directly in the helper methods instead.
        jumpAction = new InputAction("Jump", InputActionType.Button, "<Gamepad>/buttonSouth");

        sprintAction = new InputAction("Sprint", InputActionType.Button, "<Gamepad>/rightShoulder");
        sprintAction.AddBinding("<Gamepad>/leftTrigger");

        dashAction = new InputAction("Dash", InputActionType.Button, "<Gamepad>/buttonEast");
        dashAction.AddBinding("<Gamepad>/rightTrigger");

        afterimage = GetComponent<DashAfterimage>();
    }

    void Start()
    {
        spawnPosition = transform.position;
        lockedZ = transform.position.z;
        airJumpsLeft = extraAirJumps;
        airDashesLeft = airDashes;
        climbTimeRemaining = maxClimbTime;
        wallHopsLeft = maxWallHops;
        combat = GetComponent<PlayerCombat>();
        greeting = true;
        // Yaw 180 matches the greeting pose that Update keeps until he first moves, dashes, rises
        // or attacks.
        transform.rotation = Quaternion.Euler(0f, 180f, 0f);
    }

    void OnEnable()
    {
        moveAction.Enable();
        jumpAction.Enable();
        sprintAction.Enable();
        dashAction.Enable();
    }

    void OnDisable()
    {
        moveAction.Disable();
        jumpAction.Disable();
        sprintAction.Disable();
        dashAction.Disable();
    }

    /// <summary>
    /// The player collides with enemies, while enemies ignore each other and
    /// players ignore each other. Does nothing if either layer is missing.
    /// </summary>
    public static void ConfigureCharacterCollisions()
    {
        int player = LayerMask.NameToLayer("Player");
        int enemy = LayerMask.NameToLayer("Enemy");
        if (player < 0 || enemy < 0) return;
        // These calls change Physics settings for the whole scene, not just this object.
        Physics.IgnoreLayerCollision(player, enemy, false);
        Physics.IgnoreLayerCollision(enemy, enemy, true);
        Physics.IgnoreLayerCollision(player, player, true);
    }

    void OnDestroy()
    {
        if (health != null)
        {
            health.Damaged -= OnDamaged;
            health.Died -= OnDied;
        }
        // Handlers are removed before disposal, so the Health component holds no reference to this
        // destroyed object.
        moveAction.Dispose();
        jumpAction.Dispose();
        sprintAction.Dispose();
        dashAction.Dispose();
    }

    void Update()
    {
        // Scaled by the player's time factor and capped at one thirtieth of a second, so a 0.1 s
        // hitch moves him only 0.033 s worth.
        float dt = Mathf.Min(Time.deltaTime * TimeSlow.PlayerDeltaScale, 0.0333333f);

        // Reflects the previous Move call; the enemy check below may override it.
        IsGrounded = controller.isGrounded;

        // An enemy underfoot is not ground: he is shoved off its side, and its
        // collider is ignored while he is on it. The contact runs out on its own
        // a beat after the enemy is no longer underfoot.
        Collider enemyUnderfoot = EnemyUnderfoot();
        if (enemyUnderfoot != null)
        {
            IsGrounded = false;   // the enemy, not the floor, is what he is on

            // Shove him off the side he is already nearer to.
            float offset = transform.position.x - enemyUnderfoot.bounds.center.x;
            // Within 0.05 of the center he is shoved to +x; otherwise to the side he is on. At an
            // offset of -0.3 the shove is -5.
            slideOffVelocity = (Mathf.Abs(offset) < 0.05f ? 1f : Mathf.Sign(offset)) * enemySlideOff;
            slideOffUntil = TimeSlow.PlayerTime + 0.35f;

            // Only one enemy is ignored at a time: the old one is restored before the new one is
            // ignored.
            if (perchedOn != enemyUnderfoot)
            {
                if (perchedOn != null)
                    Physics.IgnoreCollision(controller, perchedOn, false);
                perchedOn = enemyUnderfoot;
                Physics.IgnoreCollision(controller, perchedOn, true);
            }
            // Refreshed each frame he stands on the enemy, so the ignore lasts until 0.35 s after
            // the last detection.
            perchUntil = TimeSlow.PlayerTime + 0.35f;
        }
        else if (perchedOn != null && TimeSlow.PlayerTime > perchUntil)
        {
            // Off it (walked off, or it vanished). Stop ignoring it.
            Physics.IgnoreCollision(controller, perchedOn, false);
            perchedOn = null;
        }

        // Dead: nothing else matters. He is thrown back along the killing blow and
        // settles, and respawns once the death delay has passed.
        if (dead)
        {
            verticalVelocity += gravity * dt;
            verticalVelocity = Mathf.Max(verticalVelocity, maxFallSpeed);
            // Friction: 16 units per second squared on ground, 1.5 in the air, so the launched
            // body drifts in flight and stops soon after landing.
            horizontalVelocity = Mathf.MoveTowards(horizontalVelocity, 0f,
                (controller.isGrounded ? 16f : 1.5f) * dt);
            // Input, jumping and the animator steps are all skipped; only gravity, friction and
            // the depth pin apply.
            controller.Move(new Vector3(horizontalVelocity * dt, verticalVelocity * dt, lockedZ - transform.position.z));

            if (TimeSlow.PlayerTime - deathTime >= deathRespawnDelay)
                Respawn();
            return;
        }

        float input = ReadHorizontal();
        // Deadzone: stick values under 0.15 count as zero so drift does not walk him.
        if (Mathf.Abs(input) < 0.15f) input = 0f;
        input = Mathf.Clamp(input, -1f, 1f);
        if (MovementLocked) input = 0f;
        // During a wall-jump lock or stun the velocity set by the jump or knockback is kept, not
        // steered.
        bool holdingSteering = TimeSlow.PlayerTime < wallJumpLockUntil || IsStunned;

        // Grappling starts in mid-air: near a grip ring, with his hand below it,
        // he reaches up for it. No swing button, because the jump button is what
        // lets go.
        if (!IsSwinging && !IsGrounded && !IsDashing && !MovementLocked
            && TimeSlow.PlayerTime - swingReleasedAt > swingReattachDelay)
        {
            Vector3 hand = transform.position + Vector3.up * swingHandHeight;
            GrapplePoint nearby = GrapplePoint.Nearest(hand);
            // He only grabs if his hand is no more than 0.25 above the ring, so rising through a
            // ring from below catches it, while passing well above does not.
            if (nearby != null && hand.y <= nearby.transform.position.y + 0.25f)
                AttachRope(nearby);
        }

        // Swinging replaces the rest of this step: dash, walls, jumping, gravity, the animator
        // block and the fall limit check are skipped.
        if (IsSwinging)
        {
            UpdateSwing(dt, input);
            return;
        }

        // A dash begun this frame cannot end in the same frame, because dashUntil lies
        // dashDuration ahead.
        if (DashPressedThisFrame() && CanDash())
            BeginDash(input);

        if (IsDashing && TimeSlow.PlayerTime >= dashUntil)
            EndDash();

        // Example: full right input while sprinting gives 1 × 7 × 1.5 = 10.5, then scaled by any
        // slow-down and KillRewards.SpeedMultiplier.
        float targetSpeed = input * moveSpeed * (SprintHeld() ? sprintMultiplier : 1f) * CurrentMoveScale
            * KillRewards.SpeedMultiplier;

        float accel = IsGrounded ? groundAcceleration : airAcceleration;
        int inputDir = input > 0f ? 1 : (input < 0f ? -1 : 0);
        if (inputDir != 0 && inputDir != lastInputDirection)
        {
            lastInputDirection = inputDir;
            turnBoostUntil = TimeSlow.PlayerTime + turnBoostTime;
        }

        // Boosted acceleration applies while input opposes current velocity, or for turnBoostTime
        // after a new direction is pressed.
        bool turning = (input != 0f && horizontalVelocity != 0f && Mathf.Sign(input) != Mathf.Sign(horizontalVelocity))
                       || TimeSlow.PlayerTime < turnBoostUntil;
        if (turning)
            accel *= turnAccelerationMultiplier;

        // A dash sets speed directly; without this branch acceleration would blend toward the
        // walking target.
        if (IsDashing)
            horizontalVelocity = dashDir * dashSpeed;
        else if (!holdingSteering)
            horizontalVelocity = Mathf.MoveTowards(horizontalVelocity, targetSpeed, accel * dt);

        jumpedThisFrame = false;
        IsWallSliding = false;
        IsWallClimbing = false;

        // Walls are only probed in the air; on the ground wall stays 0 and no climb or slide can
        // start.
        int wall = 0;
        if (!IsGrounded && (enableWallJump || enableWallClimb))
            wall = TouchingWall(); // 1 = wall on the right, -1 = wall on the left

        // A wall contact hands the dash back, same as landing, so a player riding
        // a chain of walls can keep dashing along it.
        if (wall != 0)
            airDashesLeft = airDashes;

        // Pushing means input points toward the detected wall side and steering is not held.
        bool pushingIntoWall = wall != 0 && input != 0f && Mathf.Sign(input) == wall && !holdingSteering;

        // Climbing drains the budget by dt; once it hits zero, the slide branch can take over
        // while falling.
        if (enableWallClimb && pushingIntoWall && climbTimeRemaining > 0f && !wallIsJumpOnly)
        {
            IsWallClimbing = true;
            climbTimeRemaining -= dt;
            facing = wall;
        }
        else if (enableWallJump && pushingIntoWall && verticalVelocity < 0f)
        {
            // Sliding needs downward speed, so pressing into a wall while still rising does not
            // slide.
            IsWallSliding = true;
        }

        if (IsGrounded)
        {
            lastGroundedTime = TimeSlow.PlayerTime;
            airJumpsLeft = extraAirJumps;
            airDashesLeft = airDashes;
            climbTimeRemaining = maxClimbTime;
            wallHopsLeft = maxWallHops;
            // A small downward speed keeps the next Move pressing into the floor, so isGrounded
            // stays true instead of flickering.
            if (verticalVelocity < 0f) verticalVelocity = -2f;
        }

        // While a zip line holds him the jump is left for the rope, which lets go on it.
        if (!hanging && JumpPressedThisFrame())
            lastJumpPressedTime = TimeSlow.PlayerTime;

        // Example: a press 0.1 s ago is within the 0.12 s buffer, so it fires as soon as a jump
        // becomes possible.
        bool hasJumpInput = (TimeSlow.PlayerTime - lastJumpPressedTime <= jumpBufferTime) && !MovementLocked;
        bool canGroundJump = (TimeSlow.PlayerTime - lastGroundedTime <= coyoteTime);
        // With defaults this is sqrt(2.6 × 60) ≈ 12.5.
        float jumpVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);

        if (hasJumpInput)
        {
            // Ground and coyote jumps take priority, then wall jumps, then air jumps, so an air
            // jump is not spent while a wall or coyote window is available.
            if (canGroundJump)
            {
                verticalVelocity = jumpVelocity;
                ConsumeJump();
            }
            else if (IsWallSliding || (enableWallJump && wall != 0))
            {
                // The hop needs input toward the wall, climbing enabled, a grippy wall and hops
                // left; otherwise the jump leaps away from the wall.
                float intoWall = input != 0f ? Mathf.Sign(input) : 0f;
                if (intoWall != 0f && Mathf.Sign(intoWall) == wall && enableWallClimb && !wallIsJumpOnly && wallHopsLeft > 0)
                {
                    // Still climbing the wall: hop up along it, towards the top.
                    // (A jump-only wall has no grip, so it always leaps away.)
                    wallHopsLeft--;
                    horizontalVelocity = -wall * wallHopVelocity.x;
                    verticalVelocity = wallHopVelocity.y;
                    wallJumpLockUntil = TimeSlow.PlayerTime + wallHopLockTime;
                    // Example: with 0.1 s left, a 0.5 s budget and 0.7, the budget becomes
                    // min(0.5, 0.1 + 0.35) = 0.45.
                    climbTimeRemaining = Mathf.Min(maxClimbTime,
                        climbTimeRemaining + maxClimbTime * climbRefillPerHop);
                    facing = wall;
                }
                else
                {
                    // Example: wall on the right (1) gives horizontal -7 and vertical 11, with
                    // facing set to -1.
                    horizontalVelocity = -wall * wallJumpVelocity.x;
                    verticalVelocity = wallJumpVelocity.y;
                    wallJumpLockUntil = TimeSlow.PlayerTime + wallJumpLockTime;
                    facing = -wall;
                }
                ConsumeJump();
            }
            else if (airJumpsLeft > 0)
            {
                // An air jump resets vertical speed to full take-off speed even while falling.
                airJumpsLeft--;
                verticalVelocity = jumpVelocity;
                ConsumeJump();
            }
        }

        // A jump ends climbing and dashing this frame, so the new vertical speed below is not
        // overwritten by the climb or dash rules.
        if (jumpedThisFrame)
        {
            IsWallClimbing = false;
            if (IsDashing) EndDash();
        }

        // Dash flattens flight, climbing sets a fixed rise, and otherwise gravity is integrated.
        if (IsDashing)
        {
            verticalVelocity = 0f;
        }
        else if (IsWallClimbing)
        {
            verticalVelocity = climbSpeed;
        }
        else
        {
            float appliedGravity = gravity;
            // The low-jump gravity applies only while rising without the button held, so releasing
            // early shortens the jump.
            if (verticalVelocity > 0f && !JumpHeld())
                appliedGravity *= lowJumpMultiplier;
            verticalVelocity += appliedGravity * dt;

            if (IsWallSliding)
                verticalVelocity = Mathf.Max(verticalVelocity, wallSlideSpeed);

            // Clamped after the slide clamp, so the overall cap holds too.
            verticalVelocity = Mathf.Max(verticalVelocity, maxFallSpeed);
        }

        Vector3 platformCarry = Vector3.zero;
        bool carryingPlatform = false;
        // Casts from 0.1 above the origin down 0.45, against environment layers only and ignoring
        // triggers, to find the surface he stands on.
        if (IsGrounded && Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down,
            out RaycastHit groundHit, 0.45f, EnvironmentMask, QueryTriggerInteraction.Ignore))
        {
            MovingPlatform platform = groundHit.collider.GetComponent<MovingPlatform>();
            if (platform != null)
            {
                carryingPlatform = true;
                // Example: a platform moving 0.004 per frame is carried as one 0.012 step every
                // third frame; z is dropped, since motion.z is overwritten below.
                carryBank += platform.Delta;
            }
        }

        // Leaving the platform discards any unflushed remainder.
        if (!carryingPlatform)
        {
            carryBank = Vector3.zero;
        }
        else if (Mathf.Abs(carryBank.x) >= 0.01f || Mathf.Abs(carryBank.y) >= 0.01f)
        {
            platformCarry = carryBank;
            carryBank = Vector3.zero;
        }

        // The shove is added on top of his own speed and is not stored in horizontalVelocity, so
        // it stops cleanly when its window ends.
        float slideOff = TimeSlow.PlayerTime < slideOffUntil ? slideOffVelocity : 0f;

        // Velocities are multiplied by dt, but the platform carry is already a distance and is
        // added as is.
        Vector3 motion = new Vector3(horizontalVelocity + slideOff, verticalVelocity, 0f) * dt + platformCarry;
        motion.z = lockedZ - transform.position.z;
        CollisionFlags flags = controller.Move(motion);

        // Hitting a ceiling cancels upward speed at once instead of letting gravity wear it down.
        if ((flags & CollisionFlags.Above) != 0 && verticalVelocity > 0f)
            verticalVelocity = 0f;
        // Side hits zero horizontal speed only on the ground; in the air speed is kept, so wall
        // contact does not erase momentum.
        if ((flags & CollisionFlags.Sides) != 0 && IsGrounded)
            horizontalVelocity = 0f;
        // Dashing into a wall ends the dash, clamping its speed to the sprint cap.
        if ((flags & CollisionFlags.Sides) != 0 && IsDashing)
            EndDash();

        // Facing: let the wall-jump push take priority briefly; the lock is read again here,
        // since a jump this frame may have just set it.
        if (IsDashing)
            facing = dashDir;
        else if (!holdingSteering && TimeSlow.PlayerTime >= wallJumpLockUntil && input != 0f && !IsWallClimbing)
            facing = input > 0f ? 1 : -1;

        // Any movement, dash, upward speed above 0.1 or an attack ends the greeting pose for good
        // until the next Respawn.
        if (greeting && (input != 0f || IsDashing || verticalVelocity > 0.1f
            || (combat != null && combat.IsAttacking)))
        {
            greeting = false;
        }

        // He faces the camera while greeting or when asked to; otherwise he faces
        // the way he is heading.
        Quaternion targetRot = faceCamera || greeting
            ? Quaternion.Euler(0f, 180f, 0f)
            : Quaternion.Euler(0f, 90f * facing, 0f);
        // Rotation toward the target rotation is exponential: 1 - e^(-turnSpeed·dt) of the
        // remaining angle per frame.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRot,
            1f - Mathf.Exp(-turnSpeed * dt));

        if (animator != null)
        {
            // Example: walking at 7 gives 7 / 10.5 ≈ 0.67 for Speed.
            animator.SetFloat(SpeedHash, Mathf.Abs(horizontalVelocity) / (moveSpeed * sprintMultiplier), animDamp, dt);
            animator.SetBool(GroundedHash, IsGrounded);
            animator.SetFloat(VerticalHash, verticalVelocity);
            animator.SetBool(ClimbHash, IsWallClimbing);

            // Standing still on the ground long enough: fidget now and then.
            if (IsGrounded && input == 0f && Mathf.Abs(horizontalVelocity) < 0.05f
                && !IsDashing && !IsSwinging)
            {
                // idleTime only grows while he is grounded, still and neither dashing nor
                // swinging.
                idleTime += dt;
                if (idleTime >= nextFidget)
                {
                    animator.SetTrigger(FidgetHash);
                    // The next fidget is scheduled 8 to 14 s of further stillness ahead.
                    nextFidget = idleTime + Random.Range(8f, 14f);
                }
            }
            else
            {
                idleTime = 0f;
                nextFidget = fidgetAfter;
            }
        }

        // The land sound plays only on the frame grounded turns true.
        if (IsGrounded && !wasGrounded)
            GameAudio.Land();
        wasGrounded = IsGrounded;

        // Footsteps run on the distance walked, so they stop with the feet.
        if (IsGrounded && Mathf.Abs(horizontalVelocity) > 1.2f)
        {
            // Example: at 7 units per second, 3.2 units between steps gives one step about every
            // 0.46 s; below 1.2 no steps play.
            footstepTimer -= dt * Mathf.Abs(horizontalVelocity);
            if (footstepTimer <= 0f)
            {
                GameAudio.Footstep();
                footstepTimer = 3.2f;
            }
        }
        else
        {
            // After stopping, the first step comes after 0.6 units, so starting to walk sounds a
            // step quickly.
            footstepTimer = 0.6f;
        }

        // Checked last, after the move, so the frame's fall is counted.
        if (transform.position.y < fallLimitY)
            Respawn();
    }

    /// <summary>Horizontal input from keyboard, gamepad and touch.</summary>
    float ReadHorizontal()
    {
        // Keyboard, stick and touch are merged by taking the largest magnitude: keyboard 1 with
        // stick -0.4 gives 1, keyboard 0 with stick -0.4 gives -0.4.
        float result = 0f;
        Keyboard keyboard = Keyboard.current;
        if (keyboard != null)
        {
            bool rightHeld = keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed;
            bool leftHeld = keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed;

            // Track the most recently pressed direction so holding both gives the new one.
            if (rightHeld && !prevRightHeld) lastDirectionPressed = 1;
            if (leftHeld && !prevLeftHeld) lastDirectionPressed = -1;
            prevRightHeld = rightHeld;
            prevLeftHeld = leftHeld;

            if (rightHeld && leftHeld)
                result = lastDirectionPressed;
            else if (rightHeld)
                result = 1f;
            else if (leftHeld)
                result = -1f;
        }

        // The stick and dpad bindings share one action, which reports a single float.
        float stick = moveAction.ReadValue<float>();
        if (Mathf.Abs(stick) > Mathf.Abs(result)) result = stick;

        // On-screen touch stick.
        float touch = TouchInput.Horizontal;
        if (Mathf.Abs(touch) > Mathf.Abs(result)) result = touch;

        return Mathf.Clamp(result, -1f, 1f);
    }

    /// <summary>Jump presses this frame (touch, gamepad south, keyboard space / W / up).</summary>
    bool JumpPressedThisFrame()
    {
        // Sources are checked in order and the call returns at the first press, so later sources
        // are not queried that call.
        if (TouchInput.ConsumeJumpPress()) return true;
        if (jumpAction.WasPressedThisFrame()) return true;
        Keyboard k = Keyboard.current;
        return k != null && (k.spaceKey.wasPressedThisFrame || k.wKey.wasPressedThisFrame || k.upArrowKey.wasPressedThisFrame);
    }

    bool JumpHeld()
    {
        if (TouchInput.JumpHeld) return true;
        if (jumpAction.IsPressed()) return true;
        Keyboard k = Keyboard.current;
        return k != null && (k.spaceKey.isPressed || k.wKey.isPressed || k.upArrowKey.isPressed);
    }

    bool SprintHeld()
    {
        if (TouchInput.SprintHeld) return true;
        if (sprintAction.IsPressed()) return true;
        Keyboard k = Keyboard.current;
        return k != null && k.leftShiftKey.isPressed;
    }

    /// <summary>
    /// Clearing the buffer and coyote timestamps stops one press or one ground window from firing a
    /// second jump in later frames.
    /// </summary>
    void ConsumeJump()
    {
        jumpedThisFrame = true;
        GameAudio.Jump();
        lastJumpPressedTime = -10f;
        lastGroundedTime = -10f;
        if (animator != null) animator.SetTrigger(JumpHash);
    }

    int TouchingWall()
    {
        // Reach is 0.15 beyond the capsule radius.
        float checkDist = controller.radius + 0.15f;

        // Only environment geometry counts; player and enemy bodies are excluded.
        int mask = EnvironmentMask;
        Vector3 origin = transform.position + controller.center;
        // Example: height 2 and radius 0.5 give spacing 0.5, so the shoulder probe sits 0.4 above
        // the capsule center; the minimum of 0.1 keeps probes apart on squat capsules.
        float spacing = Mathf.Max(0.1f, controller.height * 0.5f - controller.radius);
        Vector3[] probes = {
            transform.position + Vector3.up * 0.15f,    // waist
            origin,                                     // trunk
            origin + Vector3.up * spacing * 0.8f        // shoulder
        };

        bool right = false, left = false;
        bool rightJumpOnly = false, leftJumpOnly = false;

        // Three heights let a ledge or low block count as wall at the waist, trunk or shoulder.
        foreach (Vector3 probe in probes)
        {
            // Unclimbable colliders are skipped as if absent; the first qualifying hit on a side
            // settles that side and its jump-only flag.
            if (!right && Physics.Raycast(probe, Vector3.right, out RaycastHit h, checkDist, mask, QueryTriggerInteraction.Ignore)
                && h.collider.GetComponent<Unclimbable>() == null)
            {
                right = true;
                rightJumpOnly = h.collider.GetComponent<JumpOnlyWall>() != null;
            }
            if (!left && Physics.Raycast(probe, Vector3.left, out h, checkDist, mask, QueryTriggerInteraction.Ignore)
                && h.collider.GetComponent<Unclimbable>() == null)
            {
                left = true;
                leftJumpOnly = h.collider.GetComponent<JumpOnlyWall>() != null;
            }
        }

        // When walls are on both sides, the right wall wins and its jump-only flag is the one
        // kept.
        wallIsJumpOnly = false;
        if (right)
        {
            wallIsJumpOnly = rightJumpOnly;
            return 1;
        }
        if (left)
        {
            wallIsJumpOnly = leftJumpOnly;
            return -1;
        }
        return 0;
    }


    /// <summary>
    /// The enemy he is standing on, if any. The CharacterController "isGrounded"
    /// sweep is unreliable over a capsule, so this checks the enemy layer
    /// directly: a body just under his feet, no more than ~35cm below.
    /// </summary>
    Collider EnemyUnderfoot()
    {
        if (enemyLayer < 0) enemyLayer = LayerMask.NameToLayer("Enemy");
        if (enemyLayer < 0) return null;
        // Bottom of the capsule in world space, from its center and half height.
        Vector3 feet = transform.position + controller.center + Vector3.down * (controller.height * 0.5f);
        // The sphere sits 0.06 below the feet and is slightly narrower than the capsule, so
        // enemies beside him are less likely to count.
        Collider[] hits = Physics.OverlapSphere(feet + Vector3.down * 0.06f,
            controller.radius * 0.95f, 1 << enemyLayer, QueryTriggerInteraction.Ignore);
        // The first enemy found is returned; an enemy whose top reaches more than 0.35 above his
        // feet is beside him, not under him, and is skipped.
        foreach (Collider h in hits)
        {
            // Top of the body is near enough to his feet that he can be said to be on it.
            if (h.bounds.max.y <= feet.y + 0.35f) return h;
        }
        return null;
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Called by the controller during Move for each contact; other layers are ignored.
        if (enemyLayer < 0) enemyLayer = LayerMask.NameToLayer("Enemy");
        if (hit.gameObject.layer != enemyLayer) return;

        // Only landing on top of an enemy gets the shove; a sideways bump does not.
        if (hit.normal.y < 0.5f) return;

        // Side is measured from the enemy's transform position, not its bounds, and a tie shoves
        // to +x.
        float side = transform.position.x - hit.collider.transform.position.x;
        slideOffVelocity = (side >= 0f ? 1f : -1f) * enemySlideOff;
        // A 0.2 s shove, shorter than the 0.35 s the underfoot check uses.
        slideOffUntil = TimeSlow.PlayerTime + 0.2f;
    }

    bool DashPressedThisFrame()
    {
        if (TouchInput.ConsumeDashPress()) return true;
        if (dashAction.WasPressedThisFrame()) return true;
        Keyboard k = Keyboard.current;
        return k != null && (k.lKey.wasPressedThisFrame || k.leftCtrlKey.wasPressedThisFrame);
    }

    bool CanDash()
    {
        // Blocked while locked, stunned, dead, swinging or already dashing.
        if (MovementLocked || IsSwinging || IsDashing) return false;
        if (TimeSlow.PlayerTime - lastDashTime < dashCooldown) return false;
        return IsGrounded || airDashesLeft > 0;
    }

    void BeginDash(float input)
    {
        // With no input he dashes the way he faces.
        dashDir = input != 0f ? (input > 0f ? 1 : -1) : facing;
        facing = dashDir;
        IsDashing = true;
        if (animator != null) animator.SetTrigger(DashHash);
        IsWallClimbing = false;
        dashUntil = TimeSlow.PlayerTime + dashDuration;
        lastDashTime = TimeSlow.PlayerTime;
        // Clearing the wall-jump lock lets the dash take over straight after a wall jump.
        wallJumpLockUntil = -10f;

        // A grounded dash costs no air charge.
        if (!IsGrounded)
            airDashesLeft--;

        // Brief invulnerability for the length of the dash.
        if (health != null)
            health.SetInvulnerable(dashDuration + 0.05f);
        // Invulnerability lasts 0.05 s beyond the dash itself.
        if (afterimage != null)
            afterimage.SetEmitting(true);
        GameAudio.Dash();
    }

    void EndDash()
    {
        IsDashing = false;
        if (afterimage != null)
            afterimage.SetEmitting(false);
        // Dash speed is clamped to the sprint cap, so he keeps running speed but not dash speed.
        float cap = moveSpeed * sprintMultiplier;
        horizontalVelocity = Mathf.Clamp(horizontalVelocity, -cap, cap);
    }

    void AttachRope(GrapplePoint ring)
    {
        // The ring is held until ReleaseRope, and UpdateSwing reads its position every frame.
        rope = ring;
        IsSwinging = true;
        SetHanging(true);
        IsWallClimbing = false;

        Vector3 toHand = transform.position + Vector3.up * swingHandHeight - ring.transform.position;
        // If the real distance lies outside the ring's limits, the first UpdateSwing moves him
        // onto the clamped length.
        ropeLength = Mathf.Clamp(toHand.magnitude, ring.minRopeLength, ring.maxRopeLength);
        // Atan2(x, -y) gives 0 straight below; a hand offset of (1, -1) gives π/4.
        swingAngle = Mathf.Atan2(toHand.x, -toHand.y);
        Vector3 tangent = new Vector3(Mathf.Cos(swingAngle), Mathf.Sin(swingAngle), 0f);
        // Linear velocity projected onto the swing tangent and divided by length gives angular
        // speed; for example, 5 units per second along the tangent on a 2-unit rope gives 2.5
        // rad/s.
        swingVel = Vector3.Dot(new Vector3(horizontalVelocity, verticalVelocity, 0f), tangent) / ropeLength;

        ring.Attach(transform);

        // Reaching the ring is a fresh start: air charges and the climb gauge come back.
        swingFrames = 0;
        // Grabbing a ring refills air jumps, air dashes, the climb budget and wall hops, just as
        // landing does.
        airJumpsLeft = extraAirJumps;
        airDashesLeft = airDashes;
        climbTimeRemaining = maxClimbTime;
        wallHopsLeft = maxWallHops;
        GameAudio.Land();
    }

    void UpdateSwing(float dt, float input)
    {
        Vector3 anchor = rope.transform.position;

        // Pendulum with a sideways pump. XY plane only; depth stays locked.
        float accel = -(-gravity / ropeLength) * Mathf.Sin(swingAngle) + input * swingPump / ropeLength;
        // Pendulum: -(g / L)·sin θ plus the pump; with L = 2, g = 30 and θ = 0.5 the pull is about
        // -7.2 rad/s².
        swingVel += accel * dt;
        // Example: at 60 Hz, each frame multiplies speed by exactly 0.995.
        swingVel *= Mathf.Pow(swingDamping, dt * 60f);
        swingAngle += swingVel * dt;

        // The hand lies on a circle of radius ropeLength around the anchor; the body hangs
        // swingHandHeight below it.
        Vector3 handTarget = anchor + new Vector3(Mathf.Sin(swingAngle), -Mathf.Cos(swingAngle), 0f) * ropeLength;
        Vector3 target = handTarget - Vector3.up * swingHandHeight;
        target.z = lockedZ;

        // The controller may stop short of the target, and the returned flags feed the release
        // check below.
        CollisionFlags flags = controller.Move(target - transform.position);

        // Linear velocity along the tangent is stored in the walking fields, so letting go carries
        // the swing's momentum into normal movement.
        Vector3 tangent = new Vector3(Mathf.Cos(swingAngle), Mathf.Sin(swingAngle), 0f) * (swingVel * ropeLength);
        horizontalVelocity = tangent.x;
        verticalVelocity = tangent.y;

        // Facing flips only above 0.6 units per second, so he does not jitter at the ends of the
        // arc.
        if (Mathf.Abs(tangent.x) > 0.6f)
            facing = tangent.x > 0f ? 1 : -1;
        transform.rotation = Quaternion.Slerp(transform.rotation,
            Quaternion.Euler(0f, 90f * facing, 0f), 1f - Mathf.Exp(-turnSpeed * dt));

        if (animator != null)
        {
            animator.SetFloat(SpeedHash, 0f);
            animator.SetBool(GroundedHash, false);
            animator.SetFloat(VerticalHash, verticalVelocity);
            animator.SetBool(ClimbHash, true);
        }

        swingFrames++;

        if (JumpPressedThisFrame())
        {
            ReleaseRope(true);
            return;
        }

        // Contact below or at the sides drops him, but not in the first three frames, so a grab
        // near a floor or wall does not let go at once.
        if (swingFrames > 3 && (flags & (CollisionFlags.Below | CollisionFlags.Sides)) != 0)
            ReleaseRope(false);
    }

    void ReleaseRope(bool boost)
    {
        // The ring is told first, then this side clears its reference and swing state.
        if (rope != null) rope.Detach();
        rope = null;
        IsSwinging = false;
        SetHanging(false);
        swingReleasedAt = TimeSlow.PlayerTime;
        // Cancelling coyote time stops a jump press from turning into a ground jump right after
        // letting go.
        lastGroundedTime = -10f;

        if (boost)
        {
            // Example: falling at -4 gives 0 + 3.5 = 3.5; rising at 6 gives 9.5.
            verticalVelocity = Mathf.Max(verticalVelocity, 0f) + swingReleaseBoost;
            ConsumeJump();
        }
        if (animator != null) animator.SetBool(ClimbHash, false);
    }

    /// <summary>"Go down" on keyboard (S / down) or the gamepad stick.</summary>
    public bool DownHeld()
    {
        // The keyboard is checked first, then the stick below -0.5 or the dpad.
        Keyboard k = Keyboard.current;
        if (k != null && (k.sKey.isPressed || k.downArrowKey.isPressed)) return true;
        Gamepad g = Gamepad.current;
        return g != null && (g.leftStick.ReadValue().y < -0.5f || g.dpad.down.isPressed);
    }

    /// <summary>Bounce off a boss: an upward launch, and fresh air charges to chain hits.</summary>
    public void Bounce(float upVelocity)
    {
        // Replaces vertical speed outright and cancels coyote time, so the next jump press spends
        // an air jump.
        verticalVelocity = upVelocity;
        airJumpsLeft = extraAirJumps;
        airDashesLeft = airDashes;
        lastGroundedTime = -10f;
    }

    /// <summary>
    /// Sets speed with no refill and no change to the jump timers.
    /// </summary>
    public void SetVerticalVelocity(float v) { verticalVelocity = v; }

    public void SetHanging(bool on)
    {
        // Update reads hanging to leave jump presses to the rope holding him.
        hanging = on;
        if (animator != null) animator.SetBool(HangingHash, on);
    }

    /// <summary>Plays the cheer animation.</summary>
    public void Cheer()
    {
        if (animator != null) animator.SetTrigger(CheerHash);
    }

    /// <summary>Plays the interact gesture, only while grounded and alive.</summary>
    public void PlayInteract()
    {
        if (animator != null && IsGrounded && !dead)
            animator.SetTrigger(InteractHash);
    }

    /// <summary>Plays the pick-up animation, only while grounded and alive.</summary>
    public void PlayPickUp()
    {
        if (animator != null && IsGrounded && !dead)
            animator.SetTrigger(PickUpHash);
    }

    /// <summary>Drown: freeze, tip back and sink, then go through the normal respawn.</summary>
    public void Drown(float surfaceY)
    {
        // A second call while drowning or dead is ignored.
        if (drowning || dead) return;
        StartCoroutine(DrownRoutine(surfaceY));
    }

    System.Collections.IEnumerator DrownRoutine(float surfaceY)
    {
        // The flag is set before the wait, so Drown calls during the sequence are ignored.
        drowning = true;
        if (IsSwinging) ReleaseRope(false);
        if (IsDashing) EndDash();
        horizontalVelocity = 0f;
        // Vertical speed becomes at most -1.5, so he keeps sinking and a rise is cancelled.
        verticalVelocity = Mathf.Min(verticalVelocity, -1.5f);
        LockMovement(1.4f);
        if (health != null) health.SetInvulnerable(2f);
        if (animator != null) animator.SetTrigger(DrownHash);
        GameAudio.PlayerHurt();
        // WaitForSeconds follows scaled game time, not the player clock.
        yield return new WaitForSeconds(1.15f);
        // Respawn clears drowning, so if something else respawned him during the wait this call is
        // skipped.
        if (drowning) Respawn();
    }

    public void Respawn()
    {
        // Clearing greeting state brings back the face-the-camera pose until he moves.
        drowning = false;
        greeting = true;
        if (perchedOn != null)
        {
            Physics.IgnoreCollision(controller, perchedOn, false);
            perchedOn = null;
        }
        if (deathFx != null) deathFx.End();
        if (IsSwinging) ReleaseRope(false);
        if (IsDashing) EndDash();

        // The controller is disabled while the transform is set, so it does not overwrite the new
        // position.
        controller.enabled = false;
        transform.position = spawnPosition;
        horizontalVelocity = 0f;
        verticalVelocity = 0f;
        controller.enabled = true;
        // A small downward move refreshes isGrounded at the spawn point.
        controller.Move(Vector3.down * 0.05f);
        IsGrounded = controller.isGrounded;
        // He counts as just grounded, so a jump works at once.
        lastGroundedTime = TimeSlow.PlayerTime;

        dead = false;
        stunUntil = -10f;
        movementLockUntil = -10f;
        if (health != null) health.ResetHealth();
        if (animator != null)
        {
            animator.ResetTrigger(DieHash);
            animator.ResetTrigger(HitHash);
            animator.ResetTrigger(DrownHash);
            animator.SetBool(HangingHash, false);
            // Back to the neutral locomotion pose.
            animator.Play("Locomotion", 0, 0f);
        }
        idleTime = 0f;
        nextFidget = fidgetAfter;
    }

    /// <summary>Let a victory camera face him without turning him away from everything else.</summary>
    public void FaceCamera(bool on) { faceCamera = on; }

    /// <summary>Stop him just long enough for a view change or a triumph to read.</summary>
    public void LockMovement(float seconds)
    {
        // Max keeps the longer lock: a 0.5 s call during a 2 s lock does not shorten it.
        movementLockUntil = Mathf.Max(movementLockUntil, TimeSlow.PlayerTime + seconds);
        horizontalVelocity = 0f;
    }

    public void ApplyMoveScale(float scale, float seconds)
    {
        // The new scale applies at once, while the end time only ever moves later.
        moveScale = Mathf.Clamp01(scale);
        // Example: scale 0.5 for 1 s, then scale 0.8 for 0.2 s gives 0.8 for the rest of the first
        // second.
        moveScaleUntil = Mathf.Max(moveScaleUntil, TimeSlow.PlayerTime + seconds);
    }

    /// <summary>Push him away from a hit and take over the controls for a beat.</summary>
    public void Knockback(Vector2 velocity, float stunSeconds)
    {
        // Both speeds are replaced, and the stun keeps Update from steering them away.
        horizontalVelocity = velocity.x;
        verticalVelocity = velocity.y;
        // Like the lock, the stun end only moves later.
        stunUntil = Mathf.Max(stunUntil, TimeSlow.PlayerTime + stunSeconds);
    }

    void OnDamaged(float amount, Vector3 source)
    {
        // Stored before the dead check, so OnDied can read the latest hit position.
        lastHitSource = source;
        if (dead) return;

        // A source level with him or to his left gives side 1, a push to +x; facing -side turns
        // him toward the hit.
        int side = source.x <= transform.position.x ? 1 : -1;
        facing = -side;
        Knockback(new Vector2(hurtKnockback.x * side, hurtKnockback.y), hurtStunTime);
        if (animator != null) animator.SetTrigger(HitHash);
        GameAudio.PlayerHurt();
    }

    void OnDied()
    {
        dead = true;
        deathTime = TimeSlow.PlayerTime;
        if (IsSwinging) ReleaseRope(false);
        if (IsDashing) EndDash();

        // Thrown back along the blow: away from it horizontally, and up.
        int side = lastHitSource.x <= transform.position.x ? 1 : -1;
        facing = -side;
        // Example: a hit from the left gives horizontal 4.5 and vertical 5.5, facing -1.
        horizontalVelocity = side * deathLaunch.x;
        verticalVelocity = deathLaunch.y;
        if (animator != null)
        {
            // Random.Range with integers excludes the upper bound, so the index is 0 or 1.
            animator.SetInteger(DeathIndexHash, Random.Range(0, 2));
            animator.SetTrigger(DieHash);
        }
        if (deathFx != null) deathFx.Begin(lastHitSource);

        GameAudio.PlayerDeath();
    }

    public void SetSpawnPoint(Vector3 position)
    {
        // Only the stored position changes; depth and the current position are left alone.
        spawnPosition = position;
    }

    /// <summary>Move him there, stopped, and make it his new spawn point.</summary>
    public void WarpTo(Vector3 position)
    {
        // Dash and swing are ended first, so neither keeps driving him after the warp.
        if (IsDashing) EndDash();
        if (IsSwinging) ReleaseRope(false);

        controller.enabled = false;
        transform.position = position;
        controller.enabled = true;
        horizontalVelocity = 0f;
        verticalVelocity = 0f;
        // Depth is taken from the target too, so later moves pin him to the new plane.
        lockedZ = position.z;
        spawnPosition = position;
        IsGrounded = controller.isGrounded;
        lastGroundedTime = TimeSlow.PlayerTime;
    }
}
