/*
 * Spawns projectiles, gun attachments and discharges through ObjectManager, then sets each new
 * instance's level and, if given, its damage override. Projectiles also get their
 * MovementController's spawner velocity, movement scale and schedule. These values are set right
 * after spawning, so Discharge and GunAttachment already see them when their Start scales damage
 * by level.
 */
using UnityEngine;

sealed class ChargeFactory {
	private static int projectileID = 0;
	internal static Projectile SpawnProjectile(Projectile prototype, Vector3 spawnerVelocityWorldSpace, Vector3 pos, Quaternion orn, MovementSchedule movementSched, Vector4 movementScaleLocalSpace, int level, float? damageOverride)
	{
		Projectile result = ObjectManager.SpawnProjectile(prototype, pos, orn);
		result.GetComponent<MovementController>().spawnerVelocity = spawnerVelocityWorldSpace;
		result.GetComponent<MovementController>().movementScale = movementScaleLocalSpace;
		result.GetComponent<MovementController>().movementSchedule = movementSched;
		// A null override leaves the spawned instance's damage unchanged.
		if (damageOverride != null) {
			result.damage = (float)damageOverride;
		}
		result.level = level;
		// Only an instance still named with Unity's default "(Clone)" suffix gets the counter
		// added, for example "X(Clone)_7". The counter advances on every call either way, so the
		// numbers can have gaps.
		if ((result.name == prototype.name + "(Clone)")) {
			result.name += "_" + projectileID;
		}
		projectileID++;
		return result;
	}
	/// <summary>
	/// Walks the transform hierarchy depth first, building a dotted path from the incoming name,
	/// and logs an error for each object on the way that has a Collider.
	/// </summary>
	static void findColliders(Transform obj, string name)
	{
		name = name + "." + obj.name;
		if (obj.GetComponent<Collider>() != null) {
			Debug.LogError((name + " has Collider! Projectiles don't have Colliders, how many times do I have to tell you?"));
		}
		for (int i = 0; i < obj.childCount; i++) {
			findColliders(obj.GetChild(i), name);
		}
	}

	internal static GunAttachment SpawnGunAttachment(GunAttachment prototype, Vector3 pos, Quaternion orn, int level, float? damageOverride)
	{
		GunAttachment result = ObjectManager.SpawnGunAttachment(prototype, pos, orn);
		result.level = level;
		if (damageOverride != null) {
			result.damage = (float)damageOverride;
		}
		return result;
	}
	internal static Discharge SpawnDischarge(Discharge prototype, Vector3 pos, Quaternion orn, int level, float? damageOverride)
	{
		Discharge result = ObjectManager.SpawnDischarge(prototype, pos, orn);
		result.level = level;
		// An override is still multiplied by the per-level factor in Discharge.Start, because
		// Start runs after this assignment.
		if (damageOverride != null) {
			result.damage = (float)damageOverride;
		}
		return result;
	}
}
