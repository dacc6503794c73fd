using System;
using UnityEngine;

/// <summary>
/// A MonoBehaviour that also allows for some initialization and cleanup when it is instantiated and returned to a pool for reuse.
/// Because this is a MonoBehaviour and Monobehaviours can only use the Start method for initialization, this class re-declares the Start method 
/// and expects all inheriting classes to not use it.
/// </summary>
public abstract class ResettableMonoBehaviour : MonoBehaviour
{
    /// <summary>
    /// Monobehaviours can only use Start for an initialization method, but we also need to be able to reuse objects
    /// when they have been given away to the pool.
    /// This method has been deprecated because it will not get called for reused game objects.
    /// </summary>
    public virtual void Start()
    {
        // Throws so any subclass that forgets to override Start fails loudly, since pooled reuse
        // needs ResetBehaviour and OnPooled instead.
        throw new Exception("You must override Start for any ResettableMonoBehaviour. You must NOT call base.Start() when base is ResettableMonoBehaviour.");
    }

    /// <summary>
    /// Called when the object goes back to the pool; event handlers should be removed here.
    /// </summary>
    public abstract void OnPooled();

    /// <summary>
    /// Called on reuse so that state returns to its first-spawn values.
    /// </summary>
    public abstract void ResetBehaviour();
}
