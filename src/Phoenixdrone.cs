/*
 * Drone flying at a fixed fraction of the base plane height, mirroring the player's x across zero
 * each late update.
 */
using UnityEngine;

public sealed class PhoenixDrone : Drone
{
    public float yLevel = 0.1f;

    protected override void Start()
    {
        float flyingHeight = LevelScreenControl.Instance.basePlaneTopY * yLevel;

        transform.position = new Vector3(-Player.Instance.transform.position.x, flyingHeight, 0);

        base.Start();
    }

    void LateUpdate()
    {
        float flyingHeight = LevelScreenControl.Instance.basePlaneTopY * yLevel;

        transform.position = new Vector3(-Player.Instance.transform.position.x, flyingHeight, 0);
    }
}
