/*
 * Gives the player a SuperShield consumable with amount charges, where each use raises the
 * player's super shield for shieldDuration seconds; the drop odds and kill window are fixed
 * fields, reported under the counter key superShield.
 */
using UnityEngine;

public sealed class Consumable_SuperShield : Loot
{
	public int amount = 3;
	public float shieldDuration = 5;
	public int iconID;

	// How common this is to drop:
	public int chanceOfDrop = 300;
	public int minKillsBeforeDrop = 10;
	public int maxKillsBeforeDrop = 100;


	internal override void OnCollected()
	{
		Player.Instance.SetConsumable(this.iconID, "SuperShield", delegate {
			Player.Instance.ActivateSuperShield(shieldDuration);
		}, this.amount);
		base.OnCollected();
	}

	internal override int GetCurrentChanceOfDrop()
	{
		return this.chanceOfDrop;
	}

	internal override void GetCurrentGuaranteedDropCounter(out string counter, out int notBefore, out int notAfter)
	{
		counter = "superShield";
		notBefore = this.minKillsBeforeDrop;
		notAfter = this.maxKillsBeforeDrop;
	}
}
