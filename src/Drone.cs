/*
 * Base class for player drones. Start sets level 0, and SetLevel swaps the child visual under
 * visualHolder for the prefab of that level and plays levelUpEffect at its position.
 */
using UnityEngine;

public abstract class Drone : MonoBehaviour
{
    public GameObject[] visualPrefabsPerLevel;
    public GameObject visualHolder;
    public string displayName = "Drone";
    public Effect levelUpEffect;

    protected GameObject visualPrefab;
    protected int level;

    protected virtual void Start()
    {
        SetLevel(0);
    }

    internal void PlayDestroyEffect()
    {
        if (levelUpEffect != null)
        {
            EffectFactory.SpawnEffect(levelUpEffect, visualHolder.transform.position);
        }
    }

    /// <summary>
    /// A level beyond visualPrefabsPerLevel destroys the old visual and adds none.
    /// </summary>
    internal virtual void SetLevel(int level)
    {
        this.level = level;

        if (visualPrefab != null)
        {
            ObjectManager.Destroy(visualPrefab);
        }

        if (level < visualPrefabsPerLevel.Length)
        {
            visualPrefab = ObjectManager.Instantiate(visualPrefabsPerLevel[level], Vector3.zero, Quaternion.identity) as GameObject;
            visualPrefab.transform.parent = visualHolder.transform;
            visualPrefab.transform.localPosition = Vector3.zero;
            visualPrefab.transform.localRotation = Quaternion.identity;
        }

        // Runs at Start too, since Start calls SetLevel(0).
        if (levelUpEffect != null)
        {
            EffectFactory.SpawnEffect(levelUpEffect, visualHolder.transform.position);
        }
    }
}
