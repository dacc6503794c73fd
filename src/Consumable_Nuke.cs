/*
 * Turns a picked-up nuke into a player consumable with amount charges. Each use spawns the effect
 * at the player and waits damageDelaySeconds on a worker thread. It then posts level-scaled damage
 * back to the main thread, which hits every enemy and each scenery object that has a
 * DamageReceiver.
 */
using UnityEngine;
using System.Threading;

public sealed class Consumable_Nuke : Loot
{
	public Effect effect;

	/// <summary>
	/// The number of seconds to wait until nuke damage is applied.
	/// </summary>
	public float damageDelaySeconds = 0.5f;

	public int amount = 1;
	public float damage = 300f;
	public int iconID;

	// How common this is to drop:
	public int chanceOfDrop = 800;
	public int minKillsBeforeDrop = 10;
	public int maxKillsBeforeDrop = 100;


	internal override void OnCollected()
	{
		Player.Instance.SetConsumable(this.iconID, "Nuke", delegate {
			EffectFactory.SpawnEffect(this.effect, Player.Instance.transform.position);
			this.startNukeDamageIn(this.damageDelaySeconds);  
		}, this.amount);
		base.OnCollected();
	}


	private void startNukeDamageIn(float seconds) {
		new Thread(() => {
			// Seconds become whole milliseconds: 0.5 gives 500, and anything below one millisecond
			// is cut off.
			Thread.Sleep((int)(seconds * 1000));
        	// The damage is queued for the main thread because Unity components may only be
        	// touched there.
        	AppStateHolder.Instance.PostForMainThread(() => {
        		// This reads the damage field, scaled by level; with 300, an increase of 0.2 and
        		// level 3 it is 300 × 1.4 = 420.
        		this.doNukeDamage(damage * (1 + GameMode.Instance.enemyLifeIncreasePerLevel * (GameMode.Instance.Level - 1)));
        	});
    	}).Start();
	}

	internal override int GetCurrentChanceOfDrop()
	{
		return this.chanceOfDrop;
	}

	internal override void GetCurrentGuaranteedDropCounter(out string counter, out int notBefore, out int notAfter)
	{
		counter = "nuke";
		notBefore = this.minKillsBeforeDrop;
		notAfter = this.maxKillsBeforeDrop;
	}

	private void doNukeDamage(float damage) {
		foreach(Enemy enemy in ObjectManager.Enemies) {
			enemy.GetComponent<DamageReceiver>().OnDamage(damage, Player.Instance.gameObject, null);
		}
		foreach(Scenery scenery in ObjectManager.Scenery) {
			DamageReceiver receiver = scenery.GetComponent<DamageReceiver>();
			if(receiver != null) {
                receiver.OnDamage(damage, Player.Instance.gameObject, null);
			}
		}
	}
}
