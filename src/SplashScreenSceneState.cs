/*
 * Splash scene controller. It hides the cursor and applies the stored quality level, then reports
 * the end of the splash to AppStateHolder after maxDisplayTime, or earlier on a click once
 * minDisplayTime has passed.
 */
using UnityEngine;

public sealed class SplashScreenSceneState : SceneState
{
   public float minDisplayTime = 1f;
   public float maxDisplayTime = 3f;

   float displayStartTime;
   bool userClicked;

   void Awake()
   {
      SceneState.Instance = this;
   }

   void Start()
   {
      InputManager.Instance.SetupCursors(true, false);
      InputManager.Instance.HideCursor();
      QualitySettings.SetQualityLevel(PersistentState.Instance.QualityLevel);
      displayStartTime = Time.realtimeSinceStartup;
   }

   void Update()
   {
      if (Input.GetMouseButtonDown(0))
         userClicked = true;
      float now = Time.realtimeSinceStartup;
      // For example, with min 1 and max 3, a click at 0.5 s ends the splash at 1 s, and with no
      // click it ends at 3 s. Deactivating the object stops Update, so the end is reported only
      // once.
      if (now - displayStartTime > maxDisplayTime || (now - displayStartTime > minDisplayTime && userClicked))
      {
         AppStateHolder.Instance.OnSplashScreenEnded();
         gameObject.SetActive(false);
      }
   }
}
