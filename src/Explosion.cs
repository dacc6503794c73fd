/*
 * Deals a Discharge's damage to anything its child CollisionInitiators report, scaled by frame
 * time so damage builds per second of contact, and spawns a shield or structure hit effect chosen
 * by the receiver's callback.
 */
using UnityEngine;

[RequireComponent(typeof(Discharge))]
public sealed class Explosion : MonoBehaviour
{
    public Effect structureHitEffect;
    public Effect shieldHitEffect;

    private Discharge discharge;

    private void Start()
    {
        discharge = GetComponent<Discharge>();

        CollisionInitiator[] initiators = GetComponentsInChildren<CollisionInitiator>();
        foreach (CollisionInitiator initiator in initiators)
        {
            initiator.OnCollision += collisionInitiator_OnCollision;
        }
    }

    private void Update()
    {
    }

    internal void collisionInitiator_OnCollision(CollisionInitiator sender, GameObject collider, Vector3 position, object colliderId)
    {
        DamageReceiver damageReceiver = collider.GetComponent<DamageReceiver>();
        // Damage per second times frame time: 30 at 60 frames per second gives 0.5 per frame.
        damageReceiver.OnDamage(discharge.damage * Time.deltaTime, gameObject, delegate (HitEffectType effectType)
        {
            Effect prototype = (effectType == HitEffectType.ShieldHit) ? shieldHitEffect : structureHitEffect;
            if (prototype)
            {
                Instantiate(prototype, position, Quaternion.identity);
            }
        });
    }
}
