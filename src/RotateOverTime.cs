using UnityEngine;

/// <summary>
/// Rotates the object in X,Y,and Z directions when it is attached.
/// </summary>
public sealed class RotateOverTime : ResettableMonoBehaviour
{
    public float primaryRot = 80;
    public float secondaryRot = 40;
    public float tertiaryRot = 20;

    public override void Start()
    {
        // Nothing to do.
    }

    private void Update()
    {
        // Spins about world up, while the other two axes spin in local space, so the tumble
        // changes over time.
        transform.Rotate(new Vector3(0, primaryRot, 0) * Time.deltaTime, Space.World);
        transform.Rotate(new Vector3(secondaryRot, 0, 0) * Time.deltaTime, Space.Self);
        transform.Rotate(new Vector3(0, 0, tertiaryRot) * Time.deltaTime, Space.Self);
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
