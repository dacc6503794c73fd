using UnityEngine;

/// <summary>
/// Base for game modes: a singleton, end and retry events, and enemy, wave and combo callbacks that
/// subclasses override.
/// </summary>
public abstract class GameMode : MonoBehaviour
{
	// Call when player is destroyed (hit critically)
	internal virtual void OnPlayerDestroyed(Player player)
	{
		
	}
	/// <summary>
	/// Current difficulty level; each mode decides how it changes.
	/// </summary>
	internal abstract int Level { get; set; }

	/// <summary>
	/// General game modes are responsible for setting up the wave manager
	/// (before a wave is actually spawned so that it does not begin instantly)
	/// and seleting enemies.
	/// </summary>
	public LevelGenerator levelGenerator;

	/// <summary>
	/// Make enemies more heatlhy as levels go further along
	/// </summary>
	public float enemyLifeIncreasePerLevel = 0.4f;

	/// <summary>
	/// Make enemies (bullets) do more damage as the game progressed
	/// </summary>
	public float enemyDamageIncreasePerLevel = 0.2f;

	// Singleton for singleplayer gameplay programming.
	internal static GameMode Instance { get; set; }
	
	// Called when player completes the game
	internal event System.EventHandler OnEnded;
	/// <summary>
	/// Raised by Retry; subscribers restart the round.
	/// </summary>
	internal event System.EventHandler OnRetry;
	
	// Called when wave has received end signal, and does not have any fully destroyed 
	// enemies left
	internal virtual void OnWaveEnded(Wave wave)
	{
		
	}
	
	// Called whenever combo mode kills at least one enemy
	internal virtual void OnComboKilled(int bonus, Vector3 position)
	{
		
	}
	
	// Must call this if user completes game. Works best when not overridden
	protected void End()
	{
		// No subscriber means nothing happens; the event fires on every call, so callers guard
		// against repeats.
		if (OnEnded != null)
		{
			OnEnded(this, null);
		}
	}
	
	// Must call this if user replays game. Works best when not overridden
	protected void Retry()
	{
		if (OnRetry != null)
		{
			OnRetry(this, null);
		}
	}
	
	// Use this to select random loot for spawn. Tries to find the loot, that has not been used
	// and whose use amount is lowest
	internal Loot SelectRandomLoot()
	{
		return levelGenerator.SelectRandomLoot();
	}

	/// <summary>
	/// Overrides must call this base so the level generator learns of every kill.
	/// </summary>
	internal virtual void OnEnemyDestroyed(Enemy enemy, GameObject by)
	{
		// Tell level generator that a number of enemies have been destroyed. Generator will use that
		// information to determine the difficulty of the next wave.
		levelGenerator.OnEnemyKill(enemy);
	}
}
