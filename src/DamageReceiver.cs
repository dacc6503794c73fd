using UnityEngine;

/// <summary>
/// When this component is added to a collider or its parent, it will receive
/// information about how much damage was done by DamageDealer to this GameObject.
/// </summary>
public sealed class DamageReceiver : ResettableMonoBehaviour
{
    /// <summary>
    /// Raised by OnDamage; with no subscribers a damage notification is dropped silently.
    /// </summary>
    internal event OnDamageHandler OnDamageEvent;

    private float lastDamageEffectTime = 0f;

    public override void Start()
    {
        // Nothing to do.
    }

    public override void OnPooled()
    {
        // Nothing to do.
    }

    internal void OnDamage(float damage, GameObject dealer, OnEffectRequiredCallbackHandler callback = null)
    {
        if (OnDamageEvent != null)
        {
            OnDamageEvent(damage, dealer, callback);
        }
    }

    internal void SpawnDamageEffect(Effect effectToPlay, Vector3 position)
    {
        // Throttles effects to at most one per 0.2 s of real time, so rapid hits do not stack
        // effects; realtime keeps the throttle working while time is scaled or paused.
        if (Time.realtimeSinceStartup - lastDamageEffectTime > 0.2f)
        {
            lastDamageEffectTime = Time.realtimeSinceStartup;
            Effect newDamageEffect = EffectFactory.SpawnEffect(effectToPlay, position);
            // Parented so the effect follows the damaged object as it moves.
            newDamageEffect.transform.parent = transform;
        }
    }

    public override void ResetBehaviour()
    {
        // Zero lets the first hit after reuse spawn an effect straight away.
        lastDamageEffectTime = 0;
    }
}
