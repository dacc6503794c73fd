using System;
using UnityEngine;

/// <summary>
/// A ScriptableObject asset that describes one wave: playfield defaults, delays, bonus kill points
/// and the timed list of enemy spawns.
/// </summary>
[Serializable]
public sealed class WaveConfiguration : ScriptableObject
{
	/// <summary>
	/// One timed enemy spawn within a wave. Serialized into prefabs, so field names and stored
	/// values must stay stable.
	/// </summary>
	[Serializable]
	public sealed class SpawnData : IComparable<SpawnData> 
	{
		// DO NOT CHANGE ANY FIELD NAME (APART FROM COMMENT OUT)
		// OR VALUES THEY HAVE ALREADY BEEN WRITTEN IN TO
		// PLACED INTO THE PREFABS (QUICK WAVES). OTHERWISE 
		// SERIALIZATION WILL NOT WORK.

		// Time when this enemy will be spawned.
		public float time = 5.0f;
		public Enemy enemy;

		/// <summary>
		/// If two spawn events have the same group, then the max move schedule will be used 
		/// from both enemies, and the spawn times will be synchronized to the first spawn event.
		/// 0 = no group
		/// </summary>
		public int groupId = 0;

		/// <summary>
		/// Useful if movement schedule will use Local Position offsets, and want to "enlarge" the pattern.
		/// </summary>
		public Vector3 spawnScale = Vector3.one;

		/// <summary>
		/// Useful if main camera position will change during the game (such as flying up/down in a tunnel)
		/// </summary>
		public Vector3 spawnOffset;

		/// <summary>
		/// Specify the rotation the the enemy is spawned with.
		/// </summary>
		public Quaternion spawnOrientation;

		/// <summary>
		/// Attach the spawn to the wave, so that they will relatively move together as the 
		/// playfield/camera moves.
		/// </summary>
		public bool attachSpawnToWave = false;

		/// <summary>
		/// "Enlarge" any movements made by "scaling" with the vector. X,Y,Z are vector offsets,
		/// and W is spawn time scale (by default 1)
		/// </summary>
		public Vector4 movementScale = Vector4.one;

		/// <summary>
		/// Define MovementSchedule to tell the game how the enemy should fly
		/// </summary>
		public MovementSchedule movementSchedule;

		/// <summary>
		/// Set weapon settings (overrides enemy prefab weapon / no weapon settings)
		/// </summary>
		public GunConfiguration gun;
		
		/// <summary>
		/// Sets an additional effect to be spawned on enemy spawn.
		/// </summary>
		public Effect spawnEffect;

		/// <summary>
		/// Set to true to override defaults.
		/// </summary>
		public bool overrideKillPoints;
		/// <summary>
		/// Override kill points on wave end for this enemy
		/// </summary>
		public int overrideKillPointsWith = 1;

		/// <summary>
		/// Orders spawns by time alone, so two spawns with equal times compare as 0 and their
		/// relative order after sorting is not guaranteed.
		/// </summary>
		public int CompareTo(SpawnData other)
		{
			// Throws if other is null; a schedule must not contain null entries if it is ever
			// sorted.
			return this.time.CompareTo(other.time);
		}
		
		/// <summary>
		/// Specify if spawn should be relative. If not, it will be absolute, disregarding wave orientation.
		/// </summary>
		public bool spawnRelative = true;
	}
	
	/// <summary>
	/// Define default "spawn" rect of the playfield. When defining 0.5 (default), the spawn origin will be in the middle.
	/// </summary>
	public Rect defaultPlayfieldSpawnRange = new Rect(0.5f, 0f, 0f, 0f);
	
	/// <summary>
	/// Amount of time between the wave ends, and new wave is allowed to start.
	/// This can be done so that before big boss waves, there is some small delay.
	/// </summary>
	public float waveSpawnDelay = 0.0f;
	
	/// <summary>
	/// Setting to false will allow the wave to start its spawn after previous wave ends (after the wave spawn delay, previous wave need not to be destroyed).
	/// </summary>
	public bool blockNextWaveTillDestroyed = false;
	
	/// <summary>
	/// Specify the playfield orientation for this wave, relative to the world.
	/// 
	/// Useful to animate player on different directions and override the "global" default orientation.
	/// </summary>
	public Quaternion defaultOrientation;
	
	/// <summary>
	/// Amount of kill points granted by the wave end. This makes it possible to give extra points (making the wave more interesting)
	/// without having to add a new enemy to it. The number of kill points for each enemy is set on the enemy prefab.
	/// 
	/// Modifying this will not affect any present SpawnData enemy kill points.
	/// </summary>
	public int killPointsOnWaveEnd = 0;
	
	/// <summary>
	/// Spawn queue for this configuration. Aim is to keep them sorted by the time of 
	/// spawnning.
	/// </summary>
	public SpawnData[] spawnSchedule = new SpawnData[0];
}
