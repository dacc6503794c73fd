/*
 * Spawns scenery through ObjectManager, renames the instance to the prefab's name instead of
 * Unity's clone name, and passes the level to every WaveSpawner beneath it.
 */
using UnityEngine;


internal sealed class SceneryFactory
{
    internal static Scenery SpawnScenery(Scenery prototype, int level, Vector3 position, Quaternion rotation)
    {
        Scenery sceneryObj = ObjectManager.SpawnSceneryObject(prototype, position, rotation);
        sceneryObj.gameObject.name = prototype.name;

        WaveSpawner[] scripts = sceneryObj.GetComponentsInChildren<WaveSpawner>();
        foreach(WaveSpawner wave in scripts)
        {
            wave.level = level;
        }

        return sceneryObj;
    }
}
