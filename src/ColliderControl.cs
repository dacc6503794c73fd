/*
 * Keeps the collider off at start and while the root object is invisible, turning it on only when
 * the root's LifetimeEvents report it visible. If the root has no LifetimeEvents, the collider is
 * left as it is. CollisionInitiator reads objectRoot and colliderId to fill its events.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public sealed class ColliderControl : MonoBehaviour
{
   public GameObject objectRoot;
   public object colliderId;

   void Start()
   {
      LifetimeEvents lifetime = objectRoot.GetComponent<LifetimeEvents>();
      if (lifetime != null)
      {
         lifetime.OnStartEvent += OnStart;
         lifetime.OnBecameVisibleEvent += BecameVisible;
         lifetime.OnBecameInvisibleEvent += BecameInvisible;
      }
   }

   void OnStart(object sender, System.EventArgs args)
   {
      GetComponent<Collider>().enabled = false;
   }

   void BecameVisible(bool inFirstFrame)
   {
      GetComponent<Collider>().enabled = true;
   }

   void BecameInvisible(bool inFirstFrame)
   {
      GetComponent<Collider>().enabled = false;
   }
}
