using UnityEngine;

/// <summary>
/// Attached to a game object to have it destroy itself shortly after it leaves the screen.
/// </summary>
public sealed class DestroyOnLeavingPlayfield : ResettableMonoBehaviour
{
    /// <summary>
    /// In playfield units, not pixels: x spans -0.5 to 1.5 and y spans -0.2 to 1.2, a margin beyond
    /// the visible area.
    /// </summary>
    public Rect playfieldScreenRect = new Rect(-0.5f, -0.2f, 2.0f, 1.4f);

    /// <summary>
    /// How long (sec) should this object be allowed to be outside the playfield before it gets destroyed?
    /// </summary>
    public float toleranceSecs = 5f;

    /// <summary>
    /// Is this object allowed to leave the playfield at this time.
    /// </summary>
    private bool allowPlayfieldBorderDestroy = false;

    private float toleranceUsed = 0f;

    public override void Start()
    {
        LifetimeEvents events = GetComponent<LifetimeEvents>();
        // Without a visibility reference the events never fire, so the border check is armed from
        // the start.
        if(events != null && events.visibilityReference != null)
        {
            events.OnBecameVisibleEvent += lifetimeEvents_OnBecameVisibleEvent;
            events.OnBecameInvisibleEvent += lifetimeEvents_OnBecameInvisibleEvent;
        }
        else
        {
            // If we can't get the events it means that this object has always been on screen!
            allowPlayfieldBorderDestroy = true;
        }
    }

    public override void OnPooled()
    {
        // Unsubscribes so a pooled object reused later does not get the handlers added twice.
        LifetimeEvents events = GetComponent<LifetimeEvents>();
        if (events != null && events.visibilityReference != null)
        {
            events.OnBecameVisibleEvent -= lifetimeEvents_OnBecameVisibleEvent;
            events.OnBecameInvisibleEvent -= lifetimeEvents_OnBecameInvisibleEvent;
        }
    }

    private void lifetimeEvents_OnBecameVisibleEvent(bool inFirstFrame)
    {
        allowPlayfieldBorderDestroy = false;
    }

    private void lifetimeEvents_OnBecameInvisibleEvent(bool inFirstFrame)
    {
        allowPlayfieldBorderDestroy = true;
    }

    private void Update()
    {
        Vector3 playfieldPos = LevelScreenControl.Instance.GetPlayfieldPosition(transform.position);
        if(allowPlayfieldBorderDestroy)
        {
            // Inclusive bounds: a position exactly on an edge counts as inside and resets the
            // tolerance.
            if (!(playfieldPos.x < playfieldScreenRect.xMin)
                && !(playfieldPos.x > playfieldScreenRect.xMax)
                && !(playfieldPos.y < playfieldScreenRect.yMin)
                && !(playfieldPos.y > playfieldScreenRect.yMax))
            {
                toleranceUsed = 0;
            }
            else
            {
                // Tolerance builds up only while outside continuously; one frame inside sets it
                // back to zero.
                toleranceUsed += Time.deltaTime;
                if (toleranceUsed > toleranceSecs)
                {
                    ObjectManager.Destroy(gameObject);
                }
            }
        }
        else
        {
            // This 0-s out the toleranceUsed when the object spawned off screen so that once it has a chance to go on screen it starts with a fresh toleranceUsed
            toleranceUsed = 0;
        }
    }

    public override void ResetBehaviour()
    {
        toleranceUsed = 0;
    }
}
