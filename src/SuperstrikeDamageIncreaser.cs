/*
 * Scales a projectile's damage at Start by game mode level: level 3 with increase 0.5 doubles it.
 */
using UnityEngine;

[RequireComponent(typeof(Projectile))]
public class SuperstrikeDamageIncreaser : ResettableMonoBehaviour
{
    public override void Start()
    {
        GetComponent<Projectile>().damage *= (1 + GameMode.Instance.enemyLifeIncreasePerLevel * (GameMode.Instance.Level - 1));
    }

    public override void OnPooled() { }

    public override void ResetBehaviour() { }
}
