using UnityEngine;

[RequireComponent(typeof(LifetimeEvents))]
[RequireComponent(typeof(DestroyOnLeavingPlayfield))]
public sealed class Scenery : PoolableObject
{
    public float speed = 0f;
    public float topPadding = 1f;
    public float bottomPadding = 1f;
    [HideInInspector]
    // Nothing computes it, and NaN made every scheduled spawn time NaN: the pivot counts as the
    // lower visible edge.
    public float bottomVisibilityBound = 0f;
    public int zLayer = 1;

    public Rect spawnRectangle = new Rect(0, 0, 0, 0);

    protected override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        // Moves in world space straight down at speed units per second, whatever the rotation.
        transform.position += Vector3.down * speed * Time.deltaTime;
    }
}
