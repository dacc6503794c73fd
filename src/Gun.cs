/*
 * Fires charges from a GunConfiguration on a looping timeline. Update adds frame time, runs every
 * schedule entry whose time has come, then wraps time by loopDuration and restarts the schedule.
 * Each entry that passes its chance roll spawns a projectile, discharge or gun attachment through
 * ChargeFactory, aimed at hitLayers. Attachments are kept in a map keyed by the entry's guid, so
 * each entry has at most one live attachment; a configuration change or re-enable destroys them
 * all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class Gun : MonoBehaviour {
    public GunConfiguration configuration;
    private GunConfiguration oldConfiguration;
    public int level = 1;
    public Vector3 projectileStartVelocity;
    public MovementBehaviour projectileStartVelocityProvider;
    public LayerMask hitLayers;
    public bool enableOnFirstVisiblity = true;

    private Dictionary<Guid, GunAttachment> attachmentMap;

    private float time;
    private int schedulePos;

    private void Awake() {
        attachmentMap = new Dictionary<Guid, GunAttachment>();
    }

    private void Start() {
        oldConfiguration = null;
    }

    /// <summary>
    /// Runs after Awake, so the attachment map exists; each re-enable restarts the timeline and
    /// destroys live attachments.
    /// </summary>
    private void OnEnable() {
        DoReset();
    }

    private void Update() {
        time += Time.deltaTime;

        // Checked before the null test so that clearing the configuration still tears down its
        // attachments; since Start nulls oldConfiguration, the first Update only records the
        // configuration.
        if (oldConfiguration != configuration) {
            gunConfigurationChanged();
        }

        if (configuration == null) {
            return;
        }

        if (!enabled) {
            return;
        }

        // Entries run in array order and the loop stops at the first one still in the future, so
        // fireSchedule relies on ascending times.
        while (schedulePos < configuration.fireSchedule.Length && configuration.fireSchedule[schedulePos].time <= time) {
            executeFireScheduleEntry(configuration.fireSchedule[schedulePos]);
            schedulePos++;
        }

        // Time keeps its overshoot: loopDuration 1 and time 1.2 become 0.2 with the schedule
        // restarted, and entries at or before 0.2 fire next frame.
        while (time > configuration.loopDuration) {
            time -= configuration.loopDuration;
            schedulePos = 0;
        }
    }

    private void gunConfigurationChanged() {
        if (oldConfiguration != null) {
            // A copy of the values is iterated so that removals from the map during destruction
            // cannot break the loop.
            foreach (GunAttachment attachment in new List<GunAttachment>(attachmentMap.Values)) {
                DestroyImmediate(attachment.gameObject);
            }

            attachmentMap.Clear();
        }

        oldConfiguration = configuration;
    }

    private void executeFireScheduleEntry(GunConfiguration.FireScheduleData entry) {
        // Chance 1 or more always fires; for chance 0.25 a roll above 0.25 skips the entry, so it
        // fires about one time in four.
        if (entry.chance < 1f && UnityEngine.Random.Range(0, 1f) > entry.chance) {
            return;
        }

        Vector3 pos = transform.TransformPoint(entry.spawnOffset);
        Quaternion orn = transform.rotation * entry.spawnOrientation;
        // NaN is the unset default and becomes null, meaning no override.
        float? damageOverride = float.IsNaN(entry.damageOverride) ? (float?) null : entry.damageOverride;
        if (entry.charge.type != ChargeType.GunAttachment) {
            spawnCharge(entry.charge, pos, orn, entry.movementScale, damageOverride);
        } else if (!attachmentMap.ContainsKey(entry.guid)) {
            attachmentMap.Add(entry.guid, spawnCharge(entry.charge, pos, orn, entry.movementScale, damageOverride).GetComponent<GunAttachment>());
        }
    }

    private GameObject spawnCharge(ChargeConfiguration config, Vector3 pos, Quaternion orn, Vector4 movementScaleLocalSpace, float? damageOverride) {
        if (projectileStartVelocityProvider != null) {
            projectileStartVelocity = projectileStartVelocityProvider.velocity;
        }

        switch (config.type) {
            case ChargeType.Projectile:
                Projectile p = ChargeFactory.SpawnProjectile(config.projectilePrototype, projectileStartVelocity, pos, orn, config.movementSchedule, movementScaleLocalSpace, level, damageOverride);
                p.collideWithLayers = hitLayers;
                return p.gameObject;
            case ChargeType.GunAttachment:
                GunAttachment gunAttachment = ChargeFactory.SpawnGunAttachment(config.gunAttachmentPrototype, pos, orn, level, damageOverride);
                // This subscription is what removes the attachment from the map when it is
                // destroyed or pooled.
                gunAttachment.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += GunAttachment_OnDestroyOrPooledEvent;
                gunAttachment.collideWithLayers = hitLayers;
                gunAttachment.owner = gameObject;
                gunAttachment.transform.parent = gameObject.transform;
                return gunAttachment.gameObject;
            case ChargeType.Discharge:
                Discharge discharge = ChargeFactory.SpawnDischarge(config.dischargePrototype, pos, orn, level, damageOverride);
                discharge.collideWithLayers = hitLayers;
                discharge.owner = gameObject;
                return discharge.gameObject;
        }

        return null;
    }

    private void GunAttachment_OnDestroyOrPooledEvent(object sender, EventArgs e) {
        GameObject go = (sender as LifetimeEvents).gameObject;
        GunAttachment attachment = go.GetComponent<GunAttachment>();
        // The break ends the enumeration right after the removal, which a Dictionary enumerator
        // would otherwise reject.
        foreach (Guid key in attachmentMap.Keys) {
            if (attachmentMap[key] == attachment) {
                attachmentMap.Remove(key);
                break;
            }
        }
    }

    internal void DoReset() {
        time = 0;
        schedulePos = 0;

        foreach (GunAttachment attachment in attachmentMap.Values) {
            Destroy(attachment.gameObject);
        }

        attachmentMap.Clear();
    }
}
