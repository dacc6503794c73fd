using System.Linq;
using UnityEngine;

/// <summary>
/// What a run spawns, in its plainest form: the player's three gun sets and their shots, the drone
/// prototypes, one enemy kind with its gun and flight, the wave and the scenery that the tables
/// under Resources name (registered under their paths), and blank effects. Prefabs are built under
/// the scene's inactive prefab holder.
/// </summary>
internal sealed class LevelContent
{
    internal readonly GunSetConfiguration[] GunSets;
    internal readonly Drone[] Drones;

    private readonly Transform prefabs;

    internal LevelContent(Transform prefabs)
    {
        this.prefabs = prefabs;

        ChargeConfiguration shot = Shot("PlayerShot", 5f, 20f);
        GunSets = new[]
        {
            GunSet("Blaster", Gun("Blaster", 0.1f, shot, 0f)),
            GunSet("Spread", Gun("Spread", 0.15f, shot, -0.3f, 0.3f)),
            GunSet("Heavy", Gun("Heavy", 0.3f, Shot("HeavyShot", 20f, 15f), 0f))
        };

        var phoenix = Node("PhoenixDrone", prefabs).AddComponent<PhoenixDrone>();
        var spread = Node("SpreadDrone", prefabs).AddComponent<SpreadDrone>();
        spread.GetComponent<TargetSelector>().searchGroups = TargetSelector.SearchGroups.Enemies;
        Node("Aimer", spread.transform).AddComponent<AimForTarget>().targetProvider = spread.GetComponent<TargetSelector>();
        spread.burstCooldownTimePerLevel = new[] { 1f };
        spread.burstPrefabPerLevel = new[] { Effect("SpreadBurst").gameObject };
        spread.damagePerLevel = new[] { 10f };
        var rocket = Node("RocketDrone", prefabs).AddComponent<RocketDrone>();
        rocket.offsetToPlayer = new Vector3(1f, 0f, 0f);
        Drones = new Drone[] { phoenix, spread, rocket };
        foreach (Drone drone in Drones)
        {
            drone.visualPrefabsPerLevel = new GameObject[0];
            drone.visualHolder = drone.gameObject;
        }

        // One enemy kind: it flies straight down and shoots down at the player.
        GameObject enemyObject = Node("Drifter", prefabs);
        enemyObject.layer = LayerMask.NameToLayer("Enemy");
        enemyObject.AddComponent<SphereCollider>();
        enemyObject.AddComponent<ColliderControl>().objectRoot = enemyObject;
        var enemy = enemyObject.AddComponent<Enemy>();
        enemy.Hitpoints = 10f;
        enemy.GetComponent<LifetimeEvents>().visibilityReference = enemyObject.AddComponent<MeshRenderer>();
        GameObject muzzle = Node("Gun", enemyObject.transform);
        muzzle.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
        var enemyGun = muzzle.AddComponent<Gun>();
        enemyGun.configuration = Gun("DrifterGun", 1.5f, Shot("EnemyShot", 3f, 8f), 0f);
        enemyGun.hitLayers = 1 << LayerMask.NameToLayer("Player");

        var wave = ScriptableObject.CreateInstance<WaveConfiguration>();
        wave.name = "Trio";
        wave.defaultOrientation = Quaternion.identity;
        wave.waveSpawnDelay = 3f;
        MovementSchedule descend = Flight("Descend", new Vector3(0f, -3f, 0f), MovementRules.HasVelocityWorld);
        wave.spawnSchedule = new[] { 0f, 0.7f, 1.4f }.Select(time => new WaveConfiguration.SpawnData
        {
            time = time, enemy = enemy, spawnOrientation = Quaternion.identity, movementSchedule = descend
        }).ToArray();
        Resources.Register("Wave Configurations/" + wave.name, wave);

        var rock = Node("Rock", prefabs).AddComponent<Scenery>();
        rock.gameObject.AddComponent<MeshRenderer>();
        rock.spawnRectangle = new Rect(-3f, 0f, 6f, 1f);
        Resources.Register("Scenery/" + rock.name, rock);
        Resources.Register("Scenery Background Textures/Backplane", new Texture2D(1, 1));
    }

    /// <summary>
    /// A blank effect: it removes itself after its dying age.
    /// </summary>
    internal Effect Effect(string name)
    {
        return Node(name, prefabs).AddComponent<Effect>();
    }

    /// <summary>
    /// The rank-up effect with the text and animation RankUp sets.
    /// </summary>
    internal Effect RankUpEffect()
    {
        Effect effect = Effect("RankUpEffect");
        var rankUp = effect.gameObject.AddComponent<RankUp>();
        rankUp.RankText = Node("RankText", effect.transform).AddComponent<TextMesh>();
        rankUp.RankUpAnimation = new AnimationClip { name = "RankUp" };
        effect.gameObject.AddComponent<Animation>().AddClip(rankUp.RankUpAnimation, rankUp.RankUpAnimation.name);
        return effect;
    }

    /// <summary>
    /// A plain object of the world (no RectTransform), under parent.
    /// </summary>
    internal static GameObject Node(string name, Transform parent)
    {
        var node = new GameObject(name);
        node.transform.SetParent(parent, false);
        return node;
    }

    /// <summary>
    /// A projectile flying straight ahead, with the ray it hits along.
    /// </summary>
    private ChargeConfiguration Shot(string name, float damage, float speed)
    {
        var projectile = Node(name, prefabs).AddComponent<Projectile>();
        projectile.damage = damage;
        Node("Ray", projectile.transform).AddComponent<CollisionInitiator>();
        var charge = ScriptableObject.CreateInstance<ChargeConfiguration>();
        charge.name = name;
        charge.type = ChargeType.Projectile;
        charge.projectilePrototype = projectile;
        charge.movementSchedule = Flight(name, new Vector3(0f, speed, 0f), MovementRules.HasVelocityHeadOn);
        return charge;
    }

    /// <summary>
    /// Fires one charge per offset at the start of every loop.
    /// </summary>
    private static GunConfiguration Gun(string name, float loopDuration, ChargeConfiguration charge, params float[] xOffsets)
    {
        var gun = ScriptableObject.CreateInstance<GunConfiguration>();
        gun.name = name;
        gun.loopDuration = loopDuration;
        gun.fireSchedule = xOffsets.Select(x => new GunConfiguration.FireScheduleData
        {
            charge = charge, spawnOffset = new Vector3(x, 0f, 0f), spawnOrientation = Quaternion.identity
        }).ToArray();
        return gun;
    }

    private static GunSetConfiguration GunSet(string name, GunConfiguration gun)
    {
        var set = ScriptableObject.CreateInstance<GunSetConfiguration>();
        set.name = name;
        set.persistenceId = name;
        set.Icon = new Texture2D(1, 1);
        set.configurationsPerLevel = new[] { gun };
        return set;
    }

    /// <summary>
    /// One movement that lasts: a constant velocity, ahead of the heading or in the world.
    /// </summary>
    private static MovementSchedule Flight(string name, Vector3 velocity, MovementRules rules)
    {
        var schedule = ScriptableObject.CreateInstance<MovementSchedule>();
        schedule.name = name;
        schedule.startTimes = new[] { 0f };
        schedule.configurations = new[] { new MovementConfiguration { startVelocity = velocity, rules = rules } };
        return schedule;
    }
}
