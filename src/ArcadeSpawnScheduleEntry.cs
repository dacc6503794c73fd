using UnityEngine;

/// <summary>
/// Structure containing information required to implement the spawn schedule.
/// </summary>
internal sealed class ArcadeSpawnScheduleEntry {

	/// <summary>
	/// The point in the schedule at which the prototype is spawned.
	/// </summary>
	internal float time;

	internal Scenery prototype;

	internal Quaternion orientation;

	internal Vector3 position;
}
