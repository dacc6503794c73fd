using System.Linq;
using UnityEngine;

/// <summary>
/// Class that controls arcade mode. Start: tell the ship to enter screen. 
/// Then enable the wave generator. 
/// When enemies are destroyed, add the points to total. 
/// When player is destroyed/ungodly, disable generator, destroy everything on
/// screen and disable everything (well, display a game over screen in between).
/// Then go back to the menu scene.
/// </summary>
public sealed class ArcadeGameMode : GameMode
{
	/// <summary>
	/// Empty event tag, sent for the periodic session logs that mark no special event.
	/// </summary>
	private const string GameSessionEvent_None = "";
	private const string GameSessionEvent_Death = "DEATH";
	private const string GameSessionEvent_Quit = "QUIT";
	private const string GameSessionEvent_Continue = "CONTINUE";
	
	/// <summary>
	/// Game mode generates a lot of objects (different variety), as the player is continuously shooting.
	/// In order to keep things stable, every few frames it would be nice to reduce the pool size.
	/// </summary>
	private float lastPoolReductionTime = 0;
	
	/// <summary>
	/// Reference to level gui manager.
	/// </summary>
	public LevelGuiManager gui;
	public LevelGUI newGUI;
	
	/// <summary>
	/// Effect for bonus text.
	/// </summary>
	public Effect BonusTextEffect;
	
	/// <summary>
	/// Effect for rank up sequence.
	/// </summary>
	public Effect RankUpEffect;
	
	/// <summary>
	/// Defines after how much time in seconds another rank up can be shown.
	/// </summary>
	public float RankUpWaitDuration = 2f;
	
	/// <summary>
	/// Starts negative so the first rank-up can show at once.
	/// </summary>
	private float nextRankShowTime = -1f;
	
	/// <summary>
	/// Reference to the player ship.
	/// </summary>
	public Player player;
	
	/// <summary>
	/// Amount of kill points (not score) to get before level jumps again.
	/// </summary>
	public int EnemiesPerLevel = 5;
	/// <summary>
	/// Initial level.
	/// </summary>
	public int startLevel = 1;
	/// <summary>
	/// At what level will Premium be activated
	/// </summary>
	public int AdvancedLevel = 8;
	/// <summary>
	/// When game level reaches this mark, the player will be granted a coupon 
	/// (if he did not previously get one). We need to make sure that there are 
	/// at least 5 goodies in the list so that randomized coupon codes can be generated!
	/// </summary>
	public int CouponLevel = 4;
	
	/// <summary>
	/// Effect to be played when coupon is received.
	/// </summary>
	public Effect CouponEffect;
	
	/// <summary>
	/// Background music source, destroyed if the user has disabled music.
	/// </summary>
	public AudioSource BackgroundMusic;
	
	#region Private Members
	/// <summary>
	/// Slow down game time a lot during gun selection.
	/// </summary>
	private float slowMotionTimeScale = 0.1f;
	
	/// <summary>
	/// Num enemies left till next slow level.
	/// </summary>
	private int enemiesTillNextLevel;
	
	public Effect deathNukeEffect;

	/// <summary>
	/// The state timeout. Used in intro and outro.
	/// </summary>
	private float stateTimeout;
	
	/// <summary>
	/// The state of the game mode.
	/// </summary>
	private ArcadeModeState state;
	
	/// <summary>
	/// Both timers start at 0, so the first score push and session log happen about 10 s and 20 s
	/// after app start, not after round start.
	/// </summary>
	private float lastScoreUpdateTime;
	private float lastGameSessionLogTime;

	/// <summary>
	/// Identifier of this round, used when logging game sessions.
	/// </summary>
	private string roundId;
	
	/// <summary>
	/// Unscaled length of the played round in seconds.
	/// </summary>
	private float roundLength;

	/// <summary>
	/// Tracks the high score for this player. If game is started offlined, then the resulting
	/// score is used to set the high score.
	/// 
	/// Accumulated from individual enemies destroyed. Setter updates the playerRank.
	/// </summary>
	private int obfuscatedPlayerScore;
	
	/// <summary>
	/// Current rank of the player.
	/// </summary>
	private int playerRank;
	/// <summary>
	/// Rank at which the last rank-up effect was shown; a new effect only fires once playerRank
	/// drops below it (rank 1 is best).
	/// </summary>
	int lastRankUpRank;

	/// <summary>
	/// The player's league entry as read from the backend before this round's score. Null until
	/// found; the reported total is its Score plus this round's score.
	/// </summary>
	private HighscoreEntry initialPlayerRank;
	private string leagueId;
	private HighscoreEntry lowerRank;
	private HighscoreEntry higherRank;
	
	/// <summary>
	/// Tracks current level. 0 = no slowdowns, 1..n = slow
	/// that many enemies down. This is a bit different than player score, because
	/// slowing down will not cause points added, and the slow down level can also be considered
	/// to jump later (to allow PowerUPs to give extra slow down).
	/// </summary>
	internal override int Level { get; set; }
	#endregion
	
	/// <summary>
	/// Current state of the game mode.
	/// </summary>
	internal ArcadeModeState State
	{
		get
		{
			return state;
		}
	}
	
	/// <summary>
	/// Event handler to broadcast that arcade level has changed.
	/// </summary>
	internal event System.EventHandler OnLevelChanged;
	
	#region MonoBehaviour Methods
	/// <summary>
	/// Sets up default parameters and hooks to player events.
	/// </summary>
	private void Awake()
	{
		// Registers as the global game mode before any Start runs, so other components can reach
		// it from their own Start.
		Instance = this;
		this.Level = startLevel;
		enemiesTillNextLevel = EnemiesPerLevel;
		roundLength = 0f;
		// Fresh GUID per scene load, so every session log of one round shares an id and a retry
		// gets a new one.
		roundId = System.Guid.NewGuid().ToString();
		
		// Hook to player event handlers
		player.OnPlayerDestroyed += OnPlayerDestroyed;
		player.OnPlayerDies += this.OnPlayerDies;
		player.OnConsumableCollected += this.OnConsumableCollected;
		
		var controls = player.GetComponent<PlayerControls>();
		controls.GunSelected += this.controls_OnGunSelected;
		controls.CloseGunMenu += this.controls_CloseGunMenu;
		controls.OpenGunMenu += this.controls_OpenGunMenu;
		// Lets the controls query the menu state without holding a reference to the state enum.
		controls.IsGunMenuOpenRetriever = () => state == ArcadeModeState.GunSelection;
	}

	/// <summary>
	/// Setup some things on start
	/// </summary>
	private void Start()
	{
		// Hook to gui events
		gui.ContinuesWindow.OnContinue += this.continuesWindow_OnContinue;
		gui.ContinuesWindow.OnDontContinue += this.continuesWindow_OnDontContinue;
		gui.GameoverNameWindow.OnClosed += this.nameprompt_OnWindowClosed;
		gui.GunMenu.OnGunSetSelected += this.gunMenu_OnGunSelected;
		gui.GunMenu.OnOpened += this.gunMenu_OnOpened;
		gui.GunMenu.OnClosed += this.gunMenu_OnClosed;
		gui.OnNavigateBack += this.levelGuiManager_OnNavigateBack;
		gui.ReallyQuitWindow.OnYes += this.reallyQuitWindow_OnYes;
		gui.ReallyQuitWindow.OnNo += this.reallyQuitWindow_OnNo;
		
		SetAudio();
		// Runs before the league subscription below, so the first rank computed uses whatever
		// league data the backend already holds.
		setPlayerScore(0);
		
		Backend.OnHighscoreLeagueReceived += this.Backend_OnHighscoreReceived;
		
		/// Enter the first state
		setState_Intro();
	}
	
	/// <summary>
	/// Backend is static and outlives the scene; without this unsubscribe it would keep calling
	/// into a destroyed object.
	/// </summary>
	private void OnDestroy()
	{
		Backend.OnHighscoreLeagueReceived -= this.Backend_OnHighscoreReceived;
	}

	/// <summary>
	/// On update, handle state.
	/// </summary>
	private void Update()
	{
		// Reduce the pool if more than given limit
		if (Time.time > lastPoolReductionTime + 0.333f)
		{
			// Runs on scaled Time.time, so during slow motion the pool is reduced less often in
			// real time, and while paused never.
			ObjectManager.ReducePool();
			lastPoolReductionTime = Time.time;
		}
		
		switch(state)
		{
			case ArcadeModeState.Intro:
				// After intro completes, switch to play
				if (Time.time >= stateTimeout)
				{
					setState_DroneSelection();
				}
				break;
			case ArcadeModeState.DroneSelection:
				break;
			case ArcadeModeState.Play:
			case ArcadeModeState.GunSelection:
				// Divides out the time scale to count real seconds; with scale 0.1 a 0.01 s scaled
				// step adds 0.1 s. Only reached in Play and GunSelection, where the scale is never
				// 0.
				roundLength += Time.deltaTime / Time.timeScale;
				
				// Every N seconds, check with backend if new high score was registered
				if (Time.realtimeSinceStartup - lastScoreUpdateTime > 10f)
				{
					lastScoreUpdateTime = Time.realtimeSinceStartup;
					
					/// If the league rank is not known yet, do not send a real score
					if (this.initialPlayerRank == null) 
					{
						// Sends an empty league id and zero scores while the league entry is
						// unknown, so no guessed total is stored.
						Backend.SetMyScore(string.Empty, 0, 0, null);
					}
					else
					{
						// Sends the cumulative league total (for example 12000 from before plus
						// 350 now gives 12350) along with the round's own score.
						Backend.SetMyScore(this.leagueId, this.initialPlayerRank.Score + this.PlayerScore, this.PlayerScore, (setScoreSuccess, newLeagueId) =>
						{
							// We were connected to the backend, which means setting score could fail for a technical reason
							// in which case we should still register the score as an offline bonus
							if (!setScoreSuccess)
							{
								PersistentState.Instance.RegisterOfflineScore(this.PlayerScore);
								return;
							}
							
							// If the current leadboard (of the league) has changed from what we have, then let's reset our view
							// so that the league position is recalculated
							if (newLeagueId != this.leagueId)
							{
								// The league changed on the backend; drop the cached entry so the
								// next rank update finds the player again in the new list.
								this.onLeagueReset(newLeagueId);
								return;
							}
							
							if (this.PlayerScore >= PersistentState.Instance.BestReachedOfflineScore)
							{
								PersistentState.Instance.ClearOfflineScore();
							}
						});
					}
				}
				
				// Log game session every N seconds
				if (Time.realtimeSinceStartup - lastGameSessionLogTime > 20f)
				{
					// RoundToInt already returns an int, so the cast changes nothing.
					Backend.LogGameSession(this.roundId, this.Level, this.PlayerScore, (int)Mathf.RoundToInt(roundLength), levelGenerator.CurrentWaveName, string.Empty);
					lastGameSessionLogTime = Time.realtimeSinceStartup;
				}
				
				// If score increased an thus rank improved, periodically fire the rank up sequences
				this.checkForRankUps();
				break;
			case ArcadeModeState.Continue:
				// Periodically update high score (needs to be fresh if player considers continuing)
				if (Time.realtimeSinceStartup - lastScoreUpdateTime > 10f)
				{
					lastScoreUpdateTime = Time.realtimeSinceStartup;
					
					// We do not need to worry about score here (because we are waiting on the player to make a decision)
					Backend.GetHighscore(null);
				}
				break;
			case ArcadeModeState.Outro:
				// After outro triggers, move forward to game over mode
				if (Time.time >= stateTimeout)
				{
					setState_GameOver();
				}
				break;
			case ArcadeModeState.AskReallyQuit:
				break;
		}
	}
	
	private void onLeagueReset(string newLeagueId)
	{
		this.leagueId = newLeagueId;
		// Clearing the entry also makes the next updatePlayerRank reset lastRankUpRank from the
		// new league.
		this.initialPlayerRank = null;  // This will force us to recalculate the league position upon next change & re-fetching all rankings from backend
	}
	
	private void checkForRankUps()
	{
		// Skips when offline (rank 0), when there is no score yet, when the rank has not improved
		// past the last shown one, or while the cooldown runs.
		if (Time.time < nextRankShowTime || this.playerRank <= 0 || this.PlayerScore <= 0 || this.playerRank >= this.lastRankUpRank)
		{
			return;
		}
		
		var eff = EffectFactory.SpawnEffect(RankUpEffect, Vector3.zero);
		// Assumes the RankUpEffect prefab carries a RankUp component.
		RankUp rankup = eff.GetComponent(typeof(RankUp)) as RankUp;
		rankup.SetRank(playerRank);
		lastRankUpRank = playerRank;
		nextRankShowTime = Time.time + RankUpWaitDuration;
	}
	
	/// <summary>
	/// Rank received from back end
	/// </summary>
	/// <param name="success"></param>
	private void Backend_OnHighscoreReceived(bool success)
	{
		this.updatePlayerRank();
	}
	
	/// <summary>
	/// Callback when coupon has been received from backend.
	/// </summary>
	/// <param name="coupon"></param>
	private void Backend_OnCouponReceived(bool success, Coupon coupon)
	{
		// The effect and the save only happen when PersistentState accepts the coupon.
		if(PersistentState.Instance.SetCoupon(coupon))
		{
			// Save back all coupon codes
			PersistentState.Instance.Persist();
			
			// Draw an effect
			var pos = Camera.main.ViewportToWorldPoint(
				new Vector3(0.5f, 0.5f, -Camera.main.transform.position.z));
			EffectFactory.SpawnEffect(CouponEffect, pos);
		}
	}
	
	/// <summary>
	/// Initialize unity audio system for this game mode.
	/// </summary>
	private void SetAudio()
	{
		// Turn off sounds if user does not want them
		if (!PersistentState.Instance.SoundsEnabled) 
		{
			// Removes every AudioSource on the player object, not just one.
			var sources = Player.Instance.GetComponents<AudioSource>();
			foreach (var src in sources)
			{
				GameObject.Destroy(src);
			}
			
			// Destroy the shield noise as well, because it is active from start
			GameObject.Destroy(Player.Instance.superShield.GetComponent<AudioSource>());
		}
		
		// Disable music if user does not want them
		if (!PersistentState.Instance.MusicEnabled) 
		{
			GameObject.Destroy(BackgroundMusic);
		}
	}
	#endregion
	
	#region Own Methods
	#region Events
	internal override void OnEnemyDestroyed(Enemy enemy, GameObject by)
	{
		// Kill points drive the level; score drives rank. Both are added before the base call
		// reports the kill to the level generator.
		addKillPoints(enemy.killPoints);
		addScore(enemy.Score);
		base.OnEnemyDestroyed(enemy, by);
	}
	
	internal override void OnWaveEnded(Wave wave)
	{
		addKillPoints(wave.killPointsOnWaveEnd);
	}
	
	internal override void OnComboKilled(int bonus, Vector3 killPosition)
	{
		addScore(bonus);
		
		// Create and format bonus text
		var effs = EffectFactory.SpawnTextEffect(BonusTextEffect, killPosition, new[]
		{
			(string.Empty + bonus)
		});
	}
	
	/// <summary>
	/// Checks if enough enemies were destroyed to raise the level.
	/// </summary>
	/// <param name="points">killed enemy's kill points</param>
	private void addKillPoints(int points)
	{
		// Level 50 is the cap; past it, kill points are no longer counted at all.
		if (this.Level >= 50)
		{
			return;
		}
		
		enemiesTillNextLevel -= points;
		if (enemiesTillNextLevel <= 0)
		{
			levelUp();
			// Adds to the counter instead of resetting it, so overshoot carries over: with 5 per
			// level, 7 points leave 3 toward the next level.
			enemiesTillNextLevel += EnemiesPerLevel;
		}
	}
	
	private void addScore(int score)
	{
		this.PlayerScore += score;
		// Writes the score a second time through setPlayerScore so the rank and GUI are refreshed
		// after every change.
		setPlayerScore(this.PlayerScore);
	}
	
	private void setPlayerScore(int score)
	{
		this.PlayerScore = score;
		updatePlayerRank();
	}
	
	private int PlayerScore
	{
		get
		{
			// The score is kept only in encoded form; reads and writes must go through this
			// property, never the raw field.
			return Utils.Deobfuscate(obfuscatedPlayerScore);
		}
		set
		{
			obfuscatedPlayerScore = Utils.Obfuscate(value);
		}
	}
	
	/// <summary>
	/// During the game on a sec synchronicity, check if high score has been received
	/// from backend, to update the player high score.
	/// </summary>
	private void updatePlayerRank()
	{
		// Offline, or before the league entry is found, the base is 0 and the total equals this
		// round's score.
		int scoreBase = (initialPlayerRank == null ? 0 : initialPlayerRank.Score);
		int score = scoreBase + this.PlayerScore;
		
		// Was the ranking read from the server?
		// If you don't have internet, then the rank stays 0.
		if (Backend.HasHighscoreLeague)
		{
			// Get the league rank if it was missing
			if (this.initialPlayerRank == null)
			{
				// Runs only until the player's entry is found; if the player is not in the league,
				// it runs again on every score change.
				for (int i=0; i<Backend.HighscoreLeague.Count; i++)
				{
					if (Backend.HighscoreLeague[i].PlayerId != PersistentState.Instance.PlayerId) continue;
					
					initialPlayerRank = Backend.HighscoreLeague[i];
					// Starting from the rank already held means only real improvements in this
					// round trigger rank-up effects.
					this.lastRankUpRank = this.initialPlayerRank.Rank;
					scoreBase = (initialPlayerRank == null ? 0 : initialPlayerRank.Score);
					score = scoreBase + this.PlayerScore;
					break;
				}
				
				// Find global rank for reference, and set initial.
				HighscoreEntry globalRank = null;
				for (int j=0; j<Backend.HighscoreGlobal.Count; j++)
				{
					if (Backend.HighscoreGlobal[j].PlayerId != PersistentState.Instance.PlayerId) continue;
					
					globalRank = Backend.HighscoreGlobal[j];
					break;
				}
				
				// If we have actually loaded the rank
				if (initialPlayerRank != null)
				{
					this.newGUI.SetInitialRank(initialPlayerRank, globalRank);
				}
			}
			
			// Assumes the league list is sorted best first: every entry with a higher score pushes
			// the rank below it, and the first lower entry stops the scan.
			playerRank = 1;
			higherRank = null;
			lowerRank = null;
			
			// Calculate player rank
			for (int i=0; i<Backend.HighscoreLeague.Count; i++)
			{
				// Listing's score is better than mine, so my rank is below it
				if (score < Backend.HighscoreLeague[i].Score && Backend.HighscoreLeague[i].PlayerId != PersistentState.Instance.PlayerId)
				{
					higherRank = Backend.HighscoreLeague[i];
					// Ties are skipped by both checks, so a player tying someone takes that
					// entry's rank slot, or rank 1.
					playerRank = higherRank.Rank + 1;
					continue;
				}
				
				// If the received rank is lower than mine - it is the first player (from the top) to be lower ranked
				if (Backend.HighscoreLeague[i].Score < score && Backend.HighscoreLeague[i].PlayerId != PersistentState.Instance.PlayerId)
				{
					lowerRank = Backend.HighscoreLeague[i];
					break;
				}
			}
		}
		else
		{
			// Rank 0 means unknown; checkForRankUps never fires for it.
			playerRank = 0;
			lowerRank = null;
			higherRank = null;
		}
		
		newGUI.SetScores(PlayerScore, score, playerRank, lowerRank, higherRank);
	}
	
	internal void OnPlayerDies(Player player)
	{
		// Welp, should have used shield, eh?
		setState_Continue();
	}
	
	internal void OnConsumableCollected(object sender, System.EventArgs args)
	{
		// Either of player or magnetized consumables have been collected, so let the user know
		gui.HighlightConsumableIcon();
	}
	
	internal override void OnPlayerDestroyed(Player player)
	{
		// Stops spawning first so nothing new appears while the screen is being cleared.
		levelGenerator.SetSpawnWaves(false);
		
		// Destroy all objects in game (so that score will be updated as well)
		
		// Create the death nuke effect
		EffectFactory.SpawnEffect(deathNukeEffect, player.transform.position);
		
		// First kill enemies (score!)
		foreach (var enemy in ObjectManager.Enemies)
		{
			// Enemies destroyed here still go through OnEnemyDestroyed, so their score is added
			// before the final score is sent in the outro.
			enemy.DestroyWithExplosion();
		}
		
		// Turn rocks to dust (no score)
		foreach (var scenery in ObjectManager.Scenery)
		{
			var rcv = scenery.GetComponent<DamageReceiver>();
			if (rcv != null)
			{
				// A damage value large enough to destroy any scenery in one hit; passing null for
				// the source means no kill credit goes to anyone.
				rcv.OnDamage(2.457645E+06f, null, null);
			}
		}
		
		foreach (var wave in ObjectManager.Waves)
		{
			// Goes through ObjectManager so the pooled wave objects are handled by the pool.
			ObjectManager.Destroy(wave.gameObject);
		}
		
		// Outro and game over
		setState_Outro();
	}
	#endregion
	
	#region Game State
	private void setState_Intro()
	{
		// Every setState_ method calls resetState first, to undo the side effects of the state
		// being left, before it enters the new one.
		resetState();
		Backend.SetNormalThreadPriority();
		
		// Play a windup before the game
		stateTimeout = Time.time + 2f;
		this.setPlayerScore(0);
		
		// Show level gui, which does not show the status/segment meter string unless the player
		// shoots for the first time
		gui.ShowLevelGui(true);
		setGameTimeScale(1f);
		if (levelGenerator != null) 
		{
			levelGenerator.SetSpawnWaves(false);
		}

		// The two-second timer starts from scaled time, set to 1 just above, so the intro lasts
		// two real seconds.
		player.setState_Intro();

		state = ArcadeModeState.Intro;
	}
	
	private void setState_DroneSelection()
	{
		resetState();
		Backend.SetNormalThreadPriority();
		
		// Show the drones available for selection
		newGUI.OpenDroneSelection();
		
		// Together with intro animation - select player shooting state
		player.setState_Start();

		state = ArcadeModeState.DroneSelection;
	}
	
	/// <summary>
	/// Move arcade mode into "playing" state.
	/// </summary>
	private void setState_Play()
	{
		resetState();
		// Lower backend thread priority during live play to leave time for the game; the other
		// states go back to normal.
		Backend.SetBelowNormalThreadPriority();
		
		// Close any menu that may be open
		this.newGUI.CloseDroneSelection();
		// Closes every overlay, because play can be entered from the drone, gun and quit screens.
		this.newGUI.CloseGunSelection();
		this.newGUI.CloseReallyQuit();
		
		// Continue game play
		setGameTimeScale(1f);
		
		// Hand the ship over to the player.
		player.setState_PlayerControlled();
		
		// Turn on enemy spawn
		if (levelGenerator != null)
			levelGenerator.SetSpawnWaves(true);

		state = ArcadeModeState.Play;
	}
	
	/// <summary>
	/// Move arcade mode to "gun selection".
	/// </summary>
	private void setState_GunSelection()
	{
		resetState();
		Backend.SetBelowNormalThreadPriority();
		
		// Show gun selection screen
		newGUI.OpenGunSelection();
		
		// Disable player movement
		player.Freeze();
		
		// Slow speed
		setGameTimeScale(slowMotionTimeScale);

		// Position pointer at player. Use mouse position as a vehicle
		// to carry the information to player controls.
		var wp = Camera.main.WorldToScreenPoint(player.transform.position);
		// z is cleared because only the 2D screen point is meant for the pointer.
		wp.z = 0f;
		InputManager.Instance.MousePosition = wp;
		
		state = ArcadeModeState.GunSelection;
	}

	/// <summary>
	/// Enter state where it is possible to "continue" playing.
	/// </summary>
	private void setState_Continue()
	{
		// Reached from player death, so the death event is logged before the continue prompt is
		// shown.
		resetState();
		Backend.SetNormalThreadPriority();
		
		// Establish the fact that player died, which is used for ranking
		Backend.LogGameSession(
			this.roundId, this.Level, this.PlayerScore, (int)Mathf.RoundToInt(roundLength), 
			this.levelGenerator.CurrentWaveName, GameSessionEvent_Death);
		
		// Inform the user that he died and shows him a to-continue message box
		newGUI.OpenContinue();
		
		// Position pointer at center of the screen
		InputManager.Instance.MousePosition = new Vector3(Screen.width/2, Screen.height/2, 0);
		
		// Disable player movement (player/gun will be destroyed shortly).
		player.Freeze();
		
		// Pause
		setGameTimeScale(0f);
		
		state = ArcadeModeState.Continue;
	}
	
	private void setState_Outro()
	{
		resetState();
		Backend.SetNormalThreadPriority();
		
		// Show the Game Over text, with Player submitted high score.
		gui.ShowLevelGui(true);
		// Sent here, after the death nuke has already added the enemy scores.
		setFinalScore();
		
		// Timeout (to play a last sound)
		setGameTimeScale(1f);
		// Time scale is reset to 1 first, so this timeout runs in real seconds.
		stateTimeout = Time.time + 3f;
	
		state = ArcadeModeState.Outro;
	}
	
	private void setState_AskReallyQuit()
	{
		resetState();
		Backend.SetNormalThreadPriority();
		
		newGUI.OpenReallyQuit();
		
		// Disable player movement
		player.Freeze();
		
		// Pause (this usually means that menu will be opened eventually)
		setGameTimeScale(0f);

		// Position pointer at center of the screen
		InputManager.Instance.MousePosition = new Vector3(Screen.width/2, Screen.height/2, 0);
		
		state = ArcadeModeState.AskReallyQuit;
	}
	
	/// <summary>
	/// Moves to a game over state, which allows you to enter name.
	/// </summary>
	private void setState_GameOver()
	{
		resetState();
		Backend.SetNormalThreadPriority();
		
		// Offline players are never asked for a name, since it could not be sent.
		if (PersistentState.Instance.PlayerNameSet || !Backend.IsConnected)
		{
			// "Would you like to quit?" is shown here
			newGUI.OpenGameover();
		}
		else
		{
			// Ask the player to enter a name first
			newGUI.ChangeName();
		}
		
		this.setGameTimeScale(1f);
		
		state = ArcadeModeState.GameOver;
	}
	
	/// <summary>
	/// Game is actually over. This is after game over panel, which is used to input
	/// player name for scoreboard. Call that instead of going directly to the end state,
	/// to allow game mode to do any calculations (such as collect the score).
	/// 
	/// If you call this directly, the name will not be set and it will make it difficult
	/// to manage game state.
	/// </summary>
	private void setState_End()
	{
		// Leaves GunSelection or AskReallyQuit cleanly, including unfreezing the player, before
		// the end event fires.
		resetState();
		Backend.SetNormalThreadPriority();
		setGameTimeScale(1f);
		
		// Trigger game over
		End();
		
		// Make sure no further states have effect, just in case you call this method
		// multiple times unknowingly!
		state = ArcadeModeState.End;
	}
	
	private void setState_Shop()
	{
		resetState();
		Backend.SetNormalThreadPriority();
		
		state = ArcadeModeState.Shop;
		// Time is stopped before the window opens, so gameplay is frozen behind the shop.
		setGameTimeScale(0f);
		
		// Show the shop window and stop time
		gui.ShowShopWindow(true);
	}
	
	/// <summary>
	/// Sends the cumulative league score once at the end of the round. Offline or unplaced players
	/// only have their offline score cleared.
	/// </summary>
	private void setFinalScore()
	{
		// No alltime score worth comparing to - just set the player's score and move on
		if (this.initialPlayerRank == null)
		{
			// Clear any offline scores if the new score is equal or better
			if (this.PlayerScore >= PersistentState.Instance.BestReachedOfflineScore)
			{
				PersistentState.Instance.ClearOfflineScore();
			}
			
			return;
		}
			
		Backend.SetMyScore(this.leagueId, this.initialPlayerRank.Score + this.PlayerScore, this.PlayerScore, (setScoreSuccess, newLeagueId) => 
		{
			// If we dropped from connection (or intermittent things do not like us), we still need to register that score in the 
			// offline plan
			if (!setScoreSuccess)
			{
				// A failed send keeps the score as an offline score so a later connection can
				// still count it.
				PersistentState.Instance.RegisterOfflineScore(this.PlayerScore);
				return;
			}
			
			// Have the new rankings thing to ourselves
			if (newLeagueId != this.leagueId)
			{
				this.onLeagueReset(newLeagueId);
				// Calls itself again only after the cached entry has been cleared, so the retry
				// takes the early offline branch and cannot loop.
				setFinalScore();
				return;
			}
			
			// Clear any offline scores if the new score is equal or better
			if (this.PlayerScore >= PersistentState.Instance.BestReachedOfflineScore)
			{
				PersistentState.Instance.ClearOfflineScore();
			}
		});
	}
	
	private void resetState()
	{
		// Undoes what the old state turned on; called while state still holds the previous value.
		switch(state)
		{
			case ArcadeModeState.Intro:
				break;
			case ArcadeModeState.DroneSelection:
				// Leaving the state closes the panel it opened.
				newGUI.CloseDroneSelection();
				break;
			case ArcadeModeState.Play:
				break;
			case ArcadeModeState.Continue:
				break;
			case ArcadeModeState.Outro:
				break;
			case ArcadeModeState.End:
				break;
			case ArcadeModeState.Shop:
				gui.ShowShopWindow(false);
				break;
			case ArcadeModeState.GunSelection:
				gui.ShowGunSelectionMenu(false);
				player.Unfreeze();
				break;
			case ArcadeModeState.AskReallyQuit:
				// Leaving the state closes the panel it opened.
				newGUI.CloseReallyQuit();
				player.Unfreeze();
				break;
		}
	}
	#endregion
	#endregion

	#region Gui Events
	/// <summary>
	/// Increase the game level by one. Called internally, and every time
	/// the enemy must change direction.
	/// </summary>
	private void levelUp()
	{
		// Keeps the level at 50 at most, in step with the cap in addKillPoints.
		if (this.Level >= 50)
		{
			return;
		}
		
		Level++;
		
		if(OnLevelChanged != null)
		{
			// Fired after the increment, so listeners read the new level.
			OnLevelChanged(this, null);
		}
		
		// Has user progressed far enough to enable premium mode?
		if (Level >= AdvancedLevel)
		{
			// Saved at once so the unlock survives a crash or a quit mid-round.
			PersistentState.Instance.IsAdvanced = true;
			PersistentState.Instance.Persist();
		}
		
		// Has user progressed far enough to be eligible for a coupon?
		if (Level == CouponLevel && PersistentState.Instance.GetCoupon() == null)
		{
			Backend.GetCoupon(Backend_OnCouponReceived);
		}
	}
	
	public void onContinueUsed()
	{
		/// Refresh and unfreeze player, which was deactivated
		player.HealToFull();
		player.Unfreeze();
		
		// Turn shield on to avoid cheap death right after
		Player.Instance.ActivateSuperShield(Player.Instance.superShieldTimeAfterContinue);
		
		// Mark 'round end' event
		Backend.LogGameSession(
			this.roundId, this.Level, this.PlayerScore, (int)Mathf.RoundToInt(roundLength), 
			this.levelGenerator.CurrentWaveName, GameSessionEvent_Continue);
		// Restarts the 20-second timer so a periodic log does not follow the continue log right
		// away.
		lastGameSessionLogTime = Time.realtimeSinceStartup;
		
		// Return to play after turning on the shield
		setState_Play();
	}
	
	private void onContinueRejected()
	{
		// Destroy the player
		player.Destroy();
	}
	
	/// <summary>
	/// User has selected he wants to quit.
	/// </summary>
	public void onAskQuitYes()
	{
		// Really destroy?
		onManualQuitGame();
	}
	
	public void onAskQuitNo()
	{
		// Continue game (return to play state)
		this.setState_Play();
	}
	#endregion
	
	/// <summary>
	/// Manual quit from the game...who would ever want to do that?!?
	/// </summary>
	private void onManualQuitGame()
	{
		// If we are quitting this should not be processed, because if the player keeps exiting
		// game will likely double-"kill", double score entering and who knows what else end badly
		if(AppStateHolder.Instance.IsLoadingOrQuitting)
			return;
		
		// Must display some sort of 'we are calculating' thing
		gui.ShowLoadingScreen(true);
		
		// Ends the state first so further input finds End, then logs the quit and sends the final
		// score.
		setState_End();
		
		// Mark 'round end' event
		Backend.LogGameSession(
			this.roundId, this.Level, this.PlayerScore, (int)Mathf.RoundToInt(roundLength), 
			this.levelGenerator.CurrentWaveName, GameSessionEvent_Quit);
		
		setFinalScore();
		
		// Pause?
		setGameTimeScale(0f);
	}
	
	#region Gui Event Handlers
	/// <summary>
	/// Drone has been selected, actually start the game.
	/// </summary>
	public void droneSelectionWindow_OnStart()
	{
		setState_Play();
	}
	
	/// <summary>
	/// Player has selected to quit, this is where we do the checking.
	/// </summary>
	public void levelGuiManager_OnQuit()
	{
		this.setState_AskReallyQuit();
	}
	
	private void levelGuiManager_OnNavigateBack(object sender, System.EventArgs e)
	{
		switch (this.state)
		{
			case ArcadeModeState.DroneSelection:
			case ArcadeModeState.Intro:
				this.onManualQuitGame();
				break;
			case ArcadeModeState.Play:
				// Back during play enters GunSelection, which opens LevelGUI's gun panel; no
				// legacy window raises gunMenu_OnOpened for it.
				this.setState_GunSelection();
				break;
			case ArcadeModeState.GunSelection:
				this.setState_AskReallyQuit();
				break;
			default:
				break;
		}
	}
	#endregion
	
	#region Player Controls Events
	private void controls_OpenGunMenu(object sender, System.EventArgs e)
	{
		if (this.state == ArcadeModeState.GunSelection)
		{
			return;
		}
		
		// The menu only opens from active play; it is ignored in every other state.
		if (this.state == ArcadeModeState.Play)
		{
			this.setState_GunSelection();
		}
	}
	
	public void controls_OnGunSelected(int idx)
	{
		this.player.SwitchGun(idx);
		
		// Return to play state - do not call continue game, because that will
		// unpause the game. You have to leave the game in its current state -
		// using gun menu.
		if (this.state == ArcadeModeState.GunSelection)
		{
			setState_Play();
		}
	}
	
	private void controls_CloseGunMenu(object sender, System.EventArgs e)
	{
		if (this.state == ArcadeModeState.GunSelection)
		{
			this.setState_Play();
		}
	}
	#endregion
	
	#region Gui Event Handlers
	private void nameprompt_OnWindowClosed(object sender, System.EventArgs args)
	{
		newGUI.OpenGameover();
	}
	
	/// <summary>
	/// Make the transition to exit scene
	/// </summary>
	public void gameover_OnMenuButtonclicked()
	{
		setState_End();
	}
	
	public void gameover_OnRetryButtonclicked()
	{
		Retry();
	}
	
	private void gunMenu_OnOpened(object sender, System.EventArgs e)
	{
		setState_GunSelection();
	}
	
	private void gunMenu_OnClosed(object sender, System.EventArgs e)
	{
		setState_Play();
	}
	
	private void gunMenu_OnGunSelected(int idx)
	{
		this.player.SwitchGun(idx);
		setState_Play();
	}
	
	public void gunMenu_OnConsumableFired()
	{
		this.player.ActivateConsumable();
		setState_Play();
	}
	
	private void continuesWindow_OnContinue(object sender, System.EventArgs args)
	{
		onContinueUsed();
	}
	
	private void continuesWindow_OnDontContinue(object sender, System.EventArgs e)
	{
		onContinueRejected();
	}
	
	private void continuesWindow_OnPremiumButtonClicked(object sender, System.EventArgs args)
	{
		setState_Shop();
	}
	
	private void reallyQuitWindow_OnYes(object sender, System.EventArgs e)
	{
		this.onAskQuitYes();
	}
	
	private void reallyQuitWindow_OnNo(object sender, System.EventArgs e)
	{
		this.onAskQuitNo();
	}
	#endregion
	
	#region Private Members
	private void setGameTimeScale(float scale)
	{
		Time.timeScale = scale;
		// Tells the player the scale changed, since some objects work from unscaled time.
		Player.Instance.OnTimeScaleChanged();  // Some objects might want to have access to the unscaled time
	}
	#endregion
}
