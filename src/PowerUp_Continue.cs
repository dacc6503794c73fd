/*
 * Adds one stored continue on pickup and persists the state right away; the drop odds and kill
 * window are plain fields reported under the counter key continue.
 */
using UnityEngine;

public sealed class PowerUp_Continue : Loot
{
	// How common this is to drop:
	public int chanceOfDrop = 20;
	public int minKillsBeforeDrop = 10;
	public int maxKillsBeforeDrop = 100;


	internal override void OnCollected()
	{
		PersistentState.Instance.Continues++;
		PersistentState.Instance.Persist();
		base.OnCollected();
	}

	internal override int GetCurrentChanceOfDrop()
	{
		return this.chanceOfDrop;
	}

	internal override void GetCurrentGuaranteedDropCounter(out string counter, out int notBefore, out int notAfter)
	{
		counter = "continue";
		notBefore = this.minKillsBeforeDrop;
		notAfter = this.maxKillsBeforeDrop;
	}
}
