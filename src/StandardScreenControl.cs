using System;
using UnityEngine;


/// <summary>
/// Keeps the camera's aspect and viewport in step with the screen size; only one instance may
/// exist.
/// </summary>
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class StandardScreenControl : MonoBehaviour
{
   private float oldParamsSum;

   public static StandardScreenControl Instance
   {
      get;
      private set;
   }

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

   private float sumAllParams()
   {
      // The difference serves only as a change signal: a rotation from 1920x1080 to 1080x1920
      // flips its sign, but two sizes with the same difference are not told apart.
      return Screen.width - Screen.height;
   }

   private void Update()
   {
      var newSum = this.sumAllParams();

      if (this.oldParamsSum != newSum)
      {
         this.refreshScreenSetup();
      }
   }

   private void refreshScreenSetup()
   {
      PlatformScreen.UpdateScreenParams();
      // The signal is stored after UpdateScreenParams, so Update will not refresh again until the
      // screen changes.
      this.oldParamsSum = this.sumAllParams();
      this.GetComponent<Camera>().aspect = PlatformScreen.GameAspectRatio;
      this.GetComponent<Camera>().rect = PlatformScreen.GameViewport;
   }
}
