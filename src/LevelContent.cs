using System.Linq;
using UnityEngine;

/// <summary>
/// What a run spawns, in its plainest form: the player's three gun sets of two levels each and
/// their shots, the drone prototypes, one enemy kind with its gun and flight, the wave and the
/// scenery that the tables under Resources name (registered under their paths), one loot prefab per
/// Loot class, and blank effects. Prefabs are built under the scene's inactive prefab holder.
/// </summary>
internal sealed class LevelContent
{
    internal readonly GunSetConfiguration[] GunSets;
    internal readonly Drone[] Drones;
    internal readonly Loot[] Loots;

    private readonly Transform prefabs;

    internal LevelContent(Transform prefabs)
    {
        this.prefabs = prefabs;

        ChargeConfiguration shot = Shot("PlayerShot", 5f, 20f);
        ChargeConfiguration heavyShot = Shot("HeavyShot", 20f, 15f);
        GunSets = new[]
        {
            GunSet("Blaster", Gun("Blaster", 0.1f, shot, 0f), Gun("Blaster2", 0.1f, shot, -0.15f, 0.15f)),
            GunSet("Spread", Gun("Spread", 0.15f, shot, -0.3f, 0.3f), Gun("Spread2", 0.15f, shot, -0.4f, 0f, 0.4f)),
            GunSet("Heavy", Gun("Heavy", 0.3f, heavyShot, 0f), Gun("Heavy2", 0.2f, heavyShot, 0f))
        };

        var phoenix = SceneBuilder.Node("PhoenixDrone", prefabs).AddComponent<PhoenixDrone>();
        var spread = SceneBuilder.Node("SpreadDrone", prefabs).AddComponent<SpreadDrone>();
        spread.GetComponent<TargetSelector>().searchGroups = TargetSelector.SearchGroups.Enemies;
        SceneBuilder.Node("Aimer", spread.transform).AddComponent<AimForTarget>().targetProvider = spread.GetComponent<TargetSelector>();
        spread.burstCooldownTimePerLevel = new[] { 1f };
        spread.burstPrefabPerLevel = new[] { Effect("SpreadBurst").gameObject };
        spread.damagePerLevel = new[] { 10f };
        var rocket = SceneBuilder.Node("RocketDrone", prefabs).AddComponent<RocketDrone>();
        rocket.offsetToPlayer = new Vector3(1f, 0f, 0f);
        Drones = new Drone[] { phoenix, spread, rocket };
        foreach (Drone drone in Drones)
        {
            drone.visualPrefabsPerLevel = new GameObject[0];
            drone.visualHolder = drone.gameObject;
        }

        // One enemy kind: it flies straight down and shoots down at the player.
        GameObject enemyObject = SceneBuilder.Node("Drifter", prefabs);
        enemyObject.layer = LayerMask.NameToLayer("Enemy");
        enemyObject.AddComponent<SphereCollider>();
        enemyObject.AddComponent<ColliderControl>().objectRoot = enemyObject;
        var enemy = enemyObject.AddComponent<Enemy>();
        enemy.Hitpoints = 10f;
        enemy.GetComponent<LifetimeEvents>().visibilityReference = enemyObject.AddComponent<MeshRenderer>();
        GameObject muzzle = SceneBuilder.Node("Gun", enemyObject.transform);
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

        var rock = SceneBuilder.Node("Rock", prefabs).AddComponent<Scenery>();
        rock.gameObject.AddComponent<MeshRenderer>();
        rock.spawnRectangle = new Rect(-3f, 0f, 6f, 1f);
        Resources.Register("Scenery/" + rock.name, rock);
        Resources.Register("Scenery Background Textures/Backplane", new Texture2D(1, 1));

        var heal = LootPrefab<PowerUp_HealStructure>("PowerUp_HealStructure");
        heal.pickUpEffect = Effect("HealEffect");
        var temporaryGun = LootPrefab<PowerUp_TemporaryGun>("PowerUp_TemporaryGun");
        temporaryGun.configuration = Gun("Burst", 0.05f, shot, -0.3f, 0f, 0.3f);
        temporaryGun.guaranteedDropId = "Burst";
        // per gun-set level; the top level drops no further upgrade
        var weaponUp = LootPrefab<WeaponUp_Temporary>("WeaponUp_Temporary");
        weaponUp.chancesOfDropPerLevel = new[] { 300, 0 };
        weaponUp.minKillsBeforeDropPerLevel = new[] { 10, 0 };
        weaponUp.maxKillsBeforeDropPerLevel = new[] { 100, 0 };
        // icon ids index LevelGUI's consumable sprites, 0 being none
        var emp = LootPrefab<Consumable_Emp>("Consumable_Emp");
        emp.iconID = 1;
        emp.empEffect = Effect("EmpEffect");
        emp.enemyEffect = Effect("EmpHitEffect");
        emp.empMovement = Flight("EmpDrift", new Vector3(0f, -1f, 0f), MovementRules.HasVelocityWorld);
        var nuke = LootPrefab<Consumable_Nuke>("Consumable_Nuke");
        nuke.iconID = 2;
        nuke.effect = Effect("NukeEffect");
        var superShield = LootPrefab<Consumable_SuperShield>("Consumable_SuperShield");
        superShield.iconID = 3;
        Loots = new Loot[] { LootPrefab<PowerUp_Continue>("PowerUp_Continue"), heal, temporaryGun, weaponUp, emp, nuke, superShield };
    }

    /// <summary>
    /// A blank effect: it removes itself after its dying age.
    /// </summary>
    internal Effect Effect(string name)
    {
        return SceneBuilder.Node(name, prefabs).AddComponent<Effect>();
    }

    /// <summary>
    /// The rank-up effect with the text and animation RankUp sets.
    /// </summary>
    internal Effect RankUpEffect()
    {
        Effect effect = Effect("RankUpEffect");
        var rankUp = effect.gameObject.AddComponent<RankUp>();
        rankUp.RankText = SceneBuilder.Node("RankText", effect.transform).AddComponent<TextMesh>();
        rankUp.RankUpAnimation = new AnimationClip { name = "RankUp" };
        effect.gameObject.AddComponent<Animation>().AddClip(rankUp.RankUpAnimation, rankUp.RankUpAnimation.name);
        return effect;
    }

    /// <summary>
    /// A loot marker on the Loot layer that the player's body meets: it drifts down the playfield
    /// and goes once it has left it.
    /// </summary>
    private T LootPrefab<T>(string name) where T : Loot
    {
        GameObject loot = SceneBuilder.Node(name, prefabs);
        loot.layer = LayerMask.NameToLayer("Loot");
        loot.AddComponent<SphereCollider>();
        loot.AddComponent<ColliderControl>().objectRoot = loot;
        var drift = loot.AddComponent<MoveOverTime>();
        drift.yMinSpeed = drift.yMaxSpeed = -2f;
        loot.AddComponent<DestroyOnLeavingPlayfield>();
        var component = loot.AddComponent<T>();
        component.GetComponent<LifetimeEvents>().visibilityReference = loot.AddComponent<MeshRenderer>();
        return component;
    }

    /// <summary>
    /// A projectile flying straight ahead, with the ray it hits along.
    /// </summary>
    private ChargeConfiguration Shot(string name, float damage, float speed)
    {
        var projectile = SceneBuilder.Node(name, prefabs).AddComponent<Projectile>();
        projectile.damage = damage;
        SceneBuilder.Node("Ray", projectile.transform).AddComponent<CollisionInitiator>();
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

    /// <summary>
    /// A gun set with one gun per level and the visual its weapon-upgrade loot shows.
    /// </summary>
    private GunSetConfiguration GunSet(string name, params GunConfiguration[] gunPerLevel)
    {
        var set = ScriptableObject.CreateInstance<GunSetConfiguration>();
        set.name = name;
        set.persistenceId = name;
        set.Icon = new Texture2D(1, 1);
        set.configurationsPerLevel = gunPerLevel;
        set.temporaryUpgradeVisual = SceneBuilder.Node(name + "Upgrade", prefabs);
        set.temporaryUpgradeVisual.AddComponent<MeshRenderer>();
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
