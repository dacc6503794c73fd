/*
 * Asset grouping a gun's sounds, icon, visuals and one configuration per level.
 */
using UnityEngine;

public sealed class GunSetConfiguration : ScriptableObject {
    public AudioClip RealtimeSound;
    public AudioClip SlowMotionSound;
    public GunConfiguration[] configurationsPerLevel;
    public string persistenceId;
    public Texture2D Icon;
    public GameObject temporaryUpgradeVisual;
    public Effect pickupEffectPrefab;

    internal int Levels {
        get { return configurationsPerLevel.Length; }
    }

    internal GunConfiguration GetConfiguration(int gunLevel) {
        // A level at or past the array length, such as 3 with three entries, gives null.
        if (gunLevel < configurationsPerLevel.Length) {
            return configurationsPerLevel[gunLevel];
        }

        return null;
    }
}
