/*
 * Runs one enemy wave. Start counts the schedule entries per group, and Update spawns entries in
 * order as the wave's age reaches each entry's time, placing each enemy relative to the wave or at
 * a normalized playfield position. Each spawned enemy is tracked in its group. When an enemy is
 * destroyed or pooled, the group's counters update, and a positive-id group whose members were all
 * killed pays out a combo bonus. Once every group is empty and the schedule is spent, the wave
 * reports its end and removes itself; destroying the wave also destroys its remaining enemies.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public sealed class Wave : MonoBehaviour
{
    public WaveConfiguration configuration;
    /// <summary>
    /// Enemy level.
    /// </summary>
    internal int level;
    /// <summary>
    /// Keyed by groupId. A group stays until as many members have left as the schedule has entries
    /// for it.
    /// </summary>
    internal Dictionary<int, WaveGroup> groups;
    public int killPointsOnWaveEnd = 0;

    private float age;
    /// <summary>
    /// The age at which spawnNext runs next. It becomes PositiveInfinity once the schedule is used
    /// up, which HasMoreSpawn reads as false.
    /// </summary>
    private float ageWithNextSpawn = 0f;
    private bool destroyOnLastMemberDestroyed;

    private int schedulePos = 0;

    public class WaveGroup
    {
        internal float comboBonus = 0;
        internal int id;
        internal int count;
        /// <summary>
        /// Starts equal to count and drops only for members that leave with no hitpoints left, so
        /// it reaches 0 only when every scheduled member was killed.
        /// </summary>
        internal int killCount;
        internal List<Enemy> members = new List<Enemy>();

        public WaveGroup(int groupId)
        {
            id = groupId;
        }
    }

    internal bool HasMoreSpawn
    {
        get { return ageWithNextSpawn < float.MaxValue; }
    }

    private void Awake()
    {
        groups = new Dictionary<int, WaveGroup>();
        destroyOnLastMemberDestroyed = true;
    }

    private void Start()
    {
        age = 0f;
        if (configuration != null && configuration.spawnSchedule != null)
        {
            createGroups(configuration.spawnSchedule);
            spawnNext();
        }
    }

    private void OnDestroy()
    {
        // Cleared first so that members destroyed below can't make the wave report its end or
        // destroy itself again.
        destroyOnLastMemberDestroyed = false;

        foreach (WaveGroup group in groups.Values)
        {
            foreach (Enemy enemy in group.members)
            {
                ObjectManager.Destroy(enemy.gameObject);
            }
        }
    }

    private void Update()
    {
        age += Time.deltaTime;
        if (age >= ageWithNextSpawn)
        {
            spawnNext();
        }
    }

    private void spawnNext()
    {
        if (float.IsInfinity(ageWithNextSpawn))
        {
            return;
        }

        if (configuration == null || configuration.spawnSchedule.Length == 0)
        {
            return;
        }

        // At most one entry spawns per call, so entries with equal times spawn on consecutive
        // frames. For times 0, 0, 2: the first spawns in Start, the second on the next Update, and
        // the third once age reaches 2.
        if (configuration.spawnSchedule[schedulePos].time <= age)
        {
            spawn(configuration.spawnSchedule[schedulePos]);
            schedulePos++;
            if (schedulePos == configuration.spawnSchedule.Length)
            {
                //no more spawn => spawnNext will never be called again
                ageWithNextSpawn = float.PositiveInfinity;
                return;
            }
        }
        // When the current entry isn't due yet, this just points ageWithNextSpawn at that same
        // entry's time again.
        ageWithNextSpawn = configuration.spawnSchedule[schedulePos].time;
    }

    private void spawn(WaveConfiguration.SpawnData spawn)
    {
        Vector3 spawnPosition;
        Quaternion spawnOrientation;

        if (spawn.spawnRelative)
        {
            spawnPosition = transform.position + spawn.spawnOffset;
            spawnOrientation = transform.rotation * spawn.spawnOrientation;
        }
        else
        {
            //top left is 0,0 down is positive y axis and right is positive x axis
            //wave is always spawned at top of playfield
            Vector3 spawnOffset = new Vector3(spawn.spawnOffset.x, 1 - spawn.spawnOffset.y, spawn.spawnOffset.z);
            // The y value was flipped above so that 0 is the top. This line squeezes x into the
            // middle 70% of the playfield: 0 becomes 0.15, 0.5 stays 0.5, and 1 becomes 0.85.
            spawnOffset.x = ((spawnOffset.x - 0.5f) * 0.7f) + 0.5f;

            // The width is taken at the spawn height, and x is centered on 0: with a width of 10,
            // an x of 0.15 lands at -3.5.
            float width = LevelScreenControl.Instance.GetPlayfieldWorldWidth(spawnOffset.y * LevelScreenControl.Instance.basePlaneTopY);
            spawnPosition = new Vector3(
                    -0.5f * width + spawnOffset.x * width,
                    spawnOffset.y * LevelScreenControl.Instance.basePlaneTopY,
                    spawnOffset.z);

            spawnOrientation = spawn.spawnOrientation;
        }

        Enemy enemy = EnemyFactory.SpawnEnemy(spawn.enemy, level, gameObject, spawnPosition, spawnOrientation);

        // createGroups made an entry for every groupId in the schedule, and a group isn't removed
        // until all its scheduled members have left.
        groups[spawn.groupId].members.Add(enemy);

        if (spawn.attachSpawnToWave)
        {
            enemy.transform.parent = transform;
        }

        enemy.transform.localScale = spawn.spawnScale;

        if (spawn.movementSchedule != null)
        {
            enemy.GetComponent<MovementController>().movementSchedule = spawn.movementSchedule;
        }

        if (spawn.gun != null)
        {
            Gun[] guns = enemy.GetComponentsInChildren<Gun>();
            foreach (Gun gun in guns)
            {
                gun.configuration = spawn.gun;
            }
        }

        if (spawn.overrideKillPoints)
        {
            enemy.killPoints = spawn.overrideKillPointsWith;
        }

        // This runs in addition to ObjectManager's own handler for the same event.
        enemy.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += Enemy_OnDestroyOrPooledEvent;
    }

    private void Enemy_OnDestroyOrPooledEvent(object sender, EventArgs e)
    {
        Enemy enemy = (sender as LifetimeEvents).GetComponent<Enemy>();
        WaveGroup group = enemyDestroyed(enemy);

        // The wave ends only after the last group empties and no scheduled entry remains.
        if (destroyOnLastMemberDestroyed && groups.Count == 0 && !HasMoreSpawn)
        {
            if (GameMode.Instance != null)
            {
                GameMode.Instance.OnWaveEnded(this);
            }
            ObjectManager.Destroy(gameObject);
        }

        // Group 0 never earns a combo. The bonus is the rounded sum of MaxHitpoints over all of
        // the group's members.
        if (group != null && group.id > 0 && group.killCount == 0 && GameMode.Instance != null)
        {
            GameMode.Instance.OnComboKilled((int)Mathf.Round(group.comboBonus), enemy.transform.position);
        }
    }

    //returns the enemies group or null if an error happens
    private WaveGroup enemyDestroyed(Enemy enemy)
    {
        WaveGroup group = getGroup(enemy);
        if (group == null)
        {
            Debug.LogError("An error occured: enemy not found in wave!");
            return null;
        }
        group.members.Remove(enemy);

        //update group counts and combo bonus
        group.comboBonus += enemy.MaxHitpoints;
        group.count--;
        if (enemy.Hitpoints <= 0)
        {
            group.killCount--;
        }

        if (group.count == 0)
        {
            groups.Remove(group.id);
        }

        return group;
    }

    /// <summary>
    /// Example: group ids 1, 1, 2 give group 1 a count of 2 and group 2 a count of 1, each with a
    /// killCount equal to its count.
    /// </summary>
    private void createGroups(WaveConfiguration.SpawnData[] spawnData)
    {
        foreach (WaveConfiguration.SpawnData spawn in spawnData)
        {
            WaveGroup group = null;
            if (groups.ContainsKey(spawn.groupId))
            {
                group = groups[spawn.groupId];
            }
            else
            {
                group = new WaveGroup(spawn.groupId);
                groups.Add(spawn.groupId, group);
            }

            group.count += 1;
            group.killCount = group.count;
        }
    }

    private WaveGroup getGroup(Enemy enemy)
    {
        foreach (WaveGroup group in groups.Values)
        {
            if (group.members.Contains(enemy))
            {
                return group;
            }
        }
        return null;
    }
}
