/*
 * Start screen controller. It registers itself as SceneState, shows the preferred cursor, sets
 * timeScale back to 1, and applies the stored quality and music settings. It refreshes the
 * highscore every HighscoreUpdateTime seconds and forwards GUI events to AppStateHolder or the
 * settings.
 */
using System;
using UnityEngine;

public sealed class StartScreenSceneState : SceneState
{
   public StartScreenGuiManager gui;
   public float HighscoreUpdateTime = 10.0f;

   private float lastHighscoreUpdateTime = 0;

   void Awake()
   {
      SceneState.Instance = this;
   }

   void Start()
   {
      InputManager.Instance.SetupCursors(true, true);
      InputManager.Instance.ShowPreferredCursor();

      // Resetting timeScale makes time-based behaviour run at normal speed here, whatever the
      // previous scene set.
      Time.timeScale = 1.0f;
      QualitySettings.SetQualityLevel(PersistentState.Instance.QualityLevel);
      if (GetComponent<AudioSource>() != null)
      {
         GetComponent<AudioSource>().enabled = true;
         GetComponent<AudioSource>().mute = !PersistentState.Instance.MusicEnabled;
      }
   }

   void Update()
   {
      // A new start screen begins with lastHighscoreUpdateTime at 0, so once Time.time has passed
      // HighscoreUpdateTime, the first Update fetches the highscore at once; after that, for
      // example, it refreshes every 10 s.
      if (Time.time - lastHighscoreUpdateTime > HighscoreUpdateTime)
      {
         Backend.GetHighscore(null);
         lastHighscoreUpdateTime = Time.time;
      }
   }

   #region EVENTS_FROM_GUI
   void gui_OnStartClicked(object sender, EventArgs e)
   {
      AppStateHolder.Instance.OnStartScreenEnded();
   }

   public void gui_OnQualityLevelChanged(object sender, EventArgs e)
   {
      Debug.Log("Setting quality level: " + PersistentState.Instance.QualityLevel);
      // The GUI has already stored the new level in PersistentState; this applies it to the
      // running game.
      QualitySettings.SetQualityLevel(PersistentState.Instance.QualityLevel);
   }

   public void gui_OnMusicSettingsChanged(object sender, EventArgs e)
   {
      GetComponent<AudioSource>().mute = !PersistentState.Instance.MusicEnabled;
   }
   #endregion
}
