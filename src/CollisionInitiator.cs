/*
 * Reports hits against objects that carry a ColliderControl on the selected layers, through
 * OnCollision, OnCollisionEnd, and OnNoCollision. Without a rigidBody, it casts a ray along -up on
 * every second FixedUpdate. With one, it keeps the body awake and filters Unity's collision
 * callbacks by the layer mask. Events pass the ColliderControl's objectRoot and colliderId.
 */
using System;
using UnityEngine;

public sealed class CollisionInitiator : ResettableMonoBehaviour
{
   /// <summary>
   /// A value of 1 means a raycast, then one skipped frame, so the ray is cast on every second
   /// FixedUpdate.
   /// </summary>
   internal const int RaycastFrameSkipCount = 1;

   public Rigidbody rigidBody;
   public float length = 1.0f;
   public LayerMask collideWithLayers;
   public Color debugRayColor = Color.magenta;

   #region EVENTS

   internal event OnCollisionHandler OnCollision;
   internal event OnCollisionHandler OnCollisionEnd;
   internal event EventHandler OnNoCollision;
   #endregion

   private int skipRaycastForFrames = 0;
   private Vector3 lastStartPosition;

   public override void Start()
   { }

   public override void OnPooled()
   { }
	
   void FixedUpdate() 
   {
      if(rigidBody == null)
      {
         CheckRaycast();
      }
      else
      {
         // Keeping the body awake stops it from sleeping, so OnCollisionStay keeps reporting
         // resting contacts.
         GetComponent<Rigidbody>().WakeUp();
      }
	}

   void OnCollisionEnter(Collision collision)
   {
      var cc = collision.collider.GetComponent<ColliderControl>();
      if (cc != null && doSendCollisionInfo(collision.collider))
      {
         if (OnCollision != null)
            OnCollision(this, cc.objectRoot, collision.contacts[0].point, cc.colliderId);
      }
   }

   void OnCollisionStay(Collision collision)
   {
      var cc = collision.collider.GetComponent<ColliderControl>();
      if (cc != null && doSendCollisionInfo(collision.collider))
      {
         if (OnCollision != null)
            OnCollision(this, cc.objectRoot, collision.contacts[0].point, cc.colliderId);
      }
   }

   void OnCollisionExit(Collision collision)
   {
      try
      {
         Collider collider = collision.collider;
         // If the exit event has no collider, the code falls back to the collider on the other
         // GameObject. Any exception is only logged.
         if (collider == null)
            collider = collision.gameObject.GetComponent<Collider>();
         var cc = collider.GetComponent<ColliderControl>();
         if (cc != null && doSendCollisionInfo(collider))
         {
            if (OnCollisionEnd != null)
               OnCollisionEnd(this, cc.objectRoot, Vector3.zero, cc.colliderId);
         }
      }
      catch(Exception e)
      {
         Debug.LogError(e.Message);
      }
   }

   private bool doSendCollisionInfo(Collider collider)
   {
      return this.IsInLayerMask(collider.gameObject.layer);
   }

   private bool IsInLayerMask(int layer)
   {
      // For example, layer 8 tests bit 256 of the mask.
      return (collideWithLayers.value & (1 << layer)) != 0;
   }

   private void CheckRaycast()
   {
      if (skipRaycastForFrames == 0)
      {
         RaycastHit hit;
         Vector3 pos = this.transform.position;
         // The ray length scales with the transform's up-axis size; a y scale of 2 with length 1
         // gives 2.
         float rayLength = this.transform.localToWorldMatrix.MultiplyVector(Vector3.up).magnitude * length;

         Vector3 stepDiff = pos - lastStartPosition;
         // If the object moved mostly along up by more than 80% of the ray since the last cast,
         // the ray starts further back and gets longer to cover the skipped path. For example,
         // with rayLength 1 and a move of 1.5, extra is 0.7, so the ray starts 0.7 back and is 1.7
         // long.
         if (Vector3.Dot(stepDiff.normalized, this.transform.up) > 0.9f)
         {
            float diffLen = stepDiff.magnitude;
            if (diffLen > rayLength * 0.8f)
            {
               float extraLength = diffLen - rayLength * 0.8f;
               pos -= stepDiff.normalized * extraLength;
               rayLength += extraLength;
            }
         }
         lastStartPosition = pos;
         // A hit on a collider without a ColliderControl raises neither OnCollision nor
         // OnNoCollision.
         if (Physics.Raycast(new Ray(pos, -this.transform.up), out hit, rayLength, this.collideWithLayers))
         {
            var cc = hit.collider.GetComponent<ColliderControl>();
            if (cc != null)
            {
               if (OnCollision != null)
                  OnCollision(this, cc.objectRoot, hit.point, cc.colliderId);
            }
         }
         else
         {
            if (OnNoCollision != null)
               OnNoCollision(this, null);
         }
         Debug.DrawLine(pos, pos + rayLength * (-this.transform.up), debugRayColor);
         skipRaycastForFrames = RaycastFrameSkipCount;
      }
      else
         skipRaycastForFrames--;
	}

   public override void ResetBehaviour()
   {
      skipRaycastForFrames = 0;
      lastStartPosition = Vector3.zero;
   }
}
