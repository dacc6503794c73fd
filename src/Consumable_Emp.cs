using UnityEngine;

/// <summary>
/// EMP pickup: grants a consumable that disables visible enemies that still allow EMP.
/// </summary>
public sealed class Consumable_Emp : Loot
{
	public Effect empEffect, enemyEffect;
	public int amount = 3;
	public MovementSchedule empMovement;
	public int iconID;

	// How common this is to drop:
	public int chanceOfDrop = 300;
	public int minKillsBeforeDrop = 10;
	public int maxKillsBeforeDrop = 100;


	internal override void OnCollected()
	{
		// The delegate runs each time the consumable is used, not on pickup.
		Player.Instance.SetConsumable(this.iconID, "Emp", delegate {
			if(this.empEffect != null) {
				EffectFactory.SpawnEffect(this.empEffect, Player.Instance.transform.position);
			}
			this.FireEmp();
		}, this.amount);
		base.OnCollected();
	}

	internal override int GetCurrentChanceOfDrop()
	{
		return this.chanceOfDrop;
	}

	internal override void GetCurrentGuaranteedDropCounter(out string counter, out int notBefore, out int notAfter)
	{
		counter = "emp";
		notBefore = this.minKillsBeforeDrop;
		notAfter = this.maxKillsBeforeDrop;
	}

	private void FireEmp() {
		
		foreach(Enemy enemy in ObjectManager.Enemies) {
			if(enemy == null)
				continue;
			
			
			if(!enemy.AllowEmp)
				continue;

			// Only enemies currently visible are affected.
			if(!enemy.GetComponent<LifetimeEvents>().IsVisible)
				continue;

			// Trigger a EMP-effect on the enemy if set for the consumable:
			if(this.enemyEffect != null) {
				Vector3 effectPos = enemy.transform.position;
				// Push effect to the front so it's in front of the turret:
				effectPos.z -= 0.5f;
				Effect newEffect = EffectFactory.SpawnEffect(this.enemyEffect, effectPos);
				// Let the enemy and effect stay together for animation:
				newEffect.transform.parent = enemy.transform;
			}

			// Clearing AllowEmp makes each enemy EMP-able at most once.
			enemy.AllowEmp = false;
			enemy.isEMPed = true;
			enemy.GetComponent<MovementController>().SetMovementSchedule(this.empMovement);

			// Disable all guns and forcefully reset them:
			foreach(Gun gun in enemy.GetComponentsInChildren<Gun>()) {
				gun.enabled = false;
				gun.DoReset();
			}

			// Stop.
			foreach (Animation animation in enemy.GetComponentsInChildren<Animation> ()) {
				animation.Stop ();
			}

			// Blacken all materials for EMP look:
			foreach(Renderer renderer in enemy.GetComponentsInChildren<MeshRenderer>()) {
				// renderer.material gives per-renderer material instances, so the darkening
				// touches only this enemy. Halving RGB again on every later hit is prevented by
				// the AllowEmp flag.
				if (renderer.material.HasProperty ("_Color")) {
					Color materialColor = renderer.material.color;
					materialColor.r *= 0.5f;
					materialColor.g *= 0.5f;
					materialColor.b *= 0.5f;
					renderer.material.color = materialColor;
				}
			}
		}
	}
}
