/*
 * Chooses loot for a level from the preconfigured instances of availableLoot, which Start collects
 * and parents under lootPrototypeHolder. Kill counters, one per guard name read from each loot,
 * gate drops: OnEnemyKill raises them and queues loot whose counter reaches its threshold,
 * SelectRandomLoot serves that queue first and otherwise makes a weighted pick among loot whose
 * counter meets its requirement, and each drop resets its name's counter. Start creates the
 * counters and the queue, so it must run before either method is called.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class LevelGenerator : MonoBehaviour {
    public Loot[] availableLoot;
    internal abstract string CurrentWaveName { get; set; }
    public GameObject lootPrototypeHolder;

    private Loot[] preconfiguredLootInstances;
    protected bool spawnWaves = true;
    protected bool spawnScenery = true;
    private Dictionary<string, int> guaranteedDropCounters;
    private Queue<Loot> guaranteedDropQueue;

    protected virtual void Start() {
        List<Loot> collectLoot = new List<Loot>();
        foreach (Loot loot in availableLoot) {
            collectLoot.AddRange(loot.GetPreconfiguredInstances());
        }

        preconfiguredLootInstances = collectLoot.ToArray();

        foreach (Loot loot in preconfiguredLootInstances) {
            loot.transform.parent = lootPrototypeHolder.transform;
        }

        guaranteedDropCounters = new Dictionary<string, int>();
        guaranteedDropQueue = new Queue<Loot>();
    }

    internal virtual void SetSpawnWaves(bool enabled) {
        this.spawnWaves = enabled;
    }

    internal virtual void SetSpawnScenery(bool enabled) {
        this.spawnScenery = enabled;
    }

    internal virtual Loot SelectRandomLoot() {
        // Queued guaranteed drops come before any roll and skip the requirement check.
        if (guaranteedDropQueue.Count > 0) {
            Loot lootToReturn = guaranteedDropQueue.Dequeue();
            resetGuaranteedDropCounterForLoot(lootToReturn);
            return lootToReturn;
        }

        List<KeyValuePair<int, Loot>> availableChances = new List<KeyValuePair<int, Loot>>();
        int range = 0;
        foreach (Loot loot in preconfiguredLootInstances) {
            // Loot not yet allowed weighs nothing, so the roll below cannot loop forever on it.
            int currChance = isDropAllowedYet(loot) ? loot.GetCurrentChanceOfDrop() : 0;
            availableChances.Add(new KeyValuePair<int, Loot>(currChance, loot));
            range += currChance;
        }

        // No loot, or all of it not yet allowed or weighing zero, yields null.
        if (range == 0) {
            return null;
        }

        // Weighted pick, for example chances 2 and 3 give range 5, rolls 0-1 pick the first and
        // 2-4 the second. A pick not yet allowed rerolls; such loot weighs nothing above.
        while (true) {
            int randomNumber = Random.Range(0, range);
            foreach (KeyValuePair<int, Loot> pair in availableChances) {
                if (randomNumber < pair.Key) {
                    if (!isDropAllowedYet(pair.Value)) {
                        break;
                    }

                    // The reset applies to the guard name, so any loot sharing that name must earn
                    // its requirement again.
                    resetGuaranteedDropCounterForLoot(pair.Value);
                    return pair.Value;
                }

                randomNumber -= pair.Key;
            }
        }
    }

    internal void OnEnemyKill(Enemy enemy) {
        HashSet<string> countedGuardNames = new HashSet<string>();
        foreach (Loot loot in preconfiguredLootInstances) {
            string guardName;
            int guardReq, guardIncr;
            loot.GetCurrentGuaranteedDropCounter(out guardName, out guardReq, out guardIncr);

            // init counter
            if (!guaranteedDropCounters.ContainsKey(guardName)) {
                // Every name gets a counter at 0 on the first kill, even when this loot has no
                // increment.
                guaranteedDropCounters.Add(guardName, 0);
            }

            // increase counter
            if (guardIncr > 0) {
                // The counter keeps rising past the threshold until a drop of that loot resets it;
                // it rises once per kill, however many loot entries share its name.
                if (countedGuardNames.Add(guardName)) {
                    ++guaranteedDropCounters[guardName];
                }
                // With a threshold of 5 the fifth kill enqueues the loot; the Contains test keeps
                // it in the queue once while further kills pass before it drops.
                if (guaranteedDropCounters[guardName] >= guardIncr) {
                    if (!guaranteedDropQueue.Contains(loot)) {
                        guaranteedDropQueue.Enqueue(loot);
                    }
                }
            }
        }
    }

    private void resetGuaranteedDropCounterForLoot(Loot loot) {
        string guardName;
        int guardReq;
        int guardIncr;
        loot.GetCurrentGuaranteedDropCounter(out guardName, out guardReq, out guardIncr);
        // Before the first kill no counter exists and nothing needs resetting.
        if (guaranteedDropCounters.ContainsKey(guardName)) {
            guaranteedDropCounters[guardName] = 0;
        }
    }

    // check to see if loot can drop by reaching enough enemy kills
    private bool isDropAllowedYet(Loot loot) {
        string guardName;
        int guardReq;
        int guardIncr;
        loot.GetCurrentGuaranteedDropCounter(out guardName, out guardReq, out guardIncr);
        int currentDrops = 0;
        if (guaranteedDropCounters.ContainsKey(guardName)) {
            currentDrops = guaranteedDropCounters[guardName];
        }

        // A missing counter counts as 0, so requirement 3 with 2 kills counted returns false, and
        // a requirement of 0 or less is always met.
        if (currentDrops >= guardReq) {
            return true;
        }

        return false;
    }
}
