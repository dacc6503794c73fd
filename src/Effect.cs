/*
 * A visual effect that adds up its age each frame and destroys itself once that age reaches
 * dyingAge.
 */
using UnityEngine;
[RequireComponent(typeof(LifetimeEvents))]
public sealed class Effect : MonoBehaviour {
	private float age = 0;
	public float dyingAge = 2f;
	void Update()
	{
			age += Time.deltaTime;
			if (age >= dyingAge) {
				ObjectManager.Destroy(this.gameObject);
				return;
			}
	}
}
