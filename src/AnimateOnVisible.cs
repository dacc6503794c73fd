/*
 * Keeps the object's Animation clips and ParticleSystem still until LifetimeEvents reports that it
 * became visible. After startDelay seconds it rewinds all clips and queues them in order, and it
 * starts particle emission. Start poses the object at the first frame of its first clip, and
 * Update polls startTime, where a value of zero or less means nothing is pending.
 */
using UnityEngine;

[RequireComponent(typeof(LifetimeEvents))]
public sealed class AnimateOnVisible : ResettableMonoBehaviour
{
   private LifetimeEvents lifetimeEvents;
   public float startDelay = 0.0f;

   private string[] animationNames;

   public override void Start()
   {
      this.lifetimeEvents = GetComponent(typeof(LifetimeEvents)) as LifetimeEvents;
      this.lifetimeEvents.OnBecameVisibleEvent += new OnVisibilityEventHandler(visibility_BecameVisible);
      if (this.GetComponent<Animation>() != null)
      {
         base.GetComponent<Animation>().playAutomatically = false;
         // Clip names are stored in the Animation's enumeration order, which is the order Play
         // queues them in.
         this.animationNames = new string[this.GetComponent<Animation>().GetClipCount()];
         int num = 0;
         foreach (AnimationState state in this.GetComponent<Animation>())
         {
            this.animationNames[num] = state.name;
            num++;
         }
         if (this.animationNames[0] == null)
         {
            Debug.LogError("Animations for " + this.name + " needs to be fixed!");
         }
         else
         {
            // The first clip is sampled at time 0 with full weight so the object shows its
            // starting pose, then the clip is disabled again so it does not run before Play.
            AnimationState state2 = this.GetComponent<Animation>()[this.animationNames[0]];
            state2.enabled = true;
            state2.normalizedTime = 0f;
            state2.weight = 1f;
            this.GetComponent<Animation>().Sample();
            state2.enabled = false;
            state2.weight = 0f;
            state2.normalizedTime = 1f;
         }
      }
      if (base.GetComponent<ParticleSystem>() != null)
      {
         base.GetComponent<ParticleSystem>().Stop();
         base.GetComponent<ParticleSystem>().enableEmission = false;
      }
   }

   public override void OnPooled()
   { }

   private void Update()
   {
      // For example, if the object becomes visible at 4.0 s with startDelay 0.5, Play runs on the
      // first frame where Time.time >= 4.5. startTime then drops to -1, so the clips play once per
      // visibility event.
      if ((this.startTime > 0.0f) && (Time.time >= this.startTime))
      {
         this.startTime = -1f;
         this.Play();
      }
   }

   private void Play()
   {
      if (this.animationNames != null)
      {
         foreach (string str in this.animationNames)
         {
            // Each clip is rewound to 0 before it is queued, so reused objects restart their
            // animations rather than resume them.
            this.GetComponent<Animation>()[str].time = 0.0f;
            this.GetComponent<Animation>().PlayQueued(str);
         }
      }
      if (base.GetComponent<ParticleSystem>() != null)
      {
         base.GetComponent<ParticleSystem>().enableEmission = true;
         base.GetComponent<ParticleSystem>().Play();
      }
   }

   private void visibility_BecameVisible(bool inFirstFrame)
   {
      this.startTime = Time.time + this.startDelay;
   }

   private float startTime = -1f;

   public override void ResetBehaviour()
   {
      startTime = 0f;
      // With the names cleared, Play starts only the particles until Start fills animationNames
      // again.
      animationNames = null;
   }
}
