/*
 * Base class for collectible loot. Subclasses report drop-counter and drop-chance data. Collecting
 * shows an optional text effect at the player and then destroys the loot.
 */
using UnityEngine;

[RequireComponent(typeof(LifetimeEvents))]
public abstract class Loot : MonoBehaviour 
{
	public Effect TextEffect;

	internal abstract void GetCurrentGuaranteedDropCounter(out string counter, out int notBefore, out int notAfter);
	internal abstract int GetCurrentChanceOfDrop();

	internal virtual void OnCollected()
	{
		if (TextEffect != null) {
			EffectFactory.SpawnEffect(TextEffect, Player.Instance.transform.position);
		}
		ObjectManager.Destroy(gameObject);
	}

	internal virtual Loot[] GetPreconfiguredInstances()
	{
		// The clone is deactivated so it acts as a dormant prototype rather than a live pickup in
		// the scene.
		Loot prototype = (ObjectManager.Instantiate(this.gameObject) as GameObject).GetComponent<Loot>();
		prototype.gameObject.SetActive(false);
		return new Loot[] { prototype };
	}
}
