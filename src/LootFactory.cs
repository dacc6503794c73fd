/*
 * Spawns a loot prototype at a position, with no rotation, through ObjectManager.
 */
using UnityEngine;

sealed class LootFactory {
	internal static Loot CreateLoot(Loot prototype, Vector3 position)
	{
		return ObjectManager.SpawnLoot(prototype, position, Quaternion.identity);
	}
}
