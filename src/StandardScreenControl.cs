/*
 * Keeps the one camera's aspect and viewport in step with PlatformScreen. Width and height are
 * polled every frame, in the editor too, and the camera is recomputed whenever they change.
 */
using System;
using UnityEngine;


[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class StandardScreenControl : MonoBehaviour
{
   private Vector2 oldParamsSum;

   public static StandardScreenControl Instance
   {
      get;
      private set;
   }

   /// <summary>
   /// A second instance throws instead of replacing the first. OnDestroy only clears Instance when
   /// this object still holds it.
   /// </summary>
   private void Awake()
   {
      if (StandardScreenControl.Instance != null)
      {
         throw new Exception("There can only be one StandardScreenControl");
      }

      StandardScreenControl.Instance = this;

      this.refreshScreenSetup();
      this.GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
   }

   private void OnDestroy()
   {
      if (StandardScreenControl.Instance == this)
      {
         StandardScreenControl.Instance = null;
      }
   }

   private Vector2 sumAllParams()
   {
      // Width and height serve as the change signal, so every resize or rotation is told apart.
      return new Vector2(Screen.width, Screen.height);
   }

   private void Update()
   {
      var newSum = this.sumAllParams();

      if (this.oldParamsSum != newSum)
      {
         this.refreshScreenSetup();
      }
   }

   /// <summary>
   /// The current size is stored right after the update, so the next Update sees no change until
   /// the screen resizes again.
   /// </summary>
   private void refreshScreenSetup()
   {
      PlatformScreen.UpdateScreenParams();
      this.oldParamsSum = this.sumAllParams();
      this.GetComponent<Camera>().aspect = PlatformScreen.GameAspectRatio;
      this.GetComponent<Camera>().rect = PlatformScreen.GameViewport;
   }
}
