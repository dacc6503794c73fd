/*
 * Gives the player a temporary gun built from configuration for duration seconds when collected;
 * the drop odds are fixed fields.
 */
using UnityEngine;

public sealed class PowerUp_TemporaryGun : Loot
{
	public GunConfiguration configuration;
	public float duration = 5;
	public string guaranteedDropId;

	// How common this is to drop:
	public int chanceOfDrop = 650;
	public int minKillsBeforeDrop = 10;
	public int maxKillsBeforeDrop = 100;


	internal override void OnCollected()
	{
		Player.Instance.SetTemporaryGun(this.configuration, duration);
		base.OnCollected();
	}

	internal override int GetCurrentChanceOfDrop()
	{
		return this.chanceOfDrop;
	}

	internal override void GetCurrentGuaranteedDropCounter(out string counter, out int notBefore, out int notAfter)
	{
		// Each variant gets its own counter through guaranteedDropId, so an id of laser gives
		// tempGun_laser.
		counter = "tempGun_" + this.guaranteedDropId;
		notBefore = this.minKillsBeforeDrop;
		notAfter = this.maxKillsBeforeDrop;
	}
}
