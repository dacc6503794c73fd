/*
 * Continuous beam weapon. Child CollisionInitiators report a hit point or no hit; the beam grows
 * toward that point at travelSpeed while activated and shrinks while deactivated, and only while
 * its tip reaches a DamageReceiver does it deal the gun attachment's damage per second. Beam
 * scale, texture tiling and the impact marker update only when the length changes.
 */
using UnityEngine;

[RequireComponent(typeof(GunAttachment))]
public sealed class Laser : MonoBehaviour, IActivatable
{
    public Renderer beamRenderer;
    public GameObject beam;
    public GameObject impact;

    public Effect structureHitEffect;
    public Effect shieldHitEffect;

    public float maxLength = 3;
    public float textureYScale = 1;
    public float travelSpeed = 1;

    private GunAttachment gunAttachment;

    public bool IsActivated { get; private set; }

    DamageReceiver target;
    CollisionInitiator[] collisionInitiators;
    Vector3 targetPosition;

    float currentLength;
    float oldLength;

    internal bool IsColliding { get { return (target != null && reachesTarget); } }

    bool reachesTarget;

    private float lastHitEffectTime;

	void Awake ()
	{
		// Starts activated, so the beam extends as soon as it exists.
		Activate();
	}

    void Start ()
    {
        gunAttachment = GetComponent<GunAttachment>();

        collisionInitiators = GetComponentsInChildren<CollisionInitiator>();
        foreach (CollisionInitiator initiator in collisionInitiators)
        {
            initiator.OnCollision += initiator_OnCollision;
            initiator.OnNoCollision += initiator_OnNoCollision;
            // Each initiator probes up to the beam's full length.
            initiator.length = maxLength;
        }

        // A near-zero scale hides the beam until updateBeam first sizes it.
        beam.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
    }

    void Update()
    {
        updateBeam();

        if (target != null && reachesTarget)
        {
            if (!impact.activeInHierarchy)
            {
                impact.SetActive(true);
            }

            target.OnDamage(gunAttachment.damage * Time.deltaTime, gameObject, delegate (HitEffectType effectType)
            {
                Effect prototype = (effectType == HitEffectType.ShieldHit) ? shieldHitEffect : structureHitEffect;
                // Hit effects are limited to about three per second.
                if (prototype != null && (Time.time - lastHitEffectTime > 0.3333f))
                {
                    lastHitEffectTime = Time.time;
                    Effect effect = EffectFactory.SpawnEffect(prototype, targetPosition);
                    // Parented to the target so the effect moves with it.
                    effect.transform.parent = target.transform;
                }
            });
        }
        else
        {
            if (impact.activeInHierarchy)
            {
                impact.SetActive(false);
            }
        }
    }

    public void Activate()
    {
        IsActivated = true;
    }

    public void Deactivate()
    {
        IsActivated = false;
    }

    internal void initiator_OnCollision(CollisionInitiator sender, GameObject collider, Vector3 position, object colliderId)
    {
        targetPosition = position;
        target = collider.GetComponent<DamageReceiver>();

        sender.debugRayColor = Color.green;
    }

    void initiator_OnNoCollision(object sender, System.EventArgs e)
    {
        // With no hit the aim point lies maxLength along the negative up axis, so the beam extends
        // to full length.
        targetPosition = transform.position + (-transform.up * maxLength);
        target = null;

        (sender as CollisionInitiator).debugRayColor = Color.magenta;
    }

    private void updateBeam()
    {
        Vector3 distanceToTarget = (targetPosition - transform.position);
        float distance = distanceToTarget.magnitude;

        if (IsActivated)
        {
            if (currentLength < distance)
            {
                // Example: distance 2, length 1.95, travelSpeed 6 at 60 frames per second adds
                // 0.1, and the length is clamped to 2.
                currentLength += travelSpeed * Time.deltaTime;
                if (currentLength > distance)
                {
                    currentLength = distance;
                }
            }
        }
        else
        {
            if (currentLength > 0)
            {
                currentLength = Mathf.Max(currentLength - travelSpeed * Time.deltaTime, 0);
            }
        }

        // The beam counts as reaching only once its length covers the whole distance to the aim
        // point.
        if (currentLength >= distance)
        {
            currentLength = distance;
            reachesTarget = true;
        }
        else
        {
            reachesTarget = false;
        }

        // Skips material and scale writes when the length barely changed.
        if (Mathf.Abs(oldLength - currentLength) > 0.001f)
        {
            beam.transform.localScale = new Vector3(1f, currentLength, 1f);

            // Texture repeats along the beam: length 3 with textureYScale 1 tiles the texture
            // three times.
            beamRenderer.material.mainTextureScale = new Vector2(beamRenderer.material.mainTextureScale.x,
                                                                      currentLength / textureYScale);
            impact.transform.position = targetPosition;

            oldLength = currentLength;
        }
    }
}
