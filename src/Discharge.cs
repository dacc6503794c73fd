/*
 * A short-lived damaging object: it scales its damage by level, passes its layer mask to every
 * CollisionInitiator below it, and destroys itself once its age passes lifetime.
 */
using UnityEngine;
[RequireComponent(typeof(CollisionInitiator), typeof(Collider), typeof(Rigidbody))]
[RequireComponent(typeof(LifetimeEvents))]
public sealed class Discharge : MonoBehaviour {
	internal GameObject owner;
	public LayerMask collideWithLayers;
	public float damage = 2;
	public float lifetime = 1;
	public int level = 1;
	float age = 0;

	void Start()
	{
		// Level 1 keeps the base damage. At level 3 with a 0.25 increase per level, 2 becomes 2 ×
		// 1.5 = 3.
		damage *= 1f + GameMode.Instance.enemyDamageIncreasePerLevel * (level - 1);
		foreach (CollisionInitiator initiator in GetComponentsInChildren<CollisionInitiator>()) {
			initiator.collideWithLayers = collideWithLayers;
		}
		age = 0;
	}

	void Update()
	{
		age += Time.deltaTime;
		if (age > lifetime) {
			ObjectManager.Destroy(this.gameObject);
		}
	}
}
