/*
 * Spawns waves from waveSpawnList in a repeating cycle. The first comes after
 * initialWaveSpawnDelay seconds, and each later one after the delay configured on the wave just
 * spawned.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class PrototypeLevelGenerator : LevelGenerator
{
	public List<WaveConfiguration> waveSpawnList;
	
	public int initialWaveSpawnDelay;
	
	private float nextWaveSpawnTime;
	
	private int waveSpawnIdx;
	
	/// <summary>
	/// Always reports an empty name, and the setter discards its value.
	/// </summary>
	internal override string CurrentWaveName {
		get { return string.Empty; }
		set {}
	}
	
	protected override void Start()
	{
		base.Start();
		
		nextWaveSpawnTime = Time.time + initialWaveSpawnDelay;
	}
	
	private void Update()
	{
		if(spawnWaves && waveSpawnList.Count > 0) {
			if(Time.time > nextWaveSpawnTime) {
				WaveConfiguration config = waveSpawnList[waveSpawnIdx];
				
				// Spawn ranges are playfield fractions, with y flipped so that 0 means the top,
				// and both are then scaled to world units. For example, x 0.25 on a row 20 units
				// wide gives -10 + 5 = -5.
				Vector3 playfieldSpawnPos = new Vector3(Random.Range(config.defaultPlayfieldSpawnRange.xMin, config.defaultPlayfieldSpawnRange.xMax),
				                                        1f - Random.Range(config.defaultPlayfieldSpawnRange.yMin, config.defaultPlayfieldSpawnRange.yMax),
				                                        0f);
				float worldWidth = LevelScreenControl.Instance.GetPlayfieldWorldWidth(playfieldSpawnPos.y * LevelScreenControl.Instance.basePlaneTopY);
				Vector3 worldMiddle = new Vector3(-0.5f * worldWidth + playfieldSpawnPos.x * worldWidth,
				                                  playfieldSpawnPos.y *LevelScreenControl.Instance.basePlaneTopY,
				                                  playfieldSpawnPos.z);
				
				Wave wave = WaveFactory.CreateWave(config, 1, worldMiddle, config.defaultOrientation);
				
				// Wraps to the first configuration after the last one.
				if(++waveSpawnIdx == waveSpawnList.Count) {
					waveSpawnIdx = 0;
				}
				
				nextWaveSpawnTime = Time.time + wave.configuration.waveSpawnDelay;
			}
		}
	}
}
