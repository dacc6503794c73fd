/*
 * Asset grouping the prototypes and movement schedule of a charge type, and whether impact
 * destroys it.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class ChargeConfiguration : ScriptableObject
{
    public ChargeType type;
    public Projectile projectilePrototype;
    public Discharge dischargePrototype;
    public GunAttachment gunAttachmentPrototype;
    public MovementSchedule movementSchedule;

    public bool destroyOnImpact = true;
}
