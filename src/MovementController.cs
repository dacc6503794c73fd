using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A series of movement configurations with the times at which they start.
/// </summary>
[Serializable]
public sealed class MovementSchedule : ScriptableObject
{
    public float[] startTimes = { };
    public MovementConfiguration[] configurations = { };
}

/// <summary>
/// Controls the movement of any game object with the MovementBehaviour script on it.
/// This will alter the position of the given game object according to the configurable parameters of its owner Movement.
/// </summary>
[RequireComponent(typeof(MovementBehaviour))]
public sealed class MovementController : ResettableMonoBehaviour
{
    /// <summary>
    /// A movement pattern to run.
    /// </summary>
    public MovementSchedule movementSchedule;

    /// <summary>
    /// The velocity of whatever spawned or owns this game object.
    /// </summary>
    public Vector3 spawnerVelocity;

    /// <summary>
    /// An optional GameObject that receives the pitch and roll of the movement.
    /// </summary>
    public GameObject pitcherAndRoller;

    /// <summary>
    /// The current age of this ship.
    /// </summary>
    private float age = 0;
    /// <summary>
    /// The age when the next movement behaviour should occur.
    /// </summary>
    private float ageWithNextMovementBehaviour = 0;

    /// <summary>
    /// The next index in to the movement schedule to use.
    /// When the end of the schedule is reached it will be stopped where it is frozen.
    /// </summary>
    private int schedulePos = 0;

    /// <summary>
    /// XScale, YScale, ZScale, TurnSpeedScale.  Only scale values greater than 0 will be recognized.
    /// </summary>
    public Vector4 movementScale = Vector4.one;

    /// <summary>
    /// Used to override the movement controllers target z-pos via MovementBehaviour override.
    /// Used for C-Spine to preserve z-axis
    /// </summary>
    public float targetZ = float.NaN;
    public float estimateTimeToReachTargetZ = 0.2f;

    /// <summary>
    /// Renderers of the game object and its children that were disabled in Awake and get enabled again on the first Update.
    /// </summary>
    private List<Renderer> disabledRenderers;

    private MovementBehaviour movement;

    public TargetSelector targetSelector;

    /// <summary>
    /// Renderers are hidden for the first frame so the object is not seen before pitch and roll are
    /// first applied.
    /// </summary>
    private void Awake()
    {
        if (pitcherAndRoller != null)
        {
            disabledRenderers = new List<Renderer>();
            foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>())
            {
                if (renderer.enabled)
                {
                    renderer.enabled = false;
                    disabledRenderers.Add(renderer);
                }
            }
        }
    }

    public override void Start()
    {
        age = 0;
        schedulePos = 0;
        movement = GetComponent<MovementBehaviour>();

        if (movementSchedule != null)
        {
            configureMovementBehaviour();
        }
        if (targetSelector != null)
        {
            targetSelector.OnTargetChanged += targetSelector_OnTargetChanged;
        }
    }

    public override void OnPooled()
    {
        if ((targetSelector != null))
        {
            targetSelector.OnTargetChanged -= targetSelector_OnTargetChanged;
        }
    }

    private void Update()
    {
        age += Time.deltaTime;
        if (age >= ageWithNextMovementBehaviour)
        {
            configureMovementBehaviour();
        }

        if (pitcherAndRoller != null)
        {
            // Applied every frame because the pitch and roll from MovementBehaviour are in
            // radians.
            pitcherAndRoller.transform.localRotation = Quaternion.Euler(movement.pitch * Mathf.Rad2Deg, movement.roll * Mathf.Rad2Deg, 0);
        }
        if (disabledRenderers != null)
        {
            foreach (Renderer renderer in disabledRenderers)
            {
                renderer.enabled = true;
            }
            disabledRenderers = null;
        }
    }

    /// <summary>
    /// Preferred method for giving a movement schedule new instructions.
    /// NOTE: When altering the schedule of this object you must use this method. The alternative is to set age = 0; schedulePos = 0; ageWithNextMovementBehaviour = 0; then set movementSchedule = schedule;.
    /// </summary>
    internal void SetMovementSchedule(MovementSchedule schedule)
    {
        if (schedule != null)
        {
            age = 0;
            ageWithNextMovementBehaviour = 0;
            schedulePos = 0;
            movementSchedule = schedule;
            configureMovementBehaviour();
        }
    }

    /// <summary>
    /// Loads movement configuration into the movements controlled by this controller.
    /// </summary>
    private bool configureMovementBehaviour()
    {
        movement.targetZ = targetZ;
        movement.estimateTimeToReachTargetZ = estimateTimeToReachTargetZ;
        // Infinity means the schedule has ended; targetZ is still pushed to the movement above.
        if (float.IsInfinity(ageWithNextMovementBehaviour))
        {
            return false;
        }

        if (movementSchedule == null || movementSchedule.startTimes.Length == 0)
        {
            return false;
        }

        // Loads at most one config per call; if several start times have passed, the following
        // ones load on later frames.
        if (movementSchedule.startTimes[schedulePos] <= age)
        {
            MovementConfiguration nextConfig = null;
            float timeToNextConfig = float.PositiveInfinity;
            if (movementSchedule.startTimes.Length > schedulePos + 1)
            {
                nextConfig = movementSchedule.configurations[schedulePos + 1];
                timeToNextConfig = movementSchedule.startTimes[schedulePos + 1] - movementSchedule.startTimes[schedulePos];
            }
            // The start time is moved back by how late this config is loaded, so a late frame
            // still follows the scheduled path.
            movement.LoadConfiguration(Time.time - (age - movementSchedule.startTimes[schedulePos]), 
                                                                movementSchedule.configurations[schedulePos], spawnerVelocity, movementScale, 
                                                                timeToNextConfig, nextConfig);
            schedulePos++;
            // After the last entry the controller stops checking, and the final config runs
            // without end.
            if (schedulePos == movementSchedule.startTimes.Length)
            {
                ageWithNextMovementBehaviour = float.PositiveInfinity;
                return true;
            }
        }

        // Also reached when the current entry is not due yet, so the check runs again at its start
        // time.
        ageWithNextMovementBehaviour = movementSchedule.startTimes[schedulePos];
        return true;
    }

    private void targetSelector_OnTargetChanged(object sender, EventArgs e)
    {
        movement.targetToAimFor = targetSelector.target;
    }

    public override void ResetBehaviour()
    {
        // Together with Start this restarts the schedule from its first entry when the object is
        // reused.
        age = 0;
        schedulePos = 0;
        ageWithNextMovementBehaviour = 0;
    }
}
