using UnityEngine;

/// <summary>
/// Attached to object spawned by DamageDealer to destroy the game object with a delay. It's an expensive operation. If you can destroy your gameObject externally then always use that.
/// </summary>
public sealed class DestroyOnTime : ResettableMonoBehaviour
{
    public float timeOfDeath = 2;

    private float age = 0;

    public override void Start()
    {
        // Nothing to do.
    }

    public override void OnPooled()
    {
        // Nothing to do.
    }

    void OnEnable()
    {
        // Cleared on each enable as well as on reset, so a pooled object always gets its full
        // lifetime.
        age = 0;
    }

    void Update()
    {
        age += Time.deltaTime;
        // Strictly greater: with timeOfDeath 2 the object goes on the first frame after 2 s have
        // passed.
        if (age > timeOfDeath)
        {
            ObjectManager.Destroy(gameObject);
        }
    }

    public override void ResetBehaviour()
    {
        age = 0;
    }
}
