using UnityEngine;

/// <summary>
/// This component triggers a random rotation when it is attached.
/// </summary>
public sealed class StartWithRandomOrientation : ResettableMonoBehaviour
{
    /// <summary>
    /// Random rotation in X, Y, Z directions based on these values.
    /// </summary>
    public float xMinAngle = -180f;
    public float xMaxAngle = 180f;
    public float yMinAngle = -180f;
    public float yMaxAngle = 180f;
    public float zMinAngle = -180f;
    public float zMaxAngle = 180f;

    /// <summary>
    /// The largest possible rotation that can be enacted, default is infinity.
    /// If the resultant rotation is bigger than this magnitude it will be normalized.
    /// </summary>
    public float maxTotalRotation = float.PositiveInfinity;

    public override void Start()
    {
        Vector3 angle = new Vector3(
            Random.Range(xMinAngle, xMaxAngle),
            Random.Range(yMinAngle, yMaxAngle),
            Random.Range(zMinAngle, zMaxAngle)
        );

        // The three angles are clamped together as one vector: with a limit of 90, (120, 0, 160)
        // becomes (54, 0, 72).
        if (angle.magnitude > maxTotalRotation)
        {
            angle = angle.normalized * maxTotalRotation;
        }
        // Multiplied onto the current rotation, so it adds to the prefab rotation instead of
        // replacing it. Note the z axis is Vector3.back.
        transform.localRotation *= Quaternion.AngleAxis(angle.x, Vector3.right) * Quaternion.AngleAxis(angle.y, Vector3.up) * Quaternion.AngleAxis(angle.z, Vector3.back);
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
