/*
 * Spawns enemies through ObjectManager and sets their owner, level and a running counter name
 * suffix. It also passes the level to every WaveSpawner in the enemy's hierarchy; child guns get
 * their level later, in Enemy.Start.
 */
using UnityEngine;

sealed class EnemyFactory {
	private static int enemyID = 0;

	internal static Enemy SpawnEnemy(Enemy prototype, int level, GameObject owner, Vector3 pos)
	{
		return SpawnEnemy(prototype, level, owner, pos, Quaternion.identity);
	}

	internal static Enemy SpawnEnemy(Enemy prototype, int level, GameObject owner, Vector3 pos, Quaternion rot)
	{
		Enemy enemy = ObjectManager.SpawnEnemy(prototype, pos, rot);
		enemy.owner = owner;
		enemy.name = enemy.name + "_" + enemyID;
		enemy.level = level;
		foreach (WaveSpawner ws in enemy.GetComponentsInChildren<WaveSpawner>()) {
			ws.level = level;
		}
		enemyID++;
		return enemy;
	}
}
