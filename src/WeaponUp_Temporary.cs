/*
 * Raises one player gun set's level when collected, with drop odds and kill windows looked up by
 * that set's current level. GetPreconfiguredInstances clones this prefab once per gun set, each
 * clone inactive and bound to its index, so the index is in place before Start builds the set's
 * visual.
 */
using UnityEngine;

public sealed class WeaponUp_Temporary : Loot
{
	/// <summary>
	/// -1 means unbound; every lookup indexes gunSets, gunSetLevels and the per-level arrays with
	/// it.
	/// </summary>
	public int playerGunSetIdx = -1;
	public int[] chancesOfDropPerLevel;
	public int[] minKillsBeforeDropPerLevel;
	public int[] maxKillsBeforeDropPerLevel;


	private void Start()
	{
		GameObject visuals = ObjectManager.Instantiate(Player.Instance.gunSets[this.playerGunSetIdx].temporaryUpgradeVisual, this.transform.position, Quaternion.identity) as GameObject;
		visuals.transform.parent = this.transform;

		// Visibility is judged by the spawned visual's renderer.
		this.GetComponent<LifetimeEvents>().visibilityReference = visuals.GetComponentInChildren<Renderer>();
	}


	internal override void OnCollected()
	{
		Player.Instance.IncreaseGunSetLevel(this.playerGunSetIdx);
		Drone drone = Player.Instance.drones[this.playerGunSetIdx];
		if(drone != null) {
			int level = Player.Instance.gunSetLevels[this.playerGunSetIdx];
			// A drone for this set moves up only when the set reaches levels 3 and 6; other levels
			// leave it as it is.
			if(level == 3) {
				drone.SetLevel(1);
			} else if(level == 6) {
				drone.SetLevel(2);
			}
		}
		if(Player.Instance.gunSets[this.playerGunSetIdx].pickupEffectPrefab != null) {
			EffectFactory.SpawnEffect(Player.Instance.gunSets[this.playerGunSetIdx].pickupEffectPrefab, this.transform.position);
		}
		base.OnCollected();
	}


	internal override int GetCurrentChanceOfDrop()
	{
		if(this.playerGunSetIdx < 0) {
			Debug.LogError("playerGunSetIdx not set");
		}
		// The per-level arrays need an entry for every level the set can reach.
		return this.chancesOfDropPerLevel[Player.Instance.gunSetLevels[this.playerGunSetIdx]];
	}


	internal override Loot[] GetPreconfiguredInstances()
	{
		Loot[] result = new Loot[Player.Instance.gunSets.Length];
		for(int i = 0; i < Player.Instance.gunSets.Length; i++) {
			WeaponUp_Temporary instance = (ObjectManager.Instantiate(base.gameObject) as GameObject).GetComponent<WeaponUp_Temporary>();
			instance.gameObject.SetActive(false);
			instance.playerGunSetIdx = i;
			result[i] = instance;
		}
		return result;
	}


	internal override void GetCurrentGuaranteedDropCounter(out string counter, out int notBefore, out int notAfter)
	{
		int level = Player.Instance.gunSetLevels[this.playerGunSetIdx];
		// A persistence id of rapid at level 2 gives weapUpTemp_rapid_2, so each level keeps its
		// own counter.
		counter = "weapUpTemp_" + Player.Instance.gunSets[this.playerGunSetIdx].persistenceId + "_" + level;
		notBefore = this.minKillsBeforeDropPerLevel[level];
		notAfter = this.maxKillsBeforeDropPerLevel[level];
	}
}
