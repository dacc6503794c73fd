/*
 * Republishes Unity lifecycle callbacks and the pooling hooks as events so that other code can
 * react without its own behaviour. Each frame it also checks whether visibilityReference lies
 * inside the camera frustum, and it raises the visibility events only on a change. Those events
 * carry a flag that is true only on the first checked frame. ResetBehaviour clears the tracking
 * state so that a reused object reports its visibility again.
 */
using System;
using UnityEngine;

public sealed class LifetimeEvents: ResettableMonoBehaviour
{
    internal event EventHandler OnStartEvent;

    internal event EventHandler OnAwakeEvent;

    internal event EventHandler OnEnableEvent;
    internal event EventHandler OnDisableEvent;
	
    internal event EventHandler OnDestroyEvent;

    internal event EventHandler OnPooledEvent;   
    internal event EventHandler OnDestroyOrPooledEvent;

    internal event EventHandler OnBeforeReuseEvent;
    internal event EventHandler OnReusedEvent;

    internal event OnVisibilityEventHandler OnBecameInvisibleEvent;
    internal event OnVisibilityEventHandler OnBecameVisibleEvent;	
	
    /// <summary>
    /// Only updated while visibilityReference is set; otherwise it stays false.
    /// </summary>
    internal bool IsVisible { get { return wasVisibleLastFrame; } }

    public Renderer visibilityReference;

    bool isFirstFrame;
    bool wasVisibleLastFrame;

    void Awake()
    {
        // Makes the first Update report visibility either way, even though nothing has changed
        // yet.
        isFirstFrame = true;

        if (OnAwakeEvent != null)
            OnAwakeEvent(this, null);
    }

    public override void Start()
    {
        if (OnStartEvent != null)
            OnStartEvent(this, null);
    }

    /// <summary>
    /// Raises both the pooled event and the shared destroy-or-pooled event, so handlers that treat
    /// pooling like destruction only need one subscription.
    /// </summary>
    public override void OnPooled()
    {
        if (OnPooledEvent != null)
            OnPooledEvent(this, null);

        if (OnDestroyOrPooledEvent != null)
            OnDestroyOrPooledEvent(this, null);
    }

    void Update()
    {
        if (visibilityReference != null)
        {
            // Uses the level screen's cached frustum planes when one exists; otherwise it computes
            // the planes from the main camera each frame.
            bool nowVisibleInFrustrum = Utils.IsVisible(
                (LevelScreenControl.Instance != null ? LevelScreenControl.Instance.frustrum : GeometryUtility.CalculateFrustumPlanes(Camera.main)), visibilityReference);
            if (nowVisibleInFrustrum)
            {
                // On the first frame exactly one of the two events fires, whether or not the
                // object is visible, with inFirstFrame set to true.
                if (!wasVisibleLastFrame || isFirstFrame)
                    BecameVisible(isFirstFrame);
            }
            else
            {
                if (wasVisibleLastFrame || isFirstFrame)
                    BecameInvisible(isFirstFrame);
            }

            wasVisibleLastFrame = nowVisibleInFrustrum;
        }

        // Cleared even without a visibility reference, so a renderer assigned later does not get
        // first-frame treatment.
        isFirstFrame = false;
    }

    void OnEnable()
    {
        if (OnEnableEvent != null)
            OnEnableEvent(this, null);
    }
	
    void OnDisable()
    {
        if (OnDisableEvent != null)
            OnDisableEvent(this, null);
    }

    void OnDestroy()
    {
        if (OnDestroyEvent != null)
            OnDestroyEvent(this, null);
        // Destruction also fires the shared event that pooling fires.
        if (OnDestroyOrPooledEvent != null)
            OnDestroyOrPooledEvent(this, null);
    }

    void BecameVisible(bool inFirstFrame)
    {
        if (OnBecameVisibleEvent != null)
            OnBecameVisibleEvent(inFirstFrame);
    }

    void BecameInvisible(bool inFirstFrame)
    {
        if (OnBecameInvisibleEvent != null)
            OnBecameInvisibleEvent(inFirstFrame);
    }

    public void OnBeforeReuse()
    {
        if (OnBeforeReuseEvent != null)
            OnBeforeReuseEvent(this, null);
    }

    public void OnReused()
    {
        if (OnReusedEvent != null)
            OnReusedEvent(this, null);
    }

    /// <summary>
    /// Restores the first-frame state so that the next Update raises a fresh visibility event.
    /// </summary>
    public override void ResetBehaviour()
    {
        isFirstFrame = true;
        wasVisibleLastFrame = false;
    }
}
