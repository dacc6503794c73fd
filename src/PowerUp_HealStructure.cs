/*
 * Repairs a share of the player's maximum structure points on pickup and plays an effect where the
 * item lay; the drop odds are fixed fields.
 */
using UnityEngine;

public sealed class PowerUp_HealStructure : Loot
{
	public float repairedStructurePercent = 10;
	public Effect pickUpEffect;

	// How common this is to drop:
	public int chanceOfDrop = 1000;
	public int minKillsBeforeDrop = 10;
	public int maxKillsBeforeDrop = 100;


	internal override void OnCollected()
	{
		// The field is a percentage: with 10 and a maximum of 500, this heals 500 × 10 × 0.01 = 50
		// points.
		Player.Instance.HealStructurePoints(Player.Instance.MaxStructurePoints * repairedStructurePercent * 0.01f);
		EffectFactory.SpawnEffect(this.pickUpEffect, this.transform.position);
		base.OnCollected();
	}

	internal override int GetCurrentChanceOfDrop()
	{
		return this.chanceOfDrop;
	}

	internal override void GetCurrentGuaranteedDropCounter(out string counter, out int notBefore, out int notAfter)
	{
		counter = "healStructure";
		notBefore = this.minKillsBeforeDrop;
		notAfter = this.maxKillsBeforeDrop;
	}
}
