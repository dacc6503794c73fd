/*
 * Lets a sound finish after its owner is destroyed or pooled. On the owner's destroy or pool
 * event, it detaches from its parent and stays active. Every 0.2 s it checks the AudioSource and,
 * once it has stopped, either destroys itself (if it had no parent at Start) or deactivates. When
 * the owner is reused, it rewinds and reattaches to the original parent.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public sealed class AudioSlave : ResettableMonoBehaviour
{
   private float nextCheckForSilenceTime;
   public LifetimeEvents ownerLifetime;
   private Transform originalParent;

   public override void Start()
   {
      // A null parent here marks a standalone slave that lives for one sound only.
      originalParent = transform.parent;

      ownerLifetime.OnDestroyOrPooledEvent += ownerLifetime_OnDestroyOrPooledEvent;
      ownerLifetime.OnBeforeReuseEvent += ownerLifetime_OnBeforeReuseEvent;
      ownerLifetime.OnReusedEvent += ownerLifetime_OnReusedEvent;
   }

   public override void OnPooled()
   { }

   void OnDestroy()
   {
      if (ownerLifetime != null)
      {
         ownerLifetime.OnDestroyOrPooledEvent -= ownerLifetime_OnDestroyOrPooledEvent;
         ownerLifetime.OnBeforeReuseEvent -= ownerLifetime_OnBeforeReuseEvent;
         ownerLifetime.OnReusedEvent -= ownerLifetime_OnReusedEvent;
      }
   }

   private void Update()
   {
      if (Time.realtimeSinceStartup > nextCheckForSilenceTime)
      {
         // Real time is used so the 0.2-second silence check also runs while the game is paused.
         nextCheckForSilenceTime = Time.realtimeSinceStartup + 0.2f;
         if (!GetComponent<AudioSource>().isPlaying)
         {
            if (originalParent == null) // there is no original parent: audio slave only lives for single audio source
               Destroy(this.gameObject);
            else
               gameObject.SetActive(false);
         }
      }
   }

   #region OWNER_LIFETIME_EVENTS
   void ownerLifetime_OnDestroyOrPooledEvent(object sender, EventArgs e)
   {
      // Being detached and active, the slave keeps updating after its owner is deactivated, so it
      // can wait for the sound to end.
      transform.parent = null; // inform audio-slave that it does not have to care about owners life-time anymore
      gameObject.SetActive(true);
      enabled = true;
   }

   void ownerLifetime_OnBeforeReuseEvent(object sender, EventArgs e)
   {
      GetComponent<AudioSource>().time = 0;
      // Resetting the timer makes the next Update check for silence at once.
      nextCheckForSilenceTime = 0.0f;
    
      transform.parent = originalParent; // get back original parent
   }

   void ownerLifetime_OnReusedEvent(object sender, EventArgs e)
   { 
      gameObject.SetActive(true);
      enabled = true;

      // The owner is expected to start the AudioSource between OnBeforeReuse and OnReused.
      if(!GetComponent<AudioSource>().isPlaying)
         Debug.LogWarning("Warning: when OnReuseEvent is fired the audio source should already be playing");
   }
   #endregion

   public override void ResetBehaviour()
   { }
}
