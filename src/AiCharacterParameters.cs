/*
 * Holds shared types for projectile charge kinds, hit effect kinds, and the callbacks for
 * collisions and damage. A damage report can carry a callback that asks for a hit effect.
 */
using UnityEngine;

public enum ChargeType {
  Projectile,
  GunAttachment,
  Discharge,
}

public enum HitEffectType {
  None,
  StructureHit,
  ShieldHit,
  Collision,
}

internal delegate void OnCollisionHandler(CollisionInitiator sender, GameObject otherColliderControlRoot, Vector3 position, object otherColliderControlId);

internal delegate void OnDamageHandler(float damage, GameObject dealer, OnEffectRequiredCallbackHandler effectRequiredCallback);

internal delegate void OnEffectRequiredCallbackHandler(HitEffectType effectType);
