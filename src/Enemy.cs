/*
 * Scales hitpoints and score by level, keeps child guns disabled until the enemy is first seen,
 * and takes damage through its DamageReceiver. Damage is ignored until the enemy has been visible
 * once, and again after it has died. A kill spawns the destroy and score text effects, reports to
 * GameMode, may drop loot and destroys the object. While EMPed, a periodic check kills the enemy
 * when it is offscreen or stays near the playfield border too long.
 */
using UnityEngine;
[RequireComponent(typeof(MovementBehaviour), typeof(MovementController), typeof(LifetimeEvents))]
[RequireComponent(typeof(DamageReceiver), typeof(DestroyOnLeavingPlayfield))]
public sealed class Enemy : MonoBehaviour {
	internal GameObject owner;
	internal const float AntiBlockCheckInterval = 0.5f;
	public Effect destroyEffect;
	public Effect collisionHitEffect;
	public Effect TextEffect;
	public float dropLoot = 1f;
	public float dyingAge = 5f;
	[HideInInspector]
	// Stored obfuscated, as Hitpoints reads it.
	public float hitpoints = Utils.Obfuscate(5f);
	internal int level = 1;
	internal int score;
	public int killPoints = 1;
	public bool isIgnoredByAutoAim;
	public Vector3 aimTargetOffset = Vector3.zero;
	public float aimTargetRadius;
	public bool AllowEmp = true;
	internal bool isEMPed;
	float age = 0;
	bool wasVisibleOnce = false;
	float maxHitpoints;
	bool isDead = false;
	[HideInInspector]
	public int groupId = 0;
	float lastAntiBlockCheckTime;
	float antiBlockCloseToBorderSince = 0;

	/// <summary>
	/// Hitpoints, MaxHitpoints and Score keep their backing fields in encoded form through Utils,
	/// so read and write them only through these properties.
	/// </summary>
	internal float Hitpoints {
		get { return Utils.Deobfuscate(hitpoints); }
		set { hitpoints = Utils.Obfuscate(value); }
	}
	internal float MaxHitpoints {
		get { return Utils.Deobfuscate(maxHitpoints); }
		set { maxHitpoints = Utils.Obfuscate(value); }
	}
	internal int Score {
		get { return Utils.Deobfuscate(score); }
		set { score = Utils.Obfuscate(value); }
	}

	// Methods
	void Start()
	{
		isDead = false;
		// With base 5 hitpoints, level 3 and a 0.2 increase per level: 5 × 1.4 = 7. MaxHitpoints
		// is then 7 and Score rounds to 7.
		Hitpoints *= 1f + GameMode.Instance.enemyLifeIncreasePerLevel * (level - 1);
		MaxHitpoints = Hitpoints;
		Score = (int)Mathf.RoundToInt(Hitpoints);
		LifetimeEvents lifetimeEvents = GetComponent<LifetimeEvents>();
		lifetimeEvents.OnBecameVisibleEvent += lifetimeEvents_OnBecameVisibleEvent;
		wasVisibleOnce = false;
		DamageReceiver damageReceiver = GetComponent<DamageReceiver>();
		damageReceiver.OnDamageEvent += damageReceiver_OnDamageEvent;
		//disable child guns until visible
		Gun[] childGuns = GetComponentsInChildren<Gun>();
		foreach (Gun gun in childGuns) {
			gun.level = level;
			gun.enabled = false;
		}
		// NaN means the enemy is not currently being timed near the border.
		antiBlockCloseToBorderSince = float.NaN;
	}

	void damageReceiver_OnDamageEvent(float damage, GameObject dealer, OnEffectRequiredCallbackHandler effectRequiredCallback)
	{
		DamageReceived(damage, dealer);
		if (effectRequiredCallback != null) {
			effectRequiredCallback(HitEffectType.StructureHit);
		}
	}

	void lifetimeEvents_OnBecameVisibleEvent(bool inFirstFrame)
	{
		// Only the first visibility event enables guns, and only guns flagged
		// enableOnFirstVisiblity; later events change nothing.
		if (!wasVisibleOnce) {
			Gun[] childGuns = GetComponentsInChildren<Gun>();
			foreach (Gun gun in childGuns) {
				if (gun.enableOnFirstVisiblity) {
					gun.enabled = true;
				}
			}
		}
		wasVisibleOnce = true;
	}

	void DamageReceived(float damage, GameObject dealer)
	{
		if (!wasVisibleOnce) {
			//ignore damage if not visible
			return;
		}
		if (isDead) {
			//no damage on already dead enemy
			return;
		}
		Hitpoints = Hitpoints - damage;
		if (Hitpoints <= 0) 
		{
			// Set before the kill side effects so any further damage returns early.
			isDead = true;
			if (destroyEffect != null) {
				EffectFactory.SpawnEffect(destroyEffect, transform.position);
			}

			// "Klatsch!" effect on killing
			if (TextEffect != null) {
				Effect e = EffectFactory.SpawnEffect(TextEffect, transform.position);
				TextMesh tm = e.GetComponentInChildren(typeof(TextMesh)) as TextMesh;
				if (tm != null) {
					tm.text = Score.ToString();
				}
			}

			if (GameMode.Instance != null) {
				GameMode.Instance.OnEnemyDestroyed(this, dealer);
			}
			// dropLoot acts as a probability: 1 always drops, and 0 drops only when the roll is
			// exactly 0.
			if (Random.Range(0f, 1f) <= dropLoot) {
				Loot loot = GameMode.Instance.SelectRandomLoot();
				if (loot != null) {
					LootFactory.CreateLoot(loot, gameObject.transform.position);
				}
			}
			ObjectManager.Destroy(gameObject);
		}
	}

	/// <summary>
	/// Removes the enemy with its destroy effect, but without score, a GameMode report or loot.
	/// </summary>
	public void DestroyWithExplosion()
	{
		if (destroyEffect != null) {
			EffectFactory.SpawnEffect(destroyEffect, transform.position);
		}
		ObjectManager.Destroy(gameObject);
	}

	void Update()
	{
		age += Time.deltaTime;
		// The check runs at most once per AntiBlockCheckInterval, so the border timer below kills
		// somewhere between 2 and about 2.5 seconds after it starts.
		if (Time.time - lastAntiBlockCheckTime > AntiBlockCheckInterval) {
			if (isEMPed) {
				if (!GetComponent<LifetimeEvents>().IsVisible) {
					// Damage of MaxHitpoints + 1 is always lethal and credits the player. An enemy
					// that was never seen still survives it, because DamageReceived returns early.
					DamageReceived(MaxHitpoints + 1, Player.Instance.gameObject);
				}
				else {
					Vector3 pos = LevelScreenControl.Instance.GetPlayfieldPosition(transform.position);
					// A position outside ±0.4 on x or below 0.1 on y counts as near the border.
					// The first check there starts the timer; staying more than 2 seconds kills
					// the enemy.
					if (pos.x < -0.4f || pos.x > 0.4f || pos.y < 0.1f) {
						if (float.IsNaN(antiBlockCloseToBorderSince)) {
							antiBlockCloseToBorderSince = Time.time;
						}
						else if (Time.time - antiBlockCloseToBorderSince > 2) {
							DamageReceived(MaxHitpoints + 1, Player.Instance.gameObject);
						}
					}
					else {
						antiBlockCloseToBorderSince = float.NaN;
					}
				}
			}
			lastAntiBlockCheckTime = Time.time;
		}
	}
}
