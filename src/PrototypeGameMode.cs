using UnityEngine;

/// <summary>
/// Class that controls prototype mode. Start: tell the ship to enter screen. 
/// Then enable the wave generator. 
/// Every time enemyDestroyed is incremented by one, tell wave generator another
/// level has been complete. 
/// When the max level is reached, tell the generator to not create
/// moar waves, and do the cleanup thingie.
/// When the player gets x points, end the game and restart.
/// Endless mode is accessed by some modifier - toggle at main menu.
/// </summary>
public sealed class PrototypeGameMode : GameMode
{
	/// <summary>
	/// Reference to level gui manager.
	/// </summary>
	public LevelGuiManager gui;

	/// <summary>
	/// Reference to the player ship.
	/// </summary>
	public Player player;
	
	/// <summary>
	/// Always 1; assignments are ignored.
	/// </summary>
	internal override int Level
	{
		get
		{
			// Prototype has no real level handling, not used. This game mode is an ear-
			// liest implementation.
			return 1;
		}
		set
		{
			
		}
	}
	
	/// <summary>
	/// Number of enemies destroyed by the player. If this value is equal
	/// to specified enemies, the level is cleaned up. At the moment,
	/// the purpose is to have a video ready, so for it, one would only
	/// need to move the ship everywhere. The levels will advance once
	/// enough foes have been destroyed.
	/// </summary>
	private int enemyDestroyCount;
	
	/// <summary>
	/// Number of enemies destroyed to win.
	/// </summary>
	public int enemiesRequiredToWin = 20;
	
	/// <summary>
	/// Current state of the game mode.
	/// </summary>
	private PrototypeGameModeState state;

	/// <summary>
	/// Counter that shows how much time is left in current segment.
	/// </summary>
	private float stateCountdown;
	
	/// <summary>
	/// Register as the active game mode.
	/// </summary>
	private void Awake()
	{
		// Registers as the global game mode, replacing any earlier instance.
		Instance = this;
	}
	
	private void Start()
	{
		// Setup intro
		setState_Intro();
	}

	/// <summary>
	/// On every update, advance the state machine.
	/// </summary>
	private void Update()
	{
		// Counts down on every frame in every state; only Intro and Outro read it.
		stateCountdown -= Time.deltaTime;
		switch(state)
		{
			case PrototypeGameModeState.Intro:
				// Start playing once the intro has finished
				if (stateCountdown <= 0f)
				{
					setState_Play();
				}
				break;
			case PrototypeGameModeState.Play:
				// This state ends once required amount of enemies have been hit
				break;
			case PrototypeGameModeState.WaitForClearScreen:
				// Wait for screen to clear of objects that threathen the level,
				// and progress past this state only once this is the case.
				if (ObjectManager.Enemies.Count == 0 && ObjectManager.Waves.Count == 0)
				{
					setState_Outro();
				}
				break;
			case PrototypeGameModeState.Outro:
				// End the game after outro.
				if (stateCountdown <= 0f)
				{
					setState_Ended();
				}
				break;
		}
	}
	
	#region GameState
	internal override void OnEnemyDestroyed(Enemy enemy, GameObject by)
	{
		// Counts every kill, including ones made after the target has already been reached.
		enemyDestroyCount++;
		
		// Check if player has eliminated sufficient amount of enemies to win; only during play, so
		// a later kill does not restart the outro or end the game again.
		if (enemyDestroyCount >= enemiesRequiredToWin && state == PrototypeGameModeState.Play)
		{
			setState_WaitForClearScreen();
		}
		
		// Important so that levelGenerator will spawn new waves
		base.OnEnemyDestroyed(enemy, by);
	}
	
	internal override void OnPlayerDestroyed(Player thePlayer)
	{
		// Dropped because the ship is gone; the outro that follows never uses the player.
		player = null;
		setState_Outro();
	}

	private void setState_Intro()
	{
		// Do not spawn new waves
		if (levelGenerator != null) 
		{
			levelGenerator.SetSpawnWaves(false);
		}
		
		// Intro level lasts for a fixed period of time.
		stateCountdown = 2f;
		
		// Trigger intro on player ship
		player.setState_Intro();

		// Set internal state to level intro
		state = PrototypeGameModeState.Intro;
	}
	
	private void setState_Play()
	{
		// Trigger player to be player-controlled.
		player.setState_PlayerControlled();
		
		// Allow new enemies to spawn.
		if (levelGenerator != null)
			levelGenerator.SetSpawnWaves(true);

		// Show HUD.
		gui.ShowLevelGui(true);

		// Set internal state
		state = PrototypeGameModeState.Play;
	}
	
	private void setState_WaitForClearScreen()
	{
		// Do not spawn new enemies
		if (levelGenerator != null) 
		{
			levelGenerator.SetSpawnWaves(false);
		}

		// Set state to de-spawn fase
		state = PrototypeGameModeState.WaitForClearScreen;
	}
	
	private void setState_Outro()
	{
		// The outro also lasts two seconds before End() fires.
		stateCountdown = 2f;
		state = PrototypeGameModeState.Outro;
	}
	
	private void setState_Ended()
	{
		// Trigger game over
		End();
		
		// Make sure no further states have effect, just in case you call this method
		// multiple times unknowingly!
		state = PrototypeGameModeState.Ended;
	}
	#endregion
}
