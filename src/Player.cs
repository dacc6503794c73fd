/*
 * Tracks the player ship's health, shield, guns, drones and held consumable, and turns damage and
 * collision events into changes to those values. Awake caches sibling components and sizes the
 * drone array. Start subscribes to DamageReceiver and CollisionInitiator, then resets gun levels,
 * equips the gun, heals, turns off the super shield and clears the consumable. Each frame, Update
 * counts down the super shield and temporary gun, regrows the shield, steers toward any autopilot
 * target and repeats contact damage on enemies still touching. Damage drains the shield before
 * structure, and structure reaching zero raises OnPlayerDies.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(PlayerControls))]
[RequireComponent(typeof(DamageReceiver))]
public sealed class Player : MonoBehaviour
{
	/// <summary>
	/// The order matters: OnTimeScaleChanged treats Uninitialized and Intro, the states at or below
	/// Intro, as not yet playing. A new Player starts as Uninitialized, the enum's zero value.
	/// </summary>
	internal enum PlayerState
	{
		Uninitialized,
		Intro,
		Frozen,
		PlayerControlled,
		Dead
	}
	
	// in seconds.
	internal const float CollisionHitIntervalSeconds = 0.1f;
	
	[HideInInspector]
	public float structurePoints;
	
	public Effect destroyEffect; // what is spawned on death, typically an explosion effect.
	
	internal float StructurePoints {
		get { return Utils.Deobfuscate(structurePoints); }
		set { structurePoints = Utils.Obfuscate(value); }
	}
	
	[HideInInspector]
	// Stored obfuscated, as MaxStructurePoints reads it.
	public float maxStructurePoints = Utils.Obfuscate(120f);
	
	/// <summary>
	/// Backing field for ShieldPoints. HealToFull in Start fills it to MaxShieldPoints.
	/// </summary>
	[HideInInspector]
	public float shieldPoints;
	
	[HideInInspector]
	// Stored obfuscated, as MaxShieldPoints reads it.
	public float maxShieldPoints = Utils.Obfuscate(30f);
	
	[HideInInspector]
	// Stored obfuscated, as MinShieldPoints reads it.
	public float minShieldPoints = Utils.Obfuscate(-10f);
	
	/// <summary>
	/// Shield points regained per second of scaled time while below MaxShieldPoints. With the
	/// defaults, a shield at -10 refills to 30 in 40 / 5 = 8 seconds.
	/// </summary>
	public float shieldRegenerationSpeed = 5.0f;
	
	/// <summary>
	/// World units per second for autopilot and for direct touch movement in PlayerControls.
	/// setState_Intro cuts it to a fifth of initialSpeed, and setState_PlayerControlled restores
	/// it.
	/// </summary>
	public float speed = 30.0f;
	
	public float superShieldTimeAfterContinue = 5f;
	
	public GameObject superShield;
	
	public GunSetConfiguration[] gunSets;
	/// <summary>
	/// Holds one level per gunSets entry. resetGunLevels rebuilds it at zero, and
	/// IncreaseGunSetLevel keeps each level below gunSets[idx].Levels.
	/// </summary>
	internal int[] gunSetLevels;
	
	/// <summary>
	/// Index into gunSets. The inspector value picks the starting gun when Start calls SwitchGun.
	/// </summary>
	public int equipedGunSetIdx;
	
	public Gun gun;
	
	/// <summary>
	/// SetConsumable sets these four together and ClearConsumable resets them together. A null
	/// consumableEffect means nothing is held.
	/// </summary>
	internal int consumableID;
	
	internal string consumableName;
	
	internal Action consumableEffect;
	
	internal int consumableAmount;
	
	public Drone[] dronePrototypes;
	
	/// <summary>
	/// Parallel to dronePrototypes and sized in Awake, where a null slot means that drone is not
	/// spawned. resetGunLevels also indexes it by gun set, so its length must be at least
	/// gunSets.Length.
	/// </summary>
	internal Drone[] drones;
	
	public AudioSource structureHitAlertSound;
	
	public AudioSource lootCollectedSound;
	
	private PlayerState state;
	
	private PlayerControls controls;
	
	private DamageReceiver damageReceiver;

	private CollisionInitiator collisionInitiator;
	
	/// <summary>
	/// When set, Update moves the ship toward this point and clears it within 0.01 units of
	/// arrival. Null means no autopilot.
	/// </summary>
	private Vector3? autoPilotTargetPosition;
	
	/// <summary>
	/// While active, incoming damage events are ignored entirely. Update counts the remaining time
	/// down in scaled time.
	/// </summary>
	private bool isSuperShieldActive;
	
	private float superShieldTimeRemaining;
	
	/// <summary>
	/// When non-null, this overrides the equipped set's configuration until temporaryGunDuration
	/// runs out. Meanwhile, SwitchGun and IncreaseGunSetLevel leave gun.configuration alone.
	/// </summary>
	private GunConfiguration temporaryGunConfiguration;
	
	private float temporaryGunDuration;
	
	/// <summary>
	/// Maps each enemy touching the ship to the Time.time of its next contact hit. Entries are
	/// added on collision and removed when contact ends or the enemy is destroyed or pooled.
	/// </summary>
	private Dictionary<Enemy, float> enemyCollisionHitTimes;
	
	/// <summary>
	/// Offset from the ship to its FingerRef child, taken once in Start. Touch input subtracts it
	/// so the ship keeps that distance from the finger.
	/// </summary>
	public Vector3 FingerRefOffset {
		get;
		private set;
	}
	
	/// <summary>
	/// PlayerControls sets this to zero for mouse and keyboard menus and to FingerRefOffset for
	/// touch menus.
	/// </summary>
	public Vector3 GunMenuOffset {
		get;
		set;
	}
	
	/// <summary>
	/// The inspector speed, captured in Awake before any state change scales speed.
	/// </summary>
	private float initialSpeed;
	
	/// <summary>
	/// Set to whichever Player ran Awake last.
	/// </summary>
	internal static Player Instance {
		get;
		private set;
	}
	
	internal event EventHandler OnConsumableCollected;
	internal event PlayerEventHandler OnPlayerDestroyed;
	internal event PlayerEventHandler OnPlayerDies;
	internal event PlayerDamageEventHandler OnStructureHit;

	internal float ShieldPoints {
		get { return Utils.Deobfuscate(shieldPoints); }
		set { shieldPoints = Utils.Obfuscate(value); }
	}

	internal float MaxStructurePoints {
		get { return Utils.Deobfuscate(maxStructurePoints); }
		set { maxStructurePoints = Utils.Obfuscate(value); }
	}
	
	internal float MinShieldPoints {
		get { return Utils.Deobfuscate(minShieldPoints); }
		set { minShieldPoints = Utils.Obfuscate(value); }
	}

	internal float MaxShieldPoints {
		get { return Utils.Deobfuscate(maxShieldPoints); }
		set { maxShieldPoints = Utils.Obfuscate(value); }
	}
	
	/// <summary>
	/// Runs before Start, so drones exists when Start's resetGunLevels reads it, and Instance is
	/// set before other components start.
	/// </summary>
	private void Awake()
	{
		Player.Instance = this;
		
		this.controls = GetComponent<PlayerControls>();
		this.damageReceiver = GetComponent<DamageReceiver>();
		this.collisionInitiator = GetComponentInChildren<CollisionInitiator>();
		this.enemyCollisionHitTimes = new Dictionary<Enemy, float>();
		drones = new Drone[dronePrototypes.Length];
		this.initialSpeed = this.speed;
	}
	
	/// <summary>
	/// Order matters here: resetGunLevels must create gunSetLevels before SwitchGun indexes it.
	/// SwitchGun with the unchanged index only applies the configuration and does not restart the
	/// sound.
	/// </summary>
	private void Start()
	{
		damageReceiver.OnDamageEvent += damageReceiver_OnDamageEvent;
		collisionInitiator.OnCollision += collisionInitiator_OnCollision;
		collisionInitiator.OnCollisionEnd += collisionInitiator_OnCollisionEnd;
		
		// initial position is off the bottom of the screen
		this.transform.position = new Vector3(0f, LevelScreenControl.Instance.basePlaneTopY * -0.2f, 0f);
		
		resetGunLevels();
		
		this.SwitchGun(equipedGunSetIdx);
		this.HealToFull();
		this.DeactivateSuperShield();
		this.ClearConsumable();
		
		this.FingerRefOffset = transform.Find("FingerRef").position - transform.position;
		this.GunMenuOffset = Vector3.zero;
	}

	/// <summary>
	/// Every timer here runs on scaled Time.deltaTime, so slow motion also stretches the super
	/// shield, the temporary gun and shield regrowth.
	/// </summary>
	private void Update()
	{
		// In debug builds, the X key sends a damage event through the same handler that real hits
		// use.
		if(BuildInfo.ShouldShowDebug(true) && Input.GetKeyDown(KeyCode.X)) {
			damageReceiver_OnDamageEvent(4.352346e+10f, null, null);
		}
		
		if(isSuperShieldActive) {
			superShieldTimeRemaining -= Time.deltaTime;
			
			if(superShieldTimeRemaining <= 0f) {
				DeactivateSuperShield();
			}
		}

		// On expiry, SwitchGun with the current index restores the equipped set's configuration at
		// its current level.
		if(temporaryGunConfiguration != null) {
			temporaryGunDuration -= Time.deltaTime;
			
			if(temporaryGunDuration <= 0f) {
				temporaryGunConfiguration = null;
				SwitchGun(this.equipedGunSetIdx);
			}
		}

		// At 5 per second and 60 fps, the shield gains about 0.083 per frame. The clamp stops the
		// last step from passing MaxShieldPoints.
		if(ShieldPoints < MaxShieldPoints) {
			ShieldPoints += shieldRegenerationSpeed * Time.deltaTime;
			
			if(ShieldPoints > MaxShieldPoints) {
				ShieldPoints = MaxShieldPoints;
			}
		}
		
		// Each step is capped at speed * deltaTime, so at the intro speed of 6 and 0.02-second
		// frames the ship moves at most 0.12 units. The distance is measured again after moving,
		// to drop the target on arrival.
		if(autoPilotTargetPosition != null) {
			Vector3 dist = autoPilotTargetPosition.Value - transform.position;
			
			if(dist.magnitude > speed * Time.deltaTime) {
				dist = dist.normalized * speed * Time.deltaTime;
			}

			Move(dist);
			
			dist = autoPilotTargetPosition.Value - transform.position;
			
			if(dist.magnitude < 0.01f) {
				autoPilotTargetPosition = null;
			}
		}
		
		// Due enemies are gathered first because a hit can reach
		// collidingEnemy_OnDestroyOrPooledEvent, which removes dictionary entries, and that cannot
		// happen mid-enumeration.
		List<Enemy> enemiesToHit = new List<Enemy>();
		
		foreach(var entry in enemyCollisionHitTimes) {
			if(entry.Value < Time.time) {
				enemiesToHit.Add(entry.Key);
			}
		}
		
		foreach(var enemy in enemiesToHit) {
			handleEnemyCollisionHit(enemy);
			// While contact lasts, a repeat hit follows every CollisionHitIntervalSeconds, that is
			// 10 times a second. A hit that destroyed or pooled the enemy has removed it already.
			if(enemyCollisionHitTimes.ContainsKey(enemy)) {
				enemyCollisionHitTimes[enemy] = Time.time + CollisionHitIntervalSeconds;
			}
		}
	}
	
	/// <summary>
	/// Drones are separate objects, so they are removed along with the ship. Their destroy effect
	/// is skipped while the app is loading or quitting.
	/// </summary>
	private void OnDestroy()
	{
		// Destroy drones
		foreach(Drone drone in drones) {
			if(drone != null) {
				if(!AppStateHolder.Instance.IsLoadingOrQuitting) {
					drone.PlayDestroyEffect();
				}
				ObjectManager.Destroy(drone.gameObject);
			}
		}
	}

	/// <summary>
	/// Replaces any remaining super shield time rather than adding to it.
	/// </summary>
	internal void ActivateSuperShield(float shieldDuration)
	{
		this.isSuperShieldActive = true;
		this.superShieldTimeRemaining = shieldDuration;
		superShield.SetActive(true);
	}
	
	internal void DeactivateSuperShield()
	{
		this.isSuperShieldActive = false;
		this.superShieldTimeRemaining = 0f;
		superShield.SetActive(false);
	}
	
	/// <summary>
	/// A filled slot is left alone, so repeated calls keep at most one drone per index. The new
	/// drone appears at the origin, turned -180 degrees about z.
	/// </summary>
	internal void SpawnDrone(int idx)
	{
		if(drones[idx] != null) {
			return;
		}
		
		drones[idx] = ObjectManager.Instantiate(dronePrototypes[idx], Vector3.zero, Quaternion.Euler(0f, 0f, -180f)) as Drone;
	}

	/// <summary>
	/// An empty slot makes this a no-op. Otherwise the drone plays its effect, is destroyed, and
	/// its slot is cleared for a later SpawnDrone.
	/// </summary>
	internal void DestroyDrone(int idx)
	{
		if(drones[idx] != null) {
			drones[idx].PlayDestroyEffect();
			ObjectManager.Destroy(drones[idx].gameObject);
			drones[idx] = null;
		}
	}

	/// <summary>
	/// Unclipped, so autopilot can lift the ship from its start below y = 0, which MoveClipped
	/// would not allow.
	/// </summary>
	internal void Move(Vector3 dist)
	{
		this.transform.position += dist;
	}
	
	/// <summary>
	/// Clamps y to [0, basePlaneTopY] first, because the allowed x depends on height. For example,
	/// a playfield 20 units wide at the new y limits x to [-10, 10].
	/// </summary>
	internal void MoveClipped(Vector3 dist)
	{
		Vector3 newPos = transform.position + dist;
		newPos.y = Mathf.Max(Mathf.Min(LevelScreenControl.Instance.basePlaneTopY, newPos.y), 0f);
		float maxX = LevelScreenControl.Instance.GetPlayfieldWorldWidth(newPos.y) * 0.5f;
		newPos.x = Mathf.Min(Mathf.Max(-maxX, newPos.x), maxX);

		transform.position = newPos;
	}
	
	/// <summary>
	/// Unity removes the object at the end of the frame, so OnPlayerDestroyed listeners still
	/// receive a live reference.
	/// </summary>
	internal void Destroy()
	{
		Destroy(gameObject);
		
		if(OnPlayerDestroyed != null) {
			OnPlayerDestroyed(this);
		}
	}

	internal void HealToFull()
	{
		this.StructurePoints = MaxStructurePoints;
		this.ShieldPoints = MaxShieldPoints;
	}
	
	internal void Freeze()
	{
		setState_Frozen();
	}
	
	internal void Unfreeze()
	{
		setState_PlayerControlled();
	}
	
	/// <summary>
	/// Swaps the gun loop between its realtime and slow-motion clips. This is skipped until the
	/// ship is past Intro.
	/// </summary>
	internal void OnTimeScaleChanged()
	{
		if(this.state <= PlayerState.Intro) {
			return;
		}
		
		UpdateSound();
	}
	
	/// <summary>
	/// Restarts the gun sound only when the index changes. The configuration comes from the set's
	/// current level unless a temporary gun is active, and in that case the new set applies once it
	/// expires.
	/// </summary>
	internal void SwitchGun(int idx)
	{
		if(this.equipedGunSetIdx != idx) {
			this.equipedGunSetIdx = idx;
			UpdateSound();
		}
		
		if(this.temporaryGunConfiguration == null) {
			this.gun.configuration = gunSets[this.equipedGunSetIdx].GetConfiguration(gunSetLevels[idx]);
		}
	}

	/// <summary>
	/// Adds the repair and then clamps, so healing 50 at 100 of 120 leaves 120.
	/// </summary>
	internal void HealStructurePoints(float repairedStructurePoints)
	{
		this.StructurePoints += repairedStructurePoints;
		
		if(this.StructurePoints > MaxStructurePoints) {
			this.StructurePoints = MaxStructurePoints;
		}
	}

	/// <summary>
	/// Replaces any running temporary gun and its remaining time.
	/// </summary>
	internal void SetTemporaryGun(GunConfiguration configuration, float duration)
	{
		this.temporaryGunConfiguration = configuration;
		this.temporaryGunDuration = duration;
		
		this.gun.configuration = this.temporaryGunConfiguration;
	}
	
	/// <summary>
	/// Levels run from 0 to Levels - 1, so with Levels 3 a set at 2 stays at 2. The configuration
	/// is reapplied only for the equipped set, and only when no temporary gun is active.
	/// </summary>
	internal void IncreaseGunSetLevel(int idx)
	{
		if(gunSetLevels[idx] + 1 < gunSets[idx].Levels) {
			gunSetLevels[idx]++;
		}
		
		if(idx == this.equipedGunSetIdx && this.temporaryGunConfiguration == null) {
			this.SwitchGun(idx);
		}
	}

	/// <summary>
	/// Replaces whatever consumable was held before, then notifies listeners.
	/// </summary>
	internal void SetConsumable(int iconID, string name, Action effect, int amount)
	{
		consumableID = iconID;
		consumableName = name;
		consumableEffect = effect;
		consumableAmount = amount;
		
		if (OnConsumableCollected != null)
		{
			OnConsumableCollected(this, null);
		}
	}
	
	internal void ClearConsumable()
	{
		consumableAmount = 0;
		consumableEffect = null;
		consumableName = null;
		consumableID = 0;
	}
	
	/// <summary>
	/// With nothing held, this only plays the GUI error sound. With an amount of 3, the third use
	/// reaches 0 and clears the slot.
	/// </summary>
	internal void ActivateConsumable()
	{
		if (consumableEffect == null)
		{
			GuiManager.Instance.PlayGuiSound(GuiManager.Instance.errorSound);
			return;
		}
		
		consumableEffect();
		consumableAmount--;
		
		if (consumableAmount == 0)
		{
			ClearConsumable();
		}
	}

	/// <summary>
	/// While positive, the shield absorbs the whole hit even when the hit exceeds it, but it stops
	/// at MinShieldPoints. For example, a shield of 5 taking 20 falls to -10, clamped from -15, and
	/// structure is untouched. Structure takes damage only once the shield is at or below zero,
	/// until regrowth lifts it again.
	/// </summary>
	private void damageReceiver_OnDamageEvent(float damage, GameObject dealer, OnEffectRequiredCallbackHandler effectRequiredCallback)
	{
		if(isSuperShieldActive) {
			return;
		}

		if(this.ShieldPoints > 0f) {
			this.ShieldPoints -= damage;
			
			if(this.ShieldPoints < this.MinShieldPoints) {
				this.ShieldPoints = this.MinShieldPoints;
			}

			if(effectRequiredCallback != null) {
				effectRequiredCallback(HitEffectType.ShieldHit);
			}

			return;
		}

		// Damage applies only while structure is still positive, so later hits after death do not
		// raise OnPlayerDies again.
		if(this.StructurePoints > 0f) {
			this.StructurePoints -= damage;
			
			if(this.OnStructureHit != null) {
				OnStructureHit(this, damage, dealer);
			}
			
			LevelSceneMood.Instance.FlashAlert();
			
			if(structureHitAlertSound != null && !structureHitAlertSound.isPlaying) {
				structureHitAlertSound.Play();
			}
			
			// Death spawns destroyEffect and raises OnPlayerDies. The StructureHit effect is
			// requested only when the ship survives.
			if(this.StructurePoints <= 0f) {
				if(this.destroyEffect) {
					EffectFactory.SpawnEffect(this.destroyEffect, this.transform.position);
				}

				if(OnPlayerDies != null) {
					OnPlayerDies(this);
				}
			} else if(effectRequiredCallback != null) {
				effectRequiredCallback(HitEffectType.StructureHit);
			}
		}
	}

	/// <summary>
	/// A new enemy gets an entry due at once, and the handler subscribes to its LifetimeEvents only
	/// then, so each touching enemy has one entry and one subscription. Loot is collected on touch.
	/// </summary>
	private void collisionInitiator_OnCollision(CollisionInitiator sender, GameObject collider, Vector3 position, object colliderId)
	{
		if(collider.layer == LayerMask.NameToLayer("Enemy")) {
			Enemy enemy = collider.GetComponent<Enemy>();

			if(!enemyCollisionHitTimes.ContainsKey(enemy)) {
				enemyCollisionHitTimes.Add(enemy, Time.time); // causes an immediate hit
				
				// When the enemy is destroyed, remove it from the dict.
				enemy.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += collidingEnemy_OnDestroyOrPooledEvent;
			}
		}
		else if(collider.layer == LayerMask.NameToLayer("Loot")) {
			Loot loot = collider.GetComponent<Loot>();
			loot.OnCollected();
			
			if(lootCollectedSound != null) {
				lootCollectedSound.Play();
			}
		}
	}
	
	/// <summary>
	/// Unsubscribes itself so that an enemy pooled and reused later does not keep this handler.
	/// </summary>
	private void collidingEnemy_OnDestroyOrPooledEvent(object sender, EventArgs e)
	{
		Enemy enemy = (sender as LifetimeEvents).GetComponent<Enemy>();
		(sender as LifetimeEvents).OnDestroyOrPooledEvent -= collidingEnemy_OnDestroyOrPooledEvent;
		
		if(enemyCollisionHitTimes.ContainsKey(enemy)) {
			enemyCollisionHitTimes.Remove(enemy);
		}
	}

	/// <summary>
	/// Removing the entry stops contact hits. The subscription is dropped alongside it so additions
	/// and removals stay paired.
	/// </summary>
	private void collisionInitiator_OnCollisionEnd(CollisionInitiator sender, GameObject collider, Vector3 position, object colliderId)
	{
		if(collider.layer == LayerMask.NameToLayer("Enemy")) {
			Enemy enemy = collider.GetComponent<Enemy>();
			
			if(enemyCollisionHitTimes.ContainsKey(enemy)) {
				enemyCollisionHitTimes.Remove(enemy);
				enemy.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent -= collidingEnemy_OnDestroyOrPooledEvent;
			}
		}
	}
	
	/// <summary>
	/// Both sides take the same damage, scaled by log base 30 of the enemy's max hitpoints. An
	/// enemy with 900 gives 2 * 0.1 * 100 = 20 per hit, which is 200 a second at ten hits a second.
	/// One effect is parented to each side so each follows its own object.
	/// </summary>
	private void handleEnemyCollisionHit(Enemy enemy)
	{
		float damage = Mathf.Log(enemy.MaxHitpoints, 30f) * CollisionHitIntervalSeconds * 100f;
		
		// Hit and crash into enemy.
		this.damageReceiver.OnDamage(damage, enemy.gameObject);
		
		if(enemy.GetComponent<DamageReceiver>() != null) {
			enemy.GetComponent<DamageReceiver>().OnDamage(damage, this.gameObject);
		}
		
		if(enemy.collisionHitEffect != null) {
			Effect fx = EffectFactory.SpawnEffect(enemy.collisionHitEffect, Vector3.Lerp(enemy.transform.position, this.transform.position, 0.5f));
			fx.transform.parent = transform;
			
			fx = EffectFactory.SpawnEffect(enemy.collisionHitEffect, Vector3.Lerp(enemy.transform.position, this.transform.position, 0.5f));
			fx.transform.parent = enemy.transform;
		}
	}

	/// <summary>
	/// Every set restarts at level 0, and any existing drone at the same index is set back to level
	/// 0.
	/// </summary>
	private void resetGunLevels()
	{
		gunSetLevels = new int[gunSets.Length];
		
		for(int i = 0; i < gunSets.Length; ++i) {
			gunSetLevels[i] = 0;
			
			// Drones.
			if(drones[i] != null) {
				drones[i].SetLevel(0);
			}
		}
	}
	
	/// <summary>
	/// Unlike the other setters, this has no early return, so it resets from any state.
	/// </summary>
	internal void setState_Start()
	{
		this.controls.Freeze();
		state = PlayerState.Uninitialized;
	}
	
	/// <summary>
	/// The ship flies at a fifth of its speed (6 for an initialSpeed of 30) to a point 6% up
	/// basePlaneTopY, with its gun off and controls frozen.
	/// </summary>
	internal void setState_Intro()
	{
		if(this.state == PlayerState.Intro) {
			return;
		}
		
		this.speed = this.initialSpeed * 0.2f;
		this.controls.Freeze();
		this.gun.enabled = false;
		this.autoPilotTargetPosition = new Vector3(0f, LevelScreenControl.Instance.basePlaneTopY * 0.06f, 0f);
		this.state = PlayerState.Intro;
	}
	
	/// <summary>
	/// Clearing the autopilot leaves movement to player input alone. UpdateSound runs after the gun
	/// is enabled because it returns early on a disabled gun.
	/// </summary>
	internal void setState_PlayerControlled()
	{
		if(this.state == PlayerState.PlayerControlled) {
			return;
		}

		this.speed = this.initialSpeed;
		this.controls.Unfreeze();
		this.gun.enabled = true;
		this.autoPilotTargetPosition = null;

		UpdateSound();
		
		this.state = PlayerState.PlayerControlled;
	}
	
	/// <summary>
	/// Only input is frozen. The gun's enabled state and any autopilot target are left as they
	/// were.
	/// </summary>
	private void setState_Frozen()
	{
		if(this.state == PlayerState.Frozen) {
			return;
		}
		
		this.controls.Freeze();
		this.state = PlayerState.Frozen;
	}
	
	/// <summary>
	/// Freezes input, silences the gun and cancels autopilot, so nothing moves the ship.
	/// </summary>
	internal void setState_Dead()
	{
		if(this.state == PlayerState.Dead) {
			return;
		}
		
		this.controls.Freeze();
		this.gun.enabled = false;
		this.autoPilotTargetPosition = null;
		this.state = PlayerState.Dead;
	}
	
	/// <summary>
	/// Picks the realtime clip when Time.timeScale is within 0.001 of 1 and the slow-motion clip
	/// otherwise, so a timeScale of 0.5 plays SlowMotionSound. Stopping first makes the new clip
	/// start from its beginning.
	/// </summary>
	private void UpdateSound()
	{
		if(!PersistentState.Instance.SoundsEnabled) {
			return;
		}
		
		if(gun == null || !gun.enabled || gun.GetComponent<AudioSource>() == null) {
			return;
		}
		
		if(gun.GetComponent<AudioSource>().isPlaying) {
			gun.GetComponent<AudioSource>().Stop();
		}
		
		if(Mathf.Abs(Time.timeScale - 1f) < 0.001f) {
			gun.GetComponent<AudioSource>().clip = gunSets[this.equipedGunSetIdx].RealtimeSound;
		} else {
			gun.GetComponent<AudioSource>().clip = gunSets[this.equipedGunSetIdx].SlowMotionSound;
		}
		
		gun.GetComponent<AudioSource>().Play();
	}
}
