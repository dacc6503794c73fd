/*
 * Spawns one wave from its configuration once this object has been enabled for timeOfSpawn
 * seconds, and then disables itself. A failure chance can skip the spawn, though the spawner is
 * disabled either way. The wave is placed at this object's pose combined with the offsets, and it
 * can also be parented to it.
 */
using UnityEngine;
using System;

public sealed class WaveSpawner : ResettableMonoBehaviour
{
    public WaveConfiguration waveConfiguration;
    [Tooltip("waveConfiguration position gets updated all the time by this script")]
    public Vector3 spawnPositionOffset = Vector3.zero;

    [Tooltip("wave configuration rotation gets updated all the time by this script")]
    public Quaternion spawnRotationOffset = Quaternion.identity;

    public int level = 1; // needed for world wave difficulty scaling
    public float timeOfSpawn = 0.0f;

    public bool attachWaveAsChild = false;

    public float chanceOfFailurePercent = 0.0f;



    private float age = 0.0f;

    public override void Start()
    {}
    public override void OnPooled()
    {}
    
    void OnEnable() 
    {
        // Re-enabling restarts the countdown, so a disabled spawner can fire again.
        age = 0;
	}

    void Update()
    {
        age += Time.deltaTime;
        if (age > timeOfSpawn)
        {
            // For example, with a 25 percent failure chance only rolls of 25 or more spawn, which
            // is about three times in four.
            if (UnityEngine.Random.Range(0f, 100f) >= chanceOfFailurePercent)
            {
                Wave wave = WaveFactory.CreateWave(waveConfiguration, level, this.transform.position + spawnPositionOffset, this.transform.rotation * spawnRotationOffset);
                if (attachWaveAsChild)
                {
                    // Once parented, the offsets are applied as local values so that the wave
                    // follows this object.
                    wave.transform.parent = this.transform;
                    wave.transform.localPosition = spawnPositionOffset;
                    wave.transform.localRotation = spawnRotationOffset;
                }
            }
            // Disabling stops Update, so each enable spawns at most once.
            this.enabled = false;
        }
    }

    public override void ResetBehaviour()
    {
        age = 0;
    }
}
