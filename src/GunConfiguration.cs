/*
 * Asset data for a gun: a loop length in seconds and timed fire entries, each with chance, charge,
 * spawn pose, damage override and movement scale.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class GunConfiguration : ScriptableObject {
    public float loopDuration = 1f;
    public FireScheduleData[] fireSchedule = new FireScheduleData[0];

    [Serializable]
    public sealed class FireScheduleData : IComparable<FireScheduleData> {
        public float time;
        public float chance = 1f;
        public ChargeConfiguration charge;
        public Vector3 spawnOffset;
        public Quaternion spawnOrientation;
        public float damageOverride = float.NaN;
        public Vector4 movementScale = Vector4.one;
        /// <summary>
        /// A fresh id per entry, which Gun uses to key its attachments.
        /// </summary>
        public Guid guid = Guid.NewGuid();

        public int CompareTo(FireScheduleData other) {
            return time.CompareTo(other.time);
        }
    }
}
