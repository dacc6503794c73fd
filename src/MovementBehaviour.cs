/*
 * Drives an object's position and z heading from a segment base (start time, position, heading,
 * velocity and thrust) and a constant turn rate, recomputing x and y each frame in closed form
 * rather than stepping them. Z is stepped separately toward an optional target. LoadConfiguration,
 * which MovementController calls at each scheduled start time, builds a new base from a
 * MovementConfiguration, its initializer flags and per-axis scales. The aim and wander pilots run
 * on their own tick intervals inside Update and change turn speed or start velocity only after
 * setNewMovementBase has moved the base to the current state, so the path stays continuous. Update
 * also derives roll and pitch, which MovementController applies to a separate object.
 */
using UnityEngine;

/// <summary>
/// Serialized movement segment. Its turn speed is in radians per second, because calculateMovement
/// converts it with Rad2Deg after LoadConfiguration scales it by the w component of the scales.
/// </summary>
[System.Serializable]
public sealed class MovementConfiguration
{
    public Vector3 startVelocity;
    public Vector3 thrust;
    public float turnSpeed;
    public MovementRules rules;
    public MovementConfigurationInitializers initializers;

    /// <summary>
    /// Member-by-member copy. LoadConfiguration clones before applying initializers, so the thrust
    /// and start velocity it rewrites do not change the configuration shared through the schedule.
    /// </summary>
    internal MovementConfiguration Clone()
    {
        return new MovementConfiguration() {
            initializers = initializers,
            rules = rules,
            startVelocity = startVelocity,
            thrust = thrust,
            turnSpeed = turnSpeed
        };
    }
}

/// <summary>
/// Controls how an object moves through its lifetime.
/// For example this could make an object zigzag across the screen firing homing shots at the player along the way.
/// This could also allow the object to fly in a circle.
/// </summary>
public sealed class MovementBehaviour : ResettableMonoBehaviour
{
    /// <summary>
    /// Seconds between runs of the aim pilot, so it runs at most fifty times a second. The same
    /// value is also the cut-off below which an aim turn speed is dropped to zero.
    /// </summary>
    private const float AimPilotTickInterval = 0.02f;
    /// <summary>
    /// Seconds between checks of the wander pilot, so it runs at most twenty times a second.
    /// </summary>
    private const float WanderToReachableLocTickInterval = 0.05f;

    public Vector3 startVelocity;
    public Vector3 thrust;
    /// <summary>
    /// Radians per second. Positive values raise the heading, which calculateMovement keeps in
    /// degrees.
    /// </summary>
    public float turnSpeed;
    internal MovementRules rules;

    /// <summary>
    /// Written by calculateMovement for x and y. Its z is set by the z pilot and by the overshoot
    /// clamp in Update.
    /// </summary>
    public Vector3 velocity;

    /// <summary>
    /// Degrees about z, recomputed from startHeading and turnSpeed on each step and written to the
    /// rotation.
    /// </summary>
    public float heading;

    /// <summary>
    /// Measured in radians to simplify calculations.
    /// </summary>
    internal float roll;
    /// <summary>
    /// Radians, derived in Update from how steeply velocity climbs.
    /// </summary>
    internal float pitch;

    /// <summary>
    /// When not null and TurnHeadToTarget is enabled, the movement controller will turn the game object to always face the target
    /// </summary>
    public GameObject targetToAimFor;

    /// <summary>
    /// The mode to use when setting the roll of this object.
    /// </summary>
    public MovementBehaviorRollMode rollMode;

    /// <summary>
    /// The maximum rotation in degrees per second to use when turning to face the target.
    /// </summary>
    public float maxAimRotationPerSec = 180f;
    /// <summary>
    /// The magnitude of the x velocity that should be used when this object has to move to get back in to the playfieldbounds to do it's AI.
    /// </summary>
    public float wanderToReachableLocSpeed = 1f;

    /// <summary>
    /// Time.time of the last pilot runs, compared against the tick intervals in Update.
    /// </summary>
    private float lastAimPilotTime = 0f;
    private float lastWanderToReachableLocTime = 0f;
    /// <summary>
    /// True while the wander pilot is overriding startVel.x; preWanderToReachableLocStartVel holds
    /// the value to restore afterwards.
    /// </summary>
    private bool wanderingToReachableLoc = false;
    private Vector3 preWanderToReachableLocStartVel;

    /// <summary>
    /// Captured in Start and restored by ResetBehaviour.
    /// </summary>
    private float initialHeading;

    private Vector3 initialVelocity;
    private GameObject initialTargetToAimFor;
    private float rollVel;

    /// <summary>
    /// Segment base, rewritten by LoadConfiguration and setNewMovementBase. startThrust is in the
    /// frame of startHeading. startVel is in that frame in no-drift mode and in world space
    /// otherwise.
    /// </summary>
    private float startTime;

    private float startHeading;
    private Vector3 startThrust;
    private Vector3 startVel;
    private Vector3 startPos;
    /// <summary>
    /// False until the first LoadConfiguration and again after ResetBehaviour. While it is false,
    /// calculateMovement does nothing.
    /// </summary>
    private bool configLoaded;

    /// <summary>
    /// On startup of the new movement configuration, will this game object remain facing in its original direction, even if the movement is off to the side?
    /// </summary>
    private bool isNoDriftMode = false;

    /// <summary>
    /// The turn speed given by requester, in case a MovementConfiguration does not specify one
    /// </summary>
    private float followingTurnSpeed = 0f;
    /// <summary>
    /// The time at which the config after the current one starts (infinity if current is final config).
    /// Used with followingTurnSpeed to determine how to roll into the next configuration.
    /// </summary>
    private float followingConfigTime = float.PositiveInfinity;

    /// <summary>
    /// NaN turns the z pilot off; any other value makes z move toward it.
    /// </summary>
    internal float targetZ = float.NaN;
    /// <summary>
    /// Seconds within which the z pilot tries to close the remaining z distance.
    /// </summary>
    internal float estimateTimeToReachTargetZ = 0.2f;
    /// <summary>
    /// This frame's z displacement, consumed and cleared by the next calculateMovement.
    /// </summary>
    private float zStep;

    /// <summary>
    /// Keeps the inspector start velocity, the start heading and the initial target so
    /// ResetBehaviour can restore them.
    /// </summary>
    public override void Start()
    {
        initialVelocity = startVelocity;
        velocity = startVelocity;
        initialHeading = heading = transform.rotation.eulerAngles.z;
        initialTargetToAimFor = targetToAimFor;
    }

    public override void OnPooled()
    {
        // Nothing to do.
    }

    //AI driven pilot

    private void Update()
    {
        // The pilots run before the movement step, so stepTime below is measured from any base
        // they set in this frame.
        if ((rules & MovementRules.TurnHeadToTarget) != 0)
        {
            if (Time.time - lastAimPilotTime >= AimPilotTickInterval)
            {
                lastAimPilotTime = Time.time;
                configureAimForTargetPilot();
            }
        }

        if((rules & MovementRules.WanderToReachableLocation) != 0)
        {
            if(Time.time - lastWanderToReachableLocTime >= WanderToReachableLocTickInterval)
            {
                lastWanderToReachableLocTime = Time.time;
                configureWanderToReachableLocPilot();
            }
        }

        float stepTime = Time.time - startTime;
        
        // If this frame's z step would cross targetZ, shrink velocity.z so the step lands exactly
        // on it. For example, z 0.95, target 1, velocity.z 2.5 and a 0.033 s frame would step
        // 0.0825 and cross, so velocity.z becomes 0.05 / 0.033, about 1.52.
        if(!float.IsNaN(targetZ))
        {
            float zPosDelta = targetZ - transform.position.z;
            float thisFrameZVelDelta = velocity.z * Time.deltaTime;
            if(Mathf.Sign(targetZ-transform.position.z) != Mathf.Sign(targetZ-(transform.position.z+thisFrameZVelDelta)))
            {
                velocity.z = zPosDelta / Time.deltaTime;
            }
        }

        zStep = velocity.z * Time.deltaTime;
        calculateMovement(stepTime);

        // With targetZ NaN this comparison is false, so z velocity is left alone when no target is
        // set.
        if(Mathf.Abs(targetZ-transform.position.z) < 0.01f)
        {
            velocity.z = 0;
        }

        // In the last 0.4 s before the next scheduled configuration, roll eases toward the negated
        // mean of the current and next turn speeds instead of the negated current one. For turn
        // speeds 1 and -1 that target is 0, so the object levels out before the turn reverses.
        // SmoothDamp uses half that window, 0.2 s, as its smoothing time.
        float rollTimeRemainder = 0.4f;
        float timeUntilNextConfig = followingConfigTime - Time.time;

        if (rollMode == MovementBehaviorRollMode.ByTurnSpeed)
        {
            if (!float.IsPositiveInfinity(followingConfigTime) && timeUntilNextConfig < rollTimeRemainder)
            {
                float rollStop = -(followingTurnSpeed + turnSpeed) / 2f;
                roll = Mathf.SmoothDamp(roll, rollStop, ref rollVel, rollTimeRemainder * 0.5f);
            }
            else
            {
                roll = Mathf.SmoothDamp(roll, -turnSpeed, ref rollVel, rollTimeRemainder * 0.5f);
            }
        }

        // Pitch is the negated angle of velocity above the xy plane: velocity (0, 3, 4) gives
        // -asin(0.8), about -0.93 rad. Near-zero speeds get 0 so nothing is divided by zero.
        if (velocity.magnitude > 0.001f)
        {
            pitch = -Mathf.Asin(velocity.z / velocity.magnitude);
        }
        else
        {
            pitch = 0f;
        }
    }

    /// <summary>
    /// The z pilot runs in FixedUpdate, so velocity.z is retargeted at the physics rate while
    /// Update applies it every frame.
    /// </summary>
    private void FixedUpdate()
    {
        configureTargetZPilot();
    }

    /// <summary>
    /// Switches between normal movement and a drift back toward x = 0 whenever the object is
    /// outside 45% of the playfield width. Each switch rebases first, so the change to startVel
    /// takes effect from the current position and time.
    /// </summary>
    private void configureWanderToReachableLocPilot()
    {
        if(isAtReachableXPosition())
        {
            // Definitely at reachable pos
            if(wanderingToReachableLoc)
            {
                setNewMovementBase();
                startVel = preWanderToReachableLocStartVel;
                wanderingToReachableLoc = false;
            }
        }
        else
        {
            // Definitely NOT at reachable pos
            if(!wanderingToReachableLoc)
            {
                // At this point we go from NOT wandering to wandering.
                setNewMovementBase();
                preWanderToReachableLocStartVel = startVel;
                // Moves toward x = 0 at wanderToReachableLocSpeed; at x = 3, the sign of -3 gives
                // -1.
                startVel = new Vector3(Mathf.Sign(-transform.position.x) * wanderToReachableLocSpeed, startVel.y, startVel.z);
                wanderingToReachableLoc = true;
            }
        }
    }

    /// <summary>
    /// Reachable means |x| is under 45% of the playfield width at this y and z; with a width of 20,
    /// |x| must be below 9.
    /// </summary>
    private bool isAtReachableXPosition()
    {
        return (Mathf.Abs(transform.position.x) < LevelScreenControl.Instance.GetPlayfieldWorldWidth(transform.position.y, transform.position.z) * 0.45f);
    }

    private void configureAimForTargetPilot()
    {
        // With no target, any ongoing turn is stopped, rebasing first so the heading reached so
        // far is kept.
        if (targetToAimFor == null)
        { //No target
            if (Mathf.Abs(turnSpeed) > 0.01f)
            {
                setNewMovementBase();
                turnSpeed = 0;
            }
            return;
        }

        Vector3 targetPos = targetToAimFor.transform.position;

        // Leads a moving target by its velocity scaled by (1 - dot) and a fifth of this object's
        // speed. Heading straight at the target (dot 1) adds no lead. At speed 5 and dot 0, a
        // target moving at (2, 0, 0) is aimed for 2 units ahead.
        MovementBehaviour targetMovement = targetToAimFor.GetComponent<MovementBehaviour>();
        if (targetMovement != null)
        {
            //Add the target's velocity to the target pos so we aim ahead of the target.

            float dot = 0f;
            if (velocity.sqrMagnitude > 0.001f)
            {
                dot = Vector3.Dot(velocity.normalized, (targetPos - transform.position).normalized);
            }
            targetPos += (1f - dot) * targetMovement.velocity * (velocity.magnitude * 0.2f);
        }

        float angleTowardsTarget = Vector3.Angle(transform.forward, targetPos - transform.position);
        Vector3 deltaPos = targetPos - transform.position;
        // angleOnSide is the z angle the pilot turns toward: 0 when the target lies straight
        // below, 90 when it is level to the right, 180 when straight above, and the mirrored
        // negative values when it is to the left.
        float angleOnSide = 90f + Mathf.Asin(deltaPos.y / deltaPos.magnitude) * Mathf.Rad2Deg;
        if (deltaPos.x < 0)
        {
            angleOnSide = -angleOnSide;
        }

        // Draws a cross at the aim point in the scene view.
        Debug.DrawLine(targetPos - new Vector3(0, 1f), targetPos + new Vector3(0, 1f));
        Debug.DrawLine(targetPos - new Vector3(1f, 0f), targetPos + new Vector3(1f, 0f));
        // The turn is only updated when forward is more than 1 degree off the aim point.
        if (Mathf.Abs(angleTowardsTarget) > 1)
        {
            setNewMovementBase();

            // DeltaAngle gives the shortest signed turn, between -180 and 180 degrees.
            float angleToRotateByThisFrame = Mathf.DeltaAngle(transform.rotation.eulerAngles.z, angleOnSide);

            float updateSign = Mathf.Sign(angleToRotateByThisFrame);
            float updateAbs = Mathf.Abs(angleToRotateByThisFrame);

            // A remainder smaller than one tick at the maximum rate (180 * 0.02 = 3.6 degrees by
            // default) is turned so it completes in one tick: 2 degrees gives 100 degrees per
            // second, about 1.75 rad/s. Rates under 0.02 rad/s are dropped to zero.
            if (updateAbs < (maxAimRotationPerSec * AimPilotTickInterval))
            {
                turnSpeed = updateAbs / AimPilotTickInterval * updateSign * Mathf.Deg2Rad;

                if (Mathf.Abs(turnSpeed) < AimPilotTickInterval)
                {
                    turnSpeed = 0;
                }
            }
            else
            {
                // Otherwise the turn runs at maxAimRotationPerSec, which is pi rad/s at the
                // default of 180.
                turnSpeed = (maxAimRotationPerSec * updateSign) * Mathf.Deg2Rad;
            }
        }
    }

    /// <summary>
    /// Sets velocity.z to close the remaining z gap within estimateTimeToReachTargetZ, but never
    /// slower than 0.5 units per that time. With the default 0.2 s, a gap of 0.2 gives 2.5 units
    /// per second and a gap of 2 gives 10.
    /// </summary>
    private void configureTargetZPilot()
    {
        if(float.IsNaN(targetZ))
        {
            return;
        }

        float zPosDelta = targetZ - transform.position.z;
        if (Mathf.Abs(zPosDelta) < 0.01f)
        {
            velocity.z = 0;
            return;
        }
        
        velocity.z = ((zPosDelta < 0f 
                        ? Mathf.Min(zPosDelta, -0.5f) : Mathf.Max(zPosDelta, 0.5f))/estimateTimeToReachTargetZ);
    }

    /// <summary>
    /// Places the object at time t into the segment. Heading grows linearly with turnSpeed, and the
    /// x and y offset from startPos is the integral of a velocity whose thrust turns with the
    /// heading. Every turning formula divides by turnSpeed or its square, so a zero turn speed
    /// takes its own branch.
    /// </summary>
    private void calculateMovement(float t)
    {
        if (!configLoaded)
        {
            return;
        }

        heading = startHeading + turnSpeed * t * Mathf.Rad2Deg;
        float sinStart = Mathf.Sin(startHeading * Mathf.Deg2Rad);
        float cosStart = Mathf.Cos(startHeading * Mathf.Deg2Rad);
        float sinHeading = Mathf.Sin(heading * Mathf.Deg2Rad);
        float cosHeading = Mathf.Cos(heading * Mathf.Deg2Rad);
        float turnSpeedSquared = turnSpeed * turnSpeed;
        float timeSquared = t * t;

        Vector3 change;
        change = new Vector3();

        // No-drift: start velocity and thrust both lie in the object's own frame and turn with the
        // heading, so the whole motion curves.
        if (isNoDriftMode)
        {
            // thrust becomes startThrust rotated to the current heading; setNewMovementBase later
            // rotates it back into the base frame.
            thrust = new Vector3(
                (cosHeading * startThrust.x) + (-sinHeading * startThrust.y),
                              (sinHeading * startThrust.x) + (cosHeading * startThrust.y),
                              startThrust.z);
            if (turnSpeed == 0)
            {
                velocity.x = (startVel.x + startThrust.x * t) * cosStart - (startVel.y + startThrust.y * t) * sinStart;
                velocity.y = (startVel.y + startThrust.y * t) * cosStart + (startVel.x + startThrust.x * t) * sinStart;
            }
            else
            {
                velocity.x = (startVel.x + startThrust.x * t) * cosHeading - (startVel.y + startThrust.y * t) * sinHeading;
                velocity.y = (startVel.y + startThrust.y * t) * cosHeading + (startVel.x + startThrust.x * t) * sinHeading;
            }

            if (turnSpeed == 0)
            {
                change.x = 0.5f * t * (2 * startVel.x + startThrust.x * t) * cosStart - 0.5f * t * (2 * startVel.y + startThrust.y * t) * sinStart;
                change.y = 0.5f * t * (2 * startVel.y + startThrust.y * t) * cosStart + 0.5f * t * (2 * startVel.x + startThrust.x * t) * sinStart;
            }
            else
            {
                change.x = (-(startThrust.x + startVel.y * turnSpeed) * cosStart
                                        + (startThrust.x + (startVel.y + startThrust.y * t) * turnSpeed) * cosHeading
                                        + (startThrust.y - startVel.x * turnSpeed) * sinStart
                                        + (-startThrust.y + (startVel.x + startThrust.x * t) * turnSpeed) * sinHeading
                    ) / turnSpeedSquared;
                change.y = (
                    (-startThrust.y + startVel.x * turnSpeed) * cosStart
                    + (startThrust.y - (startVel.x + startThrust.x * t) * turnSpeed) * cosHeading
                    - (startThrust.x + startVel.y * turnSpeed) * sinStart
                    + (startThrust.x + (startVel.y + startThrust.y * t) * turnSpeed) * sinHeading
                    ) / turnSpeedSquared;
            }
        }
        else
        {
            // Drift: startVel is a fixed world vector and only thrust turns with the heading, so
            // velocity is startVel plus the integral of the rotated thrust.
            thrust = new Vector3(
                (cosHeading * startThrust.x) + (-sinHeading * startThrust.y),
                              (sinHeading * startThrust.x) + (cosHeading * startThrust.y),
                              startThrust.z);
            if (turnSpeed == 0)
            {
                velocity.x = startVel.x + startThrust.x * t * cosStart - startThrust.y * t * sinStart;
                velocity.y = startVel.y + startThrust.y * t * cosStart + startThrust.x * t * sinStart;
            }
            else
            {
                velocity.x = startVel.x + ((startThrust.y * (-cosStart + cosHeading) + startThrust.x * (-sinStart + sinHeading)) / turnSpeed);
                velocity.y = startVel.y + ((startThrust.y * (-sinStart + sinHeading) + startThrust.x * (cosStart - cosHeading)) / turnSpeed);
            }

            if (turnSpeed == 0)
            {
                change.x = (startVel.x * t) + (0.5f * startThrust.x * timeSquared * cosStart) - (0.5f * startThrust.y * timeSquared * sinStart);
                change.y = (startVel.y * t) + (0.5f * startThrust.y * timeSquared * cosStart) + (0.5f * startThrust.x * timeSquared * sinStart);
            }
            else
            {
                change.x = 
                    (
                        (startVel.x * t * turnSpeedSquared) 
                        + ((startThrust.x - startThrust.y * t * turnSpeed) * cosStart)
                        - (startThrust.x * cosHeading) - (startThrust.y * sinStart) - (startThrust.x * t * turnSpeed * sinStart) + (startThrust.y * sinHeading)
                    ) / turnSpeedSquared;
                change.y = 
                    (
                        (startVel.y * t * turnSpeedSquared) 
                        + ((startThrust.y + startThrust.x * t * turnSpeed) * cosStart) - (startThrust.y * cosHeading) + (startThrust.x * sinStart) 
                        - (startThrust.y * t * turnSpeed * sinStart) - (startThrust.x * sinHeading)
                    ) / turnSpeedSquared;
            }
        }
        // z is not part of the closed form; it is advanced once a frame from velocity.z, which the z
        // pilot drives, so calls from the pilots or a config load in the same frame add nothing.
        change.z = (transform.position - startPos).z + zStep;
        zStep = 0f;

        // Only z rotation is set here; pitch and roll are applied by MovementController to a
        // separate object.
        transform.position = startPos + change;
        transform.rotation = Quaternion.Euler(0, 0, heading);
    }

    /// <summary>
    /// Advances the motion to now, then makes the reached state the new base, so a pilot can change
    /// turnSpeed or startVel without a jump in position or heading. Velocity is stored in the frame
    /// calculateMovement expects for the current drift mode; thrust is always stored in the new
    /// base heading's frame.
    /// </summary>
    private void setNewMovementBase()
    {
        calculateMovement(Time.time - startTime);

        startTime = Time.time;
        startPos = transform.position;
        startHeading = transform.rotation.eulerAngles.z;
        startVel = isNoDriftMode ? Quaternion.Euler(0, 0, -startHeading) * velocity : velocity;
        startThrust = Quaternion.Euler(0, 0, -startHeading) * thrust;
    }

    internal void LoadConfiguration(float plannedStartTime, MovementConfiguration config, Vector3 ownerVelocityWorldSpace, Vector4 scalesLocalSpace, float timeToNextConfig, MovementConfiguration nextConfig)
    {
        // Advances the previous segment to plannedStartTime, which MovementController sets back
        // from now by how late this frame is. The new segment therefore starts where the old one
        // was at its scheduled time.
        if (configLoaded)
        {
            calculateMovement(plannedStartTime - startTime);
        }
        float cachedStartHeading = transform.rotation.eulerAngles.z;
        configLoaded = true;

        if (config.initializers != MovementConfigurationInitializers.None)
        {
            config = config.Clone();
        }

        // A thrust of minus half the current velocity cancels that velocity in two seconds:
        // velocity (4, 0, 0) gets thrust (-2, 0, 0) and stops after 2 s. The thrust is divided by
        // the scales in the object's frame, so the thrust scaling further down restores it.
        if ((config.initializers & MovementConfigurationInitializers.BreakOver2secs) != 0)
        {
            config.thrust = (-velocity * 0.5f);
            config.thrust = Quaternion.Euler(0, 0, -cachedStartHeading) * new Vector3(config.thrust.x, config.thrust.y, config.thrust.z);
            config.thrust = new Vector3(config.thrust.x / scalesLocalSpace.x, config.thrust.y / scalesLocalSpace.y, config.thrust.z / scalesLocalSpace.z);
            config.thrust = Quaternion.Euler(0, 0, cachedStartHeading) * new Vector3(config.thrust.x, config.thrust.y, config.thrust.z);
        }

        // Adds the spawner's velocity, converted into the object's frame when velocity is head-on,
        // and divided by the scales for the same reason.
        if ((config.initializers & MovementConfigurationInitializers.AddGunVelocity) != 0)
        {
            if ((config.rules & MovementRules.HasVelocityHeadOn) != 0)
            {
                Vector3 localSpaceGunVelocity = Quaternion.Inverse(transform.rotation) * ownerVelocityWorldSpace;

                config.startVelocity += new Vector3(
                    localSpaceGunVelocity.x / scalesLocalSpace.x,
                    localSpaceGunVelocity.y / scalesLocalSpace.y,
                    localSpaceGunVelocity.z / scalesLocalSpace.z);
            }
            else
            {
                config.startVelocity += new Vector3(
                    ownerVelocityWorldSpace.x / scalesLocalSpace.x,
                    ownerVelocityWorldSpace.y / scalesLocalSpace.y,
                    ownerVelocityWorldSpace.z / scalesLocalSpace.z);
            }
        }

        // Stop runs before Start, so a configuration with both flags leaves the child named
        // ThrustEffect active.
        if ((config.initializers & MovementConfigurationInitializers.StopThrusterEffect) != 0)
        {
            Transform thrust = transform.Find("ThrustEffect");
            if (thrust != null)
            {
                thrust.gameObject.SetActive(false);
            }
        }

        if ((config.initializers & MovementConfigurationInitializers.StartThrusterEffect) != 0)
        {
            Transform thrust = transform.Find("ThrustEffect");
            if (thrust != null)
            {
                thrust.gameObject.SetActive(true);
            }
        }

        // Velocity is built in the frame of the current heading: head-on values are used as given,
        // and world values are rotated into that frame. Either is then multiplied per axis by the
        // scales. With neither flag, the current velocity carries over unscaled.
        Vector3 edittedVelocity;
        if ((config.rules & (MovementRules.HasVelocityHeadOn | MovementRules.HasVelocityWorld)) != 0)
        {
            if ((config.rules & MovementRules.HasVelocityHeadOn) != 0)
            {
                edittedVelocity = new Vector3(config.startVelocity.x, config.startVelocity.y, config.startVelocity.z);
            }
            else
            {
                edittedVelocity = Quaternion.Euler(0, 0, -cachedStartHeading) * new Vector3(config.startVelocity.x, config.startVelocity.y, config.startVelocity.z);
            }
            edittedVelocity = new Vector3(edittedVelocity.x * scalesLocalSpace.x, edittedVelocity.y * scalesLocalSpace.y, edittedVelocity.z * scalesLocalSpace.z);
        }
        else
        {
            edittedVelocity = Quaternion.Euler(0, 0, -cachedStartHeading) * velocity;
        }

        // Same choice for thrust; with neither flag, the thrust from the previous segment carries
        // over.
        Vector3 edittedThrust;
        if ((config.rules & (MovementRules.HasThrustHeadOn | MovementRules.HasThrustWorld)) != 0)
        {
            if ((config.rules & MovementRules.HasThrustHeadOn) != 0)
            {
                edittedThrust = new Vector3(config.thrust.x, config.thrust.y, config.thrust.z);
            }
            else
            {
                edittedThrust = Quaternion.Euler(0, 0, -cachedStartHeading) * new Vector3(config.thrust.x, config.thrust.y, config.thrust.z);
            }
            edittedThrust = new Vector3(edittedThrust.x * scalesLocalSpace.x, edittedThrust.y * scalesLocalSpace.y, edittedThrust.z * scalesLocalSpace.z);
        }
        else
        {
            edittedThrust = Quaternion.Euler(0, 0, -cachedStartHeading) * thrust;
        }

        startTime = plannedStartTime;
        rules = config.rules;
        startPos = transform.position;
        isNoDriftMode = !((rules & MovementRules.NoDrift) == 0);

        startHeading = cachedStartHeading;
        // Drift mode wants startVel in world space, so the heading-frame velocity is rotated back;
        // no-drift keeps it in the heading frame.
        startVel = isNoDriftMode ? edittedVelocity : Quaternion.Euler(0, 0, startHeading) * edittedVelocity;
        startThrust = edittedThrust;
        turnSpeed = config.turnSpeed * scalesLocalSpace.w;

        // The next configuration's start time and scaled turn speed feed the roll blend in Update;
        // without a next configuration the blend never starts.
        if (nextConfig != null)
        {
            followingConfigTime = startTime + timeToNextConfig;
            followingTurnSpeed = nextConfig.turnSpeed * scalesLocalSpace.w;
        }
        else
        {
            followingConfigTime = float.PositiveInfinity;
            followingTurnSpeed = 0f;
        }

        // Sets z velocity for the new segment, then calculateMovement(0) writes position and
        // heading at the base point.
        configureTargetZPilot();
        calculateMovement(0);
    }

    /// <summary>
    /// Restores the values captured in Start and unloads the configuration, so calculateMovement
    /// leaves the position alone until the next LoadConfiguration. targetZ goes back to NaN.
    /// </summary>
    public override void ResetBehaviour()
    {
        transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, initialHeading);
        startTime = Time.time;
        startVelocity = initialVelocity;
        velocity = initialVelocity;
        wanderingToReachableLoc = false;
        heading = startHeading = transform.rotation.eulerAngles.z;
        targetToAimFor = initialTargetToAimFor;
        configLoaded = false;
        isNoDriftMode = false;
        followingConfigTime = float.PositiveInfinity;
        targetZ = float.NaN;
    }
}
