/*
 * Damaging projectile. On Start it scales its damage by level and hooks every child
 * CollisionInitiator. Each collision hands the damage to the hit root's DamageReceiver, at most
 * once per root, along with a callback that picks an impact or shield-hit effect from the hit type
 * it receives. With destroyOnImpact the first hit hands the projectile to ObjectManager.Destroy;
 * pooling unhooks the initiators and clears the hit list.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MovementBehaviour)), RequireComponent(typeof(MovementController)), RequireComponent(typeof(LifetimeEvents))]
[RequireComponent(typeof(DestroyOnLeavingPlayfield))]
public sealed class Projectile : PoolableObject
{
    public float damage = 1f;
    public int level = 1;
    public LayerMask collideWithLayers;

    public Effect impactEffect;
    public Effect shieldHitEffect;

    public bool destroyOnImpact = true;

    private List<GameObject> listOfDamagedObjects;

    protected override void Start()
    {
        base.Start(); //DO NOT REMOVE THIS!

        listOfDamagedObjects = new List<GameObject>();

        // Example: level 3 with an increase of 0.1 per level multiplies damage by 1.2; level 1
        // leaves it unchanged.
        damage *= 1f + (GameMode.Instance.enemyDamageIncreasePerLevel * (level - 1));

        CollisionInitiator[] initiators = GetComponentsInChildren<CollisionInitiator>();
        foreach (CollisionInitiator initiator in initiators)
        {
            initiator.collideWithLayers = collideWithLayers;
            initiator.OnCollision += collisionInitiator_OnCollision;
        }
    }

    protected override void prepareForPool()
    {
        base.prepareForPool();

        CollisionInitiator[] initiators = GetComponentsInChildren<CollisionInitiator>();
        foreach (CollisionInitiator initiator in initiators)
        {
            initiator.OnCollision -= collisionInitiator_OnCollision;
        }
        listOfDamagedObjects.Clear();
    }

    protected override void prepareForReuse()
    {
        base.prepareForReuse();
    }

    private void collisionInitiator_OnCollision(CollisionInitiator sender, GameObject colliderRoot, Vector3 position, object colliderId)
    {
        // Keeps one root from being damaged twice, for example when several child colliders of the
        // same target report contacts.
        if (listOfDamagedObjects.Contains(colliderRoot))
        {
            return;
        }

        DamageReceiver receiver = colliderRoot.GetComponent<DamageReceiver>();

        receiver.OnDamage(damage, gameObject, effectType =>
        {
            //select effekt or use default
            Effect effekt = effectType == HitEffectType.ShieldHit ? shieldHitEffect : impactEffect;
            // Falls back to impactEffect when shieldHitEffect isn't set.
            if (effekt == null)
            {
                effekt = impactEffect;
            }
            
            if (effekt != null)
            {
                receiver.SpawnDamageEffect(effekt, position);
            }
        });

        listOfDamagedObjects.Add(colliderRoot);

        if (destroyOnImpact)
        {
            ObjectManager.Destroy(gameObject);
        }
    }
}
