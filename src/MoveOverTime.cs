using UnityEngine;
using System;
using Random = UnityEngine.Random;

/// <summary>
/// Attached to an object to have it move a randomly chosen amount between the component parameters.
/// This object will move relative to its immediate parents.
/// </summary>
public sealed class MoveOverTime : ResettableMonoBehaviour
{
    public float xMinSpeed;
    public float xMaxSpeed;
    public float yMinSpeed;
    public float yMaxSpeed;
    public float zMinSpeed;
    public float zMaxSpeed;

    public float maxTotalSpeed = float.PositiveInfinity;

    private Vector3 speed;

    public override void Start()
    {
        // Chosen once in Start; a reused object keeps the same speed, because reset does not pick
        // a new one.
        speed = new Vector3(Random.Range(xMinSpeed, xMaxSpeed), Random.Range(yMinSpeed, yMaxSpeed), Random.Range(zMinSpeed, zMaxSpeed));
        if (speed.magnitude > maxTotalSpeed)
        {
            // Clamps the size and keeps the direction; the default infinity never clamps.
            speed = speed.normalized * maxTotalSpeed;
        }
    }

    private void Update()
    {
        transform.localPosition += speed * Time.deltaTime;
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
