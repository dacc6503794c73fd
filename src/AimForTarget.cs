/*
 * Turns this object about its z axis toward the target reported by a TargetSelector, moving at
 * most maxRotationSpeed degrees per second. When the target is lost, it waits idleDelaySeconds and
 * then turns back to idleOrientation. IsAdjusting is true while a turn is still being clamped by
 * the speed limit, and false once the wanted angle has been reached.
 */
using UnityEngine;

public sealed class AimForTarget : ResettableMonoBehaviour
{
   public TargetSelector targetProvider;

   public float maxRotationSpeed = 10f;
   public float idleDelaySeconds = 0.5f;
   public float idleOrientation = 0f;

   private float idleTime;

   internal bool IsAdjusting { get; private set; }

   public override void Start()
   {
      if (targetProvider == null)
         targetProvider = GetComponent<TargetSelector>();
      
      if (targetProvider == null)
         Debug.LogError("No target provider found for AimForTarget.");
   }

   public override void OnPooled()
   { }

   void OnDisable()
   {
      // Being disabled marks the aim as not settled; only a later Update that reaches the wanted
      // angle, or ResetBehaviour, clears the flag again.
      IsAdjusting = true;
   }

	void Update()
   {
      GameObject target = targetProvider.target;
      float wantedRotation;
      if(target != null)
      {
         Vector3 targetPos = target.transform.position;
         var enemy = target.GetComponent<Enemy>();
         if (enemy != null && enemy.aimTargetOffset.sqrMagnitude > 0.1f)
         {
            targetPos += enemy.transform.rotation * enemy.aimTargetOffset;
         }

         Vector3 v = targetPos - transform.position;

         // Asin of the normalized y gives -90..90 degrees, and adding 90 maps it to 0..180. For
         // example, v=(1,0,0) gives 90, and v=(0,1,0) gives 180. The sign is then flipped for
         // targets on the left, so v=(-1,0,0) gives -90.
         wantedRotation = 90.0f + Mathf.Asin(v.y/v.magnitude) * Mathf.Rad2Deg;

         if (v.x < 0.0f)
            wantedRotation = -wantedRotation;

         // The idle deadline moves forward on every frame the target is seen, so the idle turn
         // starts only idleDelaySeconds after the target was last seen.
         idleTime = Time.time + idleDelaySeconds;
      }
      else
      {
         if (idleTime < Time.time)
            wantedRotation = idleOrientation;
         else
            return;
      }

      float rotationDelta = Mathf.DeltaAngle(transform.rotation.eulerAngles.z, wantedRotation);
      float rotationDeltaSign = Mathf.Sign(rotationDelta);
      float rotationDeltaAbs = Mathf.Abs(rotationDelta);

      float actualRotation;
      // The wanted angle snaps when it is within one frame's step. For example, with speed 10 and
      // deltaTime 0.02 the step is 0.2 degrees: a delta of 0.1 snaps and clears IsAdjusting, while
      // a delta of 5 turns only 0.2.
      if(rotationDeltaAbs < maxRotationSpeed * Time.deltaTime)
      {
         actualRotation = rotationDeltaAbs * rotationDeltaSign;
         IsAdjusting = false;
      }
      else
      {
         actualRotation = maxRotationSpeed * Time.deltaTime * rotationDeltaSign;
         IsAdjusting = true;
      }
      transform.rotation *= Quaternion.Euler(0, 0, actualRotation);
	}


   public override void ResetBehaviour()
   {
      IsAdjusting = false;
      idleTime = 0.0f;
   }
}
