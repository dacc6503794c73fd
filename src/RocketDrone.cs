/*
 * Drone parented to the player and held at a fixed local offset every frame.
 */
using UnityEngine;

public sealed class RocketDrone : Drone
{
    public Vector3 offsetToPlayer;

    protected override void Start()
    {
        this.transform.parent = Player.Instance.transform;
        transform.localPosition = offsetToPlayer;

        base.Start();
    }

    void Update()
    {
        transform.localPosition = offsetToPlayer;
    }
}
