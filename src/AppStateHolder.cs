/*
 * Keeps one persistent app object that drives a scene state machine: splash, then start screen,
 * then level, with retry, and a return to the start screen. The first Awake claims Instance and
 * survives scene loads, while later copies are destroyed in their Start. Scene changes go through
 * loadScene, and the sceneLoaded callback maps the new scene's name to an AppState through
 * InitScene. PersistentState.Running, kept in step with focus and quit, is used to detect crashes.
 * Update runs actions posted from other threads and triggers backend timeouts, registration
 * retries, and backups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class AppStateHolder : MonoBehaviour
{
   internal static AppStateHolder Instance { get; private set; }
   internal AppState state { get; private set; }

   public Texture2D splashSmall;

   internal event EventHandler OnBackendRegistrationDone;
   internal bool IsBackendRegistrationDone { get; private set; }

   internal const string SplashSceneName = "SplashScreen";
   internal const string StartSceneName = "StartScreen";
   internal const string LevelName = "Level";

   private void OnLevelLoad(Scene scene, LoadSceneMode mode)
   {
      saveCurrentScene = scene.name;
      InitScene(scene.name);
   }

   private void InitScene(string sceneName)
   {
      // Only the singleton may change the state.
      if (this != Instance)
         return;
      string scene = sceneName;
      Debug.Log("Scene was loaded: " + scene);
      // Object pools are emptied on every scene load, before the new state is set.
      ObjectManager.ClearPools();
      if (scene == AppStateHolder.SplashSceneName)
         this.onState_SplashScreen();
      else if (scene == AppStateHolder.StartSceneName)
         this.onState_Startscreen();
      else if (scene == AppStateHolder.LevelName)
         this.onState_Level();
      // This clears the flag set by loadScene, so OnEscapePressed starts working again once the
      // new scene has arrived.
      this.IsLoadingOrQuitting = false;
   }

   /// <summary>
   /// Start passes this to InitScene, so the state follows the last loaded scene, or the splash
   /// scene if no load has been reported.
   /// </summary>
   private string saveCurrentScene = SplashSceneName;
   /// <summary>
   /// A duplicate returns from Awake before this is cleared, so it never reacts to focus changes.
   /// </summary>
   private bool ignoringAppFocusUpdatesForStartup = true;
   public bool IsLoadingOrQuitting { get; private set; }
   private bool finalBackendProductsRequested = false;

   void Awake()
   {
      // A second copy does not claim the singleton; its Start destroys it.
      if (Instance != null) // this was just recreated
         return;
      Instance = this;
      DontDestroyOnLoad(gameObject);
      postQueue = new List<Action>();
      Crypt.Initialize();
      // Running is still true only if the last session ended without a focus loss or quit writing
      // false, which is treated as a crash.
      if (PersistentState.Instance.Running)
         recoverFromCrash();
      PersistentState.Instance.Running = true;
      PersistentState.Instance.Persist();
      ignoringAppFocusUpdatesForStartup = false;
      SceneManager.sceneLoaded += OnLevelLoad;
   }

   void Start()
   {
      // will be destroyed anyways: don't do any initialization
      if (Instance != this)
      {
         DestroyImmediate(this.gameObject);
         return;
      }

      UnityPlugin.Instance.InitializePlugin();
      Backend.OnHighscoreLeagueReceived += Backend_OnHighscoreReceived;
      setState_Startup();
   }

   List<Action> postQueue;
   float lastBackendSynchronizationTime = 0.0F;
   float lastBackendTimeoutTime = 0.0F;

   void Update()
   {
      if (postQueue != null)
      {
         Action[] postedActions;
         // The queue is copied and cleared under the lock, and the actions run outside it. This
         // lets actions post new ones without blocking; those run on the next Update, in posting
         // order.
         lock (postQueue)
         {
            postedActions = postQueue.ToArray();
            postQueue.Clear();
         }

         foreach(Action function in postedActions)
            function();
      }

      // Real time is used so these timers keep running even when timeScale is 0.
      if (Time.realtimeSinceStartup - lastBackendTimeoutTime > 5f)
      {
         Backend.TimeoutThreads();
         lastBackendTimeoutTime = Time.realtimeSinceStartup;
      }

      if (Time.realtimeSinceStartup - lastBackendSynchronizationTime > 20f)
      {
         // Registration is retried every 20 seconds until its callback sets
         // IsBackendRegistrationDone.
         if (! IsBackendRegistrationDone)
            tryBackendRegistration();

         if (IsBackendRegistrationDone)
         {
            Backend.BackupPersistentState();
            Backend.LogIngamePurchases();
            if (!Backend.HasProducts)
               Backend.LoadProducts(null, null);
         }
         lastBackendSynchronizationTime = Time.realtimeSinceStartup;
      }
   }

   void OnApplicationFocus(bool hasFocus)
   {
      if (ignoringAppFocusUpdatesForStartup)
         return;

      // Running follows focus, so an app that is killed while unfocused is not counted as a crash
      // on the next launch.
      PersistentState.Instance.Running = hasFocus;
      PersistentState.Instance.Persist();
      if (hasFocus)
         Backend.LogLogin();
      else
         Backend.LogLogout();
   }

   void OnApplicationQuit()
   {
      IsLoadingOrQuitting = true;
      PersistentState.Instance.Running = false;
      PersistentState.Instance.Persist();
      Backend.LogLogout();
   }

   void OnDestroy()
   {
      SceneManager.sceneLoaded -= OnLevelLoad;
   }

   #region STATE_MACHINE
   void loadScene(string name)
   {
      // The flag stays set until InitScene runs for the new scene, and OnEscapePressed is ignored
      // in the meantime.
      IsLoadingOrQuitting = true;
      if (SceneState.Instance != null)
         SceneState.Instance.OnLeavingScene();
      Debug.Log("Loading Scene: " + name);
      SceneManager.LoadSceneAsync(name);
   }

   void UnityPlugin_OnPushNotificationTokenChanged(string token)
   {
      pushNotificationToken = token;
      // A token that arrives before registration is kept here and sent by the registration
      // callback.
      if (!String.IsNullOrEmpty(pushNotificationToken) && IsBackendRegistrationDone)
         Backend.UpdatePushToken(pushNotificationToken);
   }

   void UnityPlugin_OnPushNotificationReceived(string message)
   {
      Debug.Log("Push Notification Received: " + message);
   }

   string pushNotificationToken;

   #region STATE_CHANGE
   internal void OnEscapePressed()
   {
      if (IsLoadingOrQuitting)
         return;
      // When the GUI has nowhere to go back to, Escape quits the app.
      if (! GuiManager.Instance.NavigateBack())
         Application.Quit();
   }

   void setState_Startup()
   {
      state = AppState.Startup;

      Localization.Instance.LoadLanguage(Application.systemLanguage);
      UnityPlugin.Instance.LoadDeviceIdentifiers();
      Payment.Initialize();
      UnityPlugin.Instance.InitializePushNotifications();

      tryBackendRegistration();

      // Startup loads no scene; it only sets the state from the current scene.
      InitScene(saveCurrentScene);
   }

   void recoverFromCrash()
   {
      // crash detected: reset quality level to the lowest
      Debug.LogWarning("PRIOR CRASH DETECTED: RECOVERING");
      // After a crash the quality level is forced to 0 and saved.
      PersistentState.Instance.QualityLevel = 0;
      PersistentState.Instance.Persist();
   }

   void tryBackendRegistration()
   {
      Backend.RegisterOrUpdate((success, wasRegistration, wasUpdate) =>
         {
            // A failed registration stops here and leaves IsBackendRegistrationDone false so
            // Update retries. A failed update, where wasRegistration is false, carries on.
            if (wasRegistration && !success)
               return;

            if (PersistentState.Instance.BackendMightHaveOldSave)
            {
               Backend.TryRecoverPersistentState((recoverSuccess, recoverState) =>
                  {
                     if (recoverSuccess)
                     {
                        // A recovered save replaces local state only if it has a non-empty Name.
                        // Otherwise the flag is cleared and local state is kept. In both cases a
                        // name other than the default "Player" is sent to the backend.
                        if (recoverState.ContainsKey("Name") && !String.IsNullOrEmpty(recoverState["Name"]))
                        {
                           PersistentState.Instance.SetFullPersistentState(recoverState);
                           PersistentState.Instance.BackendMightHaveOldSave = false;
                           PersistentState.Instance.Retrieve();
                           Debug.Log("Persistent state successfully recovered from Backend.");
                        }
                        else
                        {
                           PersistentState.Instance.BackendMightHaveOldSave = false;
                           PersistentState.Instance.Persist();
                           Debug.Log("No previous state was stored in Backend. Living with current state.");
                        }
                        
                        if (PersistentState.Instance.Name != "Player")
                           Backend.SetName(PersistentState.Instance.Name, null);
                     }
                  });
            }

            if (PersistentState.Instance.BestReachedOfflineScore > 0)
            {
               // The offline best score is cleared only after a successful upload, so a failed
               // upload is retried at the next registration. When there is no offline score, a
               // score of 0 is sent instead.
               Backend.SetMyScore(String.Empty, 0, PersistentState.Instance.BestReachedOfflineScore, (setScoreSuccess, newLeagueId) =>
                  {
                     if (setScoreSuccess)
                     {
                        int uploadedScore = PersistentState.Instance.BestReachedOfflineScore;
                        PersistentState.Instance.ClearOfflineScore();
                        PersistentState.Instance.Persist();
                        Debug.Log("A previously reached offline highscore of " + uploadedScore + " was successfully sent to backend.");
                     }
                  });
            }
            else
            {
               Backend.SetMyScore(String.Empty, 0, 0, null);
            }

            // The flag is set before the event fires, so handlers already see registration as
            // done.
            IsBackendRegistrationDone = true;
            if (OnBackendRegistrationDone != null)
               OnBackendRegistrationDone(this, null);
            
            Backend.LogLogin();

            if (!String.IsNullOrEmpty(pushNotificationToken))
               Backend.UpdatePushToken(pushNotificationToken);
            Backend.LoadProducts(null, (lpSuccess) =>
               {
                  if (lpSuccess)
                  {
                     // Product IDs loaded from the backend are passed to the platform plugin to
                     // request store information.
                     var productIds = new List<string>(Backend.ProductsByProductId.Keys);
                     UnityPlugin.Instance.InitializePayment();
                     UnityPlugin.Instance.RequestProductInformationForIds(productIds.ToArray());
                  }
               });

            Backend.GetHighscore(null);
         });
   }

   void Backend_OnHighscoreReceived(bool success)
   {
      if (success)
      {
         foreach (var entry in Backend.HighscoreLeague)
         {
            // The name held by the backend for this player ID replaces the local name.
            if (entry.PlayerId == PersistentState.Instance.PlayerId && entry.Name != PersistentState.Instance.Name)
            {
               PersistentState.Instance.Name = entry.Name;
               PersistentState.Instance.Persist();
            }
         }
      }
   }

   void setState_Splashscreen()
   {
      loadScene(SplashSceneName);
   }

   void setState_Startscreen()
   {
      loadScene(StartSceneName);
   }

   void setState_Level()
   {
      loadScene(LevelName);
   }
   #endregion

   #region STATE_INITIALIZATION
   void onState_SplashScreen()
   {
      state = AppState.Splashscreen;
   }

   void onState_Startscreen()
   {
      state = AppState.Startscreen;
   }

   void onState_Level()
   {
      state = AppState.Level;
   }
   #endregion

   #region STATE_EVENTS
   internal void OnSplashScreenEnded()
   {
      // Each event acts only in its matching state, so late or repeated calls do nothing; for
      // example, OnLevelEnded on the start screen is ignored.
      if (state == AppState.Splashscreen)
         setState_Startscreen();
   }

   internal void OnStartScreenEnded()
   {
      if (state == AppState.Startscreen)
         setState_Level();
   }
   
   internal void OnLevelEnded()
   {
      if (state == AppState.Level)
         setState_Startscreen();
   }

   internal void OnLevelRetry()
   {
      if (state == AppState.Level)
         setState_Level();
   }
   #endregion
   #endregion

   #region PUBLIC_INTERFACE
   /// <summary>
   /// This can be called from any thread; the action runs on the main thread during the next
   /// Update.
   /// </summary>
   internal void PostForMainThread(Action action)
   {
      lock (postQueue)
         postQueue.Add(action);
   }
   #endregion
}
