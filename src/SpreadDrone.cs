/*
 * Drone riding at the player's origin. Once its cooldown has passed, the Aimer child tracks the
 * selected target, and when aiming settles within burstActivationDist of the target's edge it
 * spawns a burst and deals instant damage, then disables aiming for the level's cooldown.
 */
using UnityEngine;

[RequireComponent(typeof(TargetSelector))]
public sealed class SpreadDrone : Drone
{
    public float burstActivationDist = 2.0f;
    public float[] burstCooldownTimePerLevel;
    public GameObject[] burstPrefabPerLevel;
    public float[] damagePerLevel;

    private AimForTarget aimer;
    TargetSelector targetSelector;

    private float earliestGunBurstTime;

    protected override void Start()
    {
        aimer = transform.Find("Aimer").GetComponent<AimForTarget>();

        targetSelector = GetComponent<TargetSelector>();

        this.transform.parent = Player.Instance.transform;
        transform.localPosition = Vector3.zero;

        base.Start();
    }

    void Update()
    {
        if (earliestGunBurstTime <= Time.time)
        {
            if (!aimer.enabled)
            {
                aimer.enabled = true;
            }

            if (targetSelector.target != null && !aimer.IsAdjusting)
            {
                float distance = (targetSelector.target.transform.position - transform.position).magnitude;
                Enemy enemyOnTarget = targetSelector.target.GetComponent<Enemy>();
                if (enemyOnTarget != null)
                {
                    // Measures to the enemy's edge: centre distance 2.5 with radius 0.8 gives 1.7,
                    // which fires with the default 2.0.
                    distance -= enemyOnTarget.aimTargetRadius;
                }

                if (distance < burstActivationDist)
                {
                    GameObject burst = ObjectManager.Instantiate(burstPrefabPerLevel[level], visualHolder.transform.position, visualHolder.transform.rotation) as GameObject;
                    burst.transform.parent = visualHolder.transform;

                    // Damage is credited to the player; the per-level arrays need an entry for
                    // every level the drone can reach.
                    targetSelector.target.GetComponent<DamageReceiver>().OnDamage(damagePerLevel[level], Player.Instance.gameObject, null);

                    aimer.enabled = false;
                    earliestGunBurstTime = Time.time + burstCooldownTimePerLevel[level];
                }
            }
        }
    }
}
