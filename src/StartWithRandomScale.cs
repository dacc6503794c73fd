using UnityEngine;

/// <summary>
/// Attach this component to an object that you want to have an initial random scale chosen when the application starts.
/// </summary>
public sealed class StartWithRandomScale : ResettableMonoBehaviour
{
    public float minScale = 1f;
    public float maxScale = 1f;

    public override void Start()
    {
        // One factor on all axes, so proportions stay the same; the default 1 to 1 leaves the
        // scale unchanged.
        transform.localScale = Vector3.one * Random.Range(minScale, maxScale);
    }

    public override void OnPooled()
    {
        // Nothing to do.
    }

    public override void ResetBehaviour()
    {
        // Nothing to do.
    }
}
