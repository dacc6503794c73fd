/*
 * Builds level parts from bare GameObjects and components and drives them with Engine.Step frames,
 * then tests loot rolls and a whole run inside a GameSession. Every object the tests make goes
 * through Make, which records it, and Dispose destroys those objects together with every wave
 * still listed by ObjectManager.Waves, so one test's objects and waves do not carry over into the
 * next. PlayfieldCamera supplies the LevelScreenControl that the playfield and spawner tests read.
 * The session tests wait for the start screen, then set up objects on the game's thread through
 * Call.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The level's parts on their own: the playfield camera, a wave spawner, movement, the ship's collision ray and
    /// the object manager, each built from its components and run by the engine's frames; then the loot rolls and a
    /// run in a game session.
    /// </summary>
    public sealed class LevelFindsTests : System.IDisposable
    {
        /// <summary>
        /// Every GameObject built through Make, destroyed in Dispose.
        /// </summary>
        private readonly List<GameObject> made = new List<GameObject>();

        private GameObject Make(string name, Vector3 position = default)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            made.Add(go);
            return go;
        }

        private LevelScreenControl PlayfieldCamera()
        {
            GameObject camera = Make("Camera");
            camera.AddComponent<Camera>();
            // No position is passed, so the camera sits at the world origin with default
            // orientation.
            return camera.AddComponent<LevelScreenControl>();
        }

        public void Dispose()
        {
            made.ForEach(Object.DestroyImmediate);
            // The list is copied first, so the loop still runs if destroying a wave changes
            // ObjectManager.Waves.
            new List<Wave>(ObjectManager.Waves).ForEach(wave => Object.DestroyImmediate(wave.gameObject));
        }

        [Fact]
        public void PlayfieldPositionNormalizesXByTheWidthWhereTheCameraRayMeetsTheBasePlane()
        {
            LevelScreenControl screen = PlayfieldCamera();
            var onBasePlane = new Vector3(1f, 2f, 0f);
            // A point 1.5 times as far from the camera along the same ray, so it lies deeper than
            // the base plane but on the same line of sight.
            Vector3 deeper = screen.transform.position + (onBasePlane - screen.transform.position) * 1.5f;
            // The base-plane point has x = 1, so its normalized x is 1 over the width given for 2,
            // its y. The deeper point must give the same value to four decimals.
            float x = 1f / screen.GetPlayfieldWorldWidth(2f);
            Assert.Equal(x, screen.GetPlayfieldPosition(onBasePlane).x, 4);
            Assert.Equal(x, screen.GetPlayfieldPosition(deeper).x, 4);
        }

        [Fact]
        public void PrototypeWaveSpawnsAtItsRangesHeightOnThePlayfield()
        {
            LevelScreenControl screen = PlayfieldCamera();
            var config = ScriptableObject.CreateInstance<WaveConfiguration>();
            // A zero-size range pins the spawn point to x 0.5, y 0.2.
            config.defaultPlayfieldSpawnRange = new Rect(0.5f, 0.2f, 0f, 0f);
            // With an empty schedule and a 100 s delay, this wave is the only one the two frames
            // can place.
            config.spawnSchedule = new WaveConfiguration.SpawnData[0];
            config.waveSpawnDelay = 100f;
            var generator = Make("PrototypeLevelGenerator").AddComponent<PrototypeLevelGenerator>();
            generator.availableLoot = new Loot[0];
            generator.lootPrototypeHolder = generator.gameObject;
            generator.waveSpawnList = new List<WaveConfiguration> { config };

            // Two frames give the generator time to place its first wave.
            Engine.Step(0.1f);
            Engine.Step(0.1f);
            Vector3 spawned = ObjectManager.Waves.Find(wave => wave.configuration == config).transform.position;
            // the range counts from the top, as the arcade spawner reads it
            Assert.Equal(0.8f * screen.basePlaneTopY, spawned.y, 4);
            Assert.Equal(0f, spawned.z);
        }

        [Fact]
        public void DepthAdvancesOnceAFrameWhileTheAimPilotTurns()
        {
            var movement = Make("Ship").AddComponent<MovementBehaviour>();
            // Steps once before setting up, so the configuration loads at a Time.time the engine
            // has already reached.
            Engine.Step(0.02f);
            // The target lies off to the side in x and y while targetZ asks for depth 5, so
            // turning and the depth change run in the same frames.
            movement.targetToAimFor = Make("Target", new Vector3(3f, 3f, 0f));
            movement.targetZ = 5f;
            movement.LoadConfiguration(Time.time, new MovementConfiguration { rules = MovementRules.TurnHeadToTarget },
                                       Vector3.zero, Vector4.one, float.PositiveInfinity, null);

            Engine.Step(0.02f);
            Assert.True(movement.velocity.z > 0f);
            // z equal to one frame's velocity.z times deltaTime shows depth moved exactly once in
            // that frame, not twice.
            Assert.Equal(movement.velocity.z * Time.deltaTime, movement.transform.position.z, 4);
        }

        [Fact]
        public void ReusedMovementStartsStillUnderAConfigurationWithoutVelocity()
        {
            var movement = Make("Enemy").AddComponent<MovementBehaviour>();
            Engine.Step(0.02f);
            // The first life moves down at 3 units a second in world space.
            movement.LoadConfiguration(Time.time, new MovementConfiguration { startVelocity = new Vector3(0f, -3f, 0f), rules = MovementRules.HasVelocityWorld },
                                       Vector3.zero, Vector4.one, float.PositiveInfinity, null);

            // as the pool resets it for its next life
            movement.ResetBehaviour();
            // A default configuration has no start velocity, so after the reset velocity must be
            // zero rather than the previous life's (0, -3, 0).
            movement.LoadConfiguration(Time.time, new MovementConfiguration(), Vector3.zero, Vector4.one, float.PositiveInfinity, null);
            Assert.Equal(Vector3.zero, movement.velocity);
        }

        [Fact]
        public void StretchedRayStartsOneOvershootBackAndHitsWhatTheMoveSkipped()
        {
            // The rock's centre is 0.65 up with radius 0.1, so it covers y 0.55 to 0.75, between
            // the last cast at the origin and the shot at 1.5.
            GameObject rock = Make("Rock", new Vector3(0f, 0.65f, 0f));
            rock.layer = LayerMask.NameToLayer("Enemy");
            rock.AddComponent<SphereCollider>().radius = 0.1f;
            rock.AddComponent<ColliderControl>().objectRoot = rock;
            // the shot's last cast was at the origin; it has since flown 1.5 up, a ray length and a half
            var shot = Make("Shot", new Vector3(0f, 1.5f, 0f)).AddComponent<CollisionInitiator>();
            // Casts only against the Enemy layer, the layer the rock is on.
            shot.collideWithLayers = 1 << LayerMask.NameToLayer("Enemy");
            string first = null;
            // first keeps whichever event arrives first, so a later no-collision report cannot
            // overwrite a hit.
            shot.OnCollision += (sender, collider, position, id) => first = first ?? collider.name;
            shot.OnNoCollision += (sender, args) => first = first ?? "nothing";

            // At most ten frames, stopping at the first event.
            for (int frame = 0; frame < 10 && first == null; frame++)
            {
                Engine.Step(0.02f);
            }
            // Rock coming first means the cast covered the span the shot skipped, not only its
            // latest step.
            Assert.Equal("Rock", first);
        }

        [Fact]
        public void DestroyingAPoolableThatIsNotPooledRemovesItsObject()
        {
            GameObject tile = Make("Tile");
            // The tile is inactive and never came from a pool, yet destroying its Scenery must
            // still remove the whole GameObject.
            tile.SetActive(false);
            ObjectManager.Destroy(tile.AddComponent<Scenery>());
            Engine.Step(0.02f);
            // Unity's overloaded == reports a destroyed object as null, so this shows the object
            // is gone after the frame.
            Assert.True(tile == null);
        }

        [Fact]
        public void LootRollsWaitForTheirKillsAndLootSharingACounterCountsEachKillOnce()
        {
            using (var game = new GameSession())
            {
                game.Run("wait 3.5");
                game.Call(() =>
                {
                    var generator = new GameObject("LootRolls").AddComponent<PrototypeLevelGenerator>();
                    generator.waveSpawnList = new List<WaveConfiguration>();
                    generator.lootPrototypeHolder = generator.gameObject;
                    // Two loot prefabs share the guaranteedDropId Burst, so they share one kill
                    // counter, and both need exactly two kills.
                    generator.availableLoot = new Loot[2];
                    for (int i = 0; i < 2; i++)
                    {
                        GameObject prefab = new GameObject("Burst" + i);
                        // Kept inactive, so the prefab's own components do not run.
                        prefab.SetActive(false);
                        var loot = prefab.AddComponent<PowerUp_TemporaryGun>();
                        loot.guaranteedDropId = "Burst";
                        loot.minKillsBeforeDrop = loot.maxKillsBeforeDrop = 2;
                        generator.availableLoot[i] = loot;
                    }
                    return null;
                });
                // Gives the new generator a frame before its rolls are asked for.
                game.Run("wait 0.1");

                // no roll before two kills (the first used to reroll forever); two kills make one drop
                Assert.Equal("none none drop", game.Call(() =>
                {
                    var generator = Object.FindObjectOfType<PrototypeLevelGenerator>();
                    string rolls = generator.SelectRandomLoot() == null ? "none" : "drop";
                    // A kill with no enemy. The rolls go "none" at zero kills, "none" at one and
                    // "drop" at two, so the shared counter counts each kill once.
                    generator.OnEnemyKill(null);
                    rolls += generator.SelectRandomLoot() == null ? " none" : " drop";
                    generator.OnEnemyKill(null);
                    return rolls + (generator.SelectRandomLoot() == null ? " none" : " drop");
                }));
            }
        }

        [Fact]
        public void LevelWithoutAnAdvancedTableSetsUpAndAGunKeyPlaysTheNewGunsSound()
        {
            using (var game = new GameSession())
            {
                game.Run("wait 3.5");
                // a level whose advanced table name is left empty
                game.Call(() =>
                {
                    // Replaces the Level scene builder with one that clears AdvancedWaveSpawnTable
                    // after LevelScene.Build, so the level runs with an empty table name.
                    Engine.RegisterScene("Level", () => { LevelScene.Build(); ArcadeLevelGenerator.Instance.AdvancedWaveSpawnTable = ""; });
                    return null;
                });
                game.Run("click StartGame", "wait 3");
                // CanGenerateToken shows the generator got through its set-up with the empty
                // table.
                Assert.True((bool)game.Call(() => ArcadeLevelGenerator.Instance.CanGenerateToken));
                game.Run("click DroneSelectionFinished", "wait 1");
                Assert.Equal("Play", game.State);

                // the gun with its sound, one clip per gun set
                game.Call(() =>
                {
                    // The gun gets an AudioSource, and each gun set gets a clip named after the
                    // set, so the clip on the source tells whose sound played.
                    Player.Instance.gun.gameObject.AddComponent<AudioSource>();
                    foreach (GunSetConfiguration set in Player.Instance.gunSets)
                    {
                        set.RealtimeSound = new AudioClip { name = set.name };
                    }
                    return null;
                });
                // Presses and releases the Gun axis. Afterwards the Heavy set's name must be both
                // the gun's configuration and its source's clip.
                game.Run("axis Gun 3 1", "wait 0.1", "axis Gun 3 0");
                Assert.Equal("Heavy", game.Call(() => Player.Instance.gun.configuration.name));
                Assert.Equal("Heavy", game.Call(() => Player.Instance.gun.GetComponent<AudioSource>().clip.name));
            }
        }
    }
}
