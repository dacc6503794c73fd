/*
 * Central point for creating and removing game objects. Every Spawn method except SpawnWave goes
 * through Instantiate, which reuses a queued instance of the same prefab when that prefab allows
 * pooling and otherwise makes a fresh clone. Destroy either puts an instance back in its prefab's
 * queue or destroys it. Pools are keyed by prefab, and each fresh clone stores its prefab in
 * PoolPrototype so Destroy can find the right queue. All Spawn methods but SpawnGunAttachment add
 * the instance to a per-kind list and subscribe to its LifetimeEvents, whose destroy-or-pooled
 * event removes it from that list again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Everything is instantiated and destroyed here.
/// </summary>
internal static class ObjectManager
{
    /// <summary>
    /// These lists hold live instances for each kind. Each entry is added by its Spawn method and
    /// removed by the matching handler when the instance's LifetimeEvents reports it destroyed or
    /// pooled.
    /// </summary>
    private static List<Projectile> projectiles = new List<Projectile>();
    private static List<Discharge> discharges = new List<Discharge>();
    private static List<Enemy> enemies = new List<Enemy>();
    private static List<Effect> effects = new List<Effect>();
    private static List<Wave> waves = new List<Wave>();
    private static List<Loot> loots = new List<Loot>();
    private static List<Scenery> scenery = new List<Scenery>();

    /// <summary>
    /// Idle instances per prefab. Destroy fills each queue up to 20, and Instantiate and ReducePool
    /// drain it. The key is always the prefab, never a clone.
    /// </summary>
    private static Dictionary<PoolableObject, Queue<PoolableObject>> pool = new Dictionary<PoolableObject, Queue<PoolableObject>>();
    /// <summary>
    /// Holds the Time.time of the last reuse from each prefab's queue. A prefab appears here only
    /// after its queue has been drawn from, so ReducePool ignores prefabs whose instances were
    /// never reused.
    /// </summary>
    private static Dictionary<PoolableObject, float> poolLastAccessTime = new Dictionary<PoolableObject, float>();


    /// <summary>
    /// Returns the live list itself, so callers see adds and removals as they happen.
    /// </summary>
    internal static List<Enemy> Enemies
    {
        get
        {
            return enemies;
        }
    }

    internal static List<Scenery> Scenery
    {
        get
        {
            return scenery;
        }
    }

    internal static List<Wave> Waves
    {
        get
        {
            return waves;
        }
    }


    #region pool

    /// <summary>
    /// Only empties both dictionaries and does not destroy the queued GameObjects itself. A new
    /// queue is created on the next Instantiate of each prefab.
    /// </summary>
    internal static void ClearPools()
    {
        pool.Clear();
        poolLastAccessTime.Clear();
    }

    /// <summary>
    /// Reduces each timed-out prefab's pool by at most one PoolableObject per call (prevents lag spikes).
    /// Will reduce a prefab's pool if no object has been spawned for that prefab for a second.
    /// </summary>
    internal static void ReducePool()
    {
        // Timed-out keys are collected first because the second loop writes to poolLastAccessTime,
        // which can't be changed while its keys are being enumerated.
        List<PoolableObject> prototypesWithTimeout = new List<PoolableObject>();

        foreach (PoolableObject prototype in poolLastAccessTime.Keys)
        {
            // Example: a last reuse at 10.0 s counts as timed out once Time.time passes 11.0 s.
            if (poolLastAccessTime[prototype] < Time.time - 1f)
            {
                prototypesWithTimeout.Add(prototype);
            }
        }

        foreach (PoolableObject prototypeWithTimeout in prototypesWithTimeout)
        {
            if (pool[prototypeWithTimeout].Count > 0)
            {
                PoolableObject objectToDestroy = pool[prototypeWithTimeout].Dequeue();
                UnityEngine.Object.Destroy(objectToDestroy.gameObject);
            }
            // The timestamp is reset even when the queue is already empty, so each further removal
            // waits another second; a queue of 5 idle instances empties over about 5 seconds.
            poolLastAccessTime[prototypeWithTimeout] = Time.time;
        }
    }

    internal static UnityEngine.Object Instantiate(UnityEngine.Object original)
    {
        return Instantiate(original, Vector3.zero, Quaternion.identity);
    }

    internal static UnityEngine.Object Instantiate(UnityEngine.Object original, Vector3 pos, Quaternion rot)
    {
        // This only logs a warning; the spawn still goes ahead.
        if (AppStateHolder.Instance.IsLoadingOrQuitting)
        {
            Debug.LogWarning("Spawning object (" + original.name + ") during scene load or quit. Prevent this!");
        }

        UnityEngine.Object instantiatedObject = null;

        // Only PoolableObject prefabs take part in pooling; a plain GameObject or other component
        // always gets a fresh clone below.
        if (original is PoolableObject)
        {
            PoolableObject prefab = original as PoolableObject;

            // The queue is created on the first spawn of the prefab, so a queue already exists
            // under its PoolPrototype by the time an instance of it reaches Destroy.
            if (!pool.ContainsKey(prefab))
            {
                pool[prefab] = new Queue<PoolableObject>();
            }

            if (prefab.canBePooled && pool[prefab].Count > 0)
            {
                // PrepareForReuse resets the reused instance's components and reactivates it
                // before it is moved.
                PoolableObject gameObject = pool[prefab].Dequeue();
                gameObject.PrepareForReuse();

                // Pooling leaves the transform as it was, so a reused instance could still have an
                // old parent and scale. For example, an enemy that Wave parented to itself would
                // keep following that wave without this reset.
                gameObject.transform.parent = null;
                gameObject.transform.position = pos;
                gameObject.transform.rotation = rot;
                gameObject.transform.localScale = Vector3.one;

                instantiatedObject = gameObject;
                poolLastAccessTime[prefab] = Time.time;
            }
        }

        // This branch runs when the prefab can't be pooled, its queue is empty, or it isn't a
        // PoolableObject at all.
        if (instantiatedObject == null)
        {
            instantiatedObject = UnityEngine.Object.Instantiate(original, pos, rot);
            // The clone remembers its prefab so that Destroy can return it to that prefab's queue.
            if (original is PoolableObject)
            {
                (instantiatedObject as PoolableObject).PoolPrototype = (original as PoolableObject);
            }
        }

        GameObject go;
        // For a component prefab the instance is that component, so its GameObject is reached
        // through MonoBehaviour.
        if (original is GameObject)
        {
            go = instantiatedObject as GameObject;
        }
        else
        {
            go = (instantiatedObject as MonoBehaviour).gameObject;
        }

        // Audio is removed on every spawn, whether the instance is reused or fresh, while sounds
        // are disabled.
        RemoveAudioOnSoundsDisabled(go);

        // Debug-only check that the number of colliders in the hierarchy matches the number of
        // Rigidbodies; for example, 2 colliders and 1 Rigidbody logs the error.
        if (BuildInfo.ShouldShowDebug(true) && go.GetComponentsInChildren(typeof(Collider)).Length != go.GetComponentsInChildren(typeof(Rigidbody)).Length)
        {
            Debug.LogError("URGENT WARNING: " + go.name + ", instantiated as static collider!!");
        }

        return instantiatedObject;
    }

    /// <summary>
    /// Destroy or pool an object.
    /// </summary>
    internal static void Destroy(UnityEngine.Object o)
    {
        PoolableObject pb;

        if (o is GameObject)
        {
            // A GameObject is pooled through its PoolableObject component, if it has one.
            pb = (o as GameObject).GetComponent<PoolableObject>();
        }
        else
        {
            pb = o as PoolableObject;
        }

        // The instance is pooled only when it allows it and its prefab's queue holds fewer than
        // 20; once 20 are queued, further returned instances of that prefab are destroyed.
        // PrepareForPool runs the pool cleanup before the instance is queued.
        if (pb != null && pb.canBePooled && pool[pb.PoolPrototype].Count < 20)
        {
            pb.PrepareForPool();
            pool[pb.PoolPrototype].Enqueue(pb);
        }
        else
        {
            // For a PoolableObject this destroys the whole GameObject, not just the component;
            // anything else is destroyed as passed.
            UnityEngine.Object.Destroy(pb != null ? pb.gameObject : o);
        }
    }

    /// <summary>
    /// Returns the same GameObject it was given, whether or not anything was removed.
    /// </summary>
    internal static GameObject RemoveAudioOnSoundsDisabled(GameObject gameobject)
    {
        if (!PersistentState.Instance.SoundsEnabled)
        {
            AudioSlave[] audioSlaves = gameobject.GetComponentsInChildren<AudioSlave>();
            foreach (AudioSlave audioSlave in audioSlaves)
            {
                UnityEngine.Object.Destroy(audioSlave);
            }
            AudioSource[] audioSources = gameobject.GetComponentsInChildren<AudioSource>();
            foreach (AudioSource audioSource in audioSources)
            {
                UnityEngine.Object.Destroy(audioSource);
            }
        }
        return gameobject;
    }

    #endregion

    /// <summary>
    /// Spawns a new instantiation of the passed Projectile object.
    /// </summary>
    /// <param name="prototype">The prefab of the Projectile to create.</param>
    /// <param name="pos">The position at which the new projectile is spawned.</param>
    /// <returns>The instantiated Projectile from the prefab.</returns>
    internal static Projectile SpawnProjectile(Projectile prototype, Vector3 pos)
    {
        return SpawnProjectile(prototype, pos, Quaternion.identity);
    }

    internal static Projectile SpawnProjectile(Projectile prototype, Vector3 pos, Quaternion rot)
    {
        Projectile instance = Instantiate(prototype, pos, rot) as Projectile;

        // The handler unsubscribes itself when it fires, so subscribing again on each spawn of a
        // reused instance doesn't stack handlers.
        instance.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += Projectile_OnDestroyOrPooledEvent;

        projectiles.Add(instance);

        return instance;
    }

    private static void Projectile_OnDestroyOrPooledEvent(object sender, EventArgs args)
    {
        Projectile projectile = (sender as LifetimeEvents).GetComponent<Projectile>();
        (sender as LifetimeEvents).OnDestroyOrPooledEvent -= Projectile_OnDestroyOrPooledEvent;

        projectiles.Remove(projectile);
    }

    /// <summary>
    /// Unlike the other Spawn methods, this one neither tracks the instance in a list nor
    /// subscribes to its lifetime events.
    /// </summary>
    internal static GunAttachment SpawnGunAttachment(GunAttachment prototype, Vector3 pos, Quaternion rot)
    {
        GunAttachment instance = Instantiate((prototype), pos, rot) as GunAttachment;

        return instance;
    }

    internal static Discharge SpawnDischarge(Discharge prototype, Vector3 pos, Quaternion rot)
    {
        Discharge instance = Instantiate(prototype, pos, rot) as Discharge;

        instance.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += Discharge_OnDestroyOrPooledEvent;

        discharges.Add(instance);

        return instance;
    }

    private static void Discharge_OnDestroyOrPooledEvent(object sender, EventArgs args)
    {
        Discharge discharge = (sender as LifetimeEvents).GetComponent<Discharge>();
        (sender as LifetimeEvents).OnDestroyOrPooledEvent -= Discharge_OnDestroyOrPooledEvent;

        discharges.Remove(discharge);
    }

    internal static Loot SpawnLoot(Loot prototype, Vector3 position, Quaternion rotation)
    {
        Loot instance = Instantiate(prototype, position, rotation) as Loot;

        instance.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += Loot_OnDestroyOrPooledEvent;

        instance.gameObject.SetActive(true);

        loots.Add(instance);

        return instance;
    }

    private static void Loot_OnDestroyOrPooledEvent(object sender, EventArgs args)
    {
        Loot loot = (sender as LifetimeEvents).GetComponent<Loot>();
        (sender as LifetimeEvents).OnDestroyOrPooledEvent -= Loot_OnDestroyOrPooledEvent;

        loots.Remove(loot);
    }



    internal static Scenery SpawnSceneryObject(Scenery prototype, Vector3 pos, Quaternion rot)
    {
        Scenery instance = Instantiate(prototype, pos, rot) as Scenery;

        instance.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += SceneryObject_OnDestroyOrPooledEvent;

        scenery.Add(instance);

        return instance;
    }

    private static void SceneryObject_OnDestroyOrPooledEvent(object sender, EventArgs args)
    {
        Scenery sceneryObject = (sender as LifetimeEvents).GetComponent<Scenery>();
        (sender as LifetimeEvents).OnDestroyOrPooledEvent -= SceneryObject_OnDestroyOrPooledEvent;

        scenery.Remove(sceneryObject);
    }

    internal static Enemy SpawnEnemy(Enemy prototype, Vector3 pos)
    {
        return SpawnEnemy(prototype, pos, Quaternion.identity);
    }

    internal static Enemy SpawnEnemy(Enemy prototype, Vector3 pos, Quaternion rot)
    {
        Enemy instance = Instantiate(prototype, pos, rot) as Enemy;

        instance.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += Enemy_OnDestroyOrPooledEvent;

        enemies.Add(instance);

        return instance;
    }

    private static void Enemy_OnDestroyOrPooledEvent(object sender, EventArgs args)
    {
        Enemy enemy = (sender as LifetimeEvents).GetComponent<Enemy>();
        (sender as LifetimeEvents).OnDestroyOrPooledEvent -= Enemy_OnDestroyOrPooledEvent;

        enemies.Remove(enemy);
    }

    internal static Effect SpawnEffect(Effect prototype, Vector3 pos, Quaternion rot)
    {
        Effect instance = Instantiate(prototype, pos, rot) as Effect;

        instance.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += Effect_OnDestroyOrPooledEvent;

        effects.Add(instance);

        return instance;
    }

    private static void Effect_OnDestroyOrPooledEvent(object sender, EventArgs args)
    {
        Effect effect = (sender as LifetimeEvents).GetComponent<Effect>();
        (sender as LifetimeEvents).OnDestroyOrPooledEvent -= Effect_OnDestroyOrPooledEvent;

        effects.Remove(effect);
    }


    internal static Wave SpawnWave(Vector3 pos, Quaternion rot)
    {
        // Waves are built from an empty GameObject rather than a prefab, so they never go through
        // Instantiate or the pools.
        GameObject instance = new GameObject();
        instance.transform.position = pos;
        instance.transform.rotation = rot;

        Wave wave = instance.AddComponent<Wave>();
        // LifetimeEvents is added here because there is no prefab to carry it; Wave.Awake has
        // already run by the time AddComponent returns.
        LifetimeEvents lifetime = instance.AddComponent<LifetimeEvents>();
        lifetime.OnDestroyOrPooledEvent += Wave_OnDestroyOrPooledEvent;

        waves.Add(wave);

        return wave;
    }

    private static void Wave_OnDestroyOrPooledEvent(object sender, EventArgs e)
    {
        Wave wave = (sender as LifetimeEvents).GetComponent<Wave>();
        (sender as LifetimeEvents).OnDestroyOrPooledEvent -= Wave_OnDestroyOrPooledEvent;

        waves.Remove(wave);
    }
}
