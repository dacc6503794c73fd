/*
 * Creates an empty wave object and sets its level, name, configuration and end-of-wave kill
 * points; Start, which reads the configuration, runs later.
 */
using UnityEngine;


internal static class WaveFactory
{
    internal static Wave CreateWave(WaveConfiguration config, int level, Vector3 position, Quaternion rotation)
    {
        Wave wave = ObjectManager.SpawnWave(position, rotation);

        wave.level = level;

        wave.gameObject.name = config.name;
        wave.configuration = config;
        wave.killPointsOnWaveEnd = config.killPointsOnWaveEnd;

        return wave;
    }
}
