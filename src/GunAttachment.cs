/*
 * At Start, scales damage by the per-level enemy damage increase (level 1 leaves it unchanged) and
 * gives every CollisionInitiator below it this attachment's layer mask.
 */
using UnityEngine;
[RequireComponent(typeof(LifetimeEvents))]
public sealed class GunAttachment : MonoBehaviour {
	internal GameObject owner;
	public LayerMask collideWithLayers;
	public float damage = 2f;
	public int level = 1;

	void Start()
	{
		damage *= 1f + GameMode.Instance.enemyDamageIncreasePerLevel * (level - 1);
		foreach (CollisionInitiator initiator in GetComponentsInChildren<CollisionInitiator>()) {
			initiator.collideWithLayers = collideWithLayers;
		}
	}
}
