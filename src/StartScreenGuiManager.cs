/*
 * Start-screen GUI manager that opens its windows in response to button handlers and public entry
 * points. It also relays the main-menu visibility to newGUI. Highscore and shop first try to fetch
 * missing backend data, then open the window or show an offline popup. NavigateBack closes the
 * current window unless it is the start window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public sealed class StartScreenGuiManager : GuiManager
{
   public bool ShowFPS;
   public Animation LoadingAnimation;
   public GuiSetup LoadingScreenSetup;
   public GuiSetup StartScreenSetup;
   public GuiSetup CouponScreenSetup;
   public GuiSetup SettingsScreenSetup;
   public GuiSetup HighscoreScreenSetup;
   public GuiSetup ShopScreenSetup;
   public GuiSetup ShopItemProtoypeSetup;
   public GuiSetup RankElementSetup;
   public GuiSetup ChangeNameWindowSetup;
   public GuiSetup HelpScreenSetup;
   public GuiSetup CreditsSetup;

   public NewGUI newGUI;

   private Dictionary<string, GuiElement> startScreenContent;

   internal SettingsWindow settingsWindow;
   private ShopWindow shopWindow;
   private HighscoreWindow highscoreWindow;
   private ChangeNameWindow changeNameWindow;
   private HelpWindow helpWindow;
   private StartScreenWindow startScreenWindow;
   private LoadingWindow loadingWindow;
   private CreditsWindow creditsWindow;
   private CouponWindow couponWindow;

   private GuiWindow window;
   private StartScreenGuiState state;
   private GuiElement fpsLabel;
   private FPSTracker fpsTracker;

   internal event System.EventHandler OnStartClicked;

   internal StartScreenGuiState State
   {
      get
      {
         return this.state;
      }
   }

   private void Start()
   {
      this.guiCamera.OnPostRenderEvent += this.cameraEventProvider_OnPostRenderEvent;
   }

   protected override void OnDestroy()
   {
      base.OnDestroy();
   }

   /// <summary>
   /// Building the GUI only resets state to Off. Each handler dereferences its window field
   /// directly, so that field must be assigned before its button can fire.
   /// </summary>
   protected override void buildGui()
   {
      this.state = StartScreenGuiState.Off;
   }

   protected override void OnCleanUp()
   {
   }

   /// <summary>
   /// Public entry points reuse the private handlers with null arguments.
   /// </summary>
   public void StartGame()
   {
      this.startButton_OnClicked(this, null);
   }

   private void startButton_OnClicked(object sender, System.EventArgs args)
   {
      this.loadingWindow.Open();
      if (this.OnStartClicked != null)
      {
         this.OnStartClicked(this, null);
      }
   }

   public void helpButton_OnClicked()
   {
      this.helpWindow.Open();
   }

   private void creditsButton_OnClicked(object sender, System.EventArgs args)
   {
      this.creditsWindow.Open();
   }

   private void couponButton_OnClicked(object sender, System.EventArgs args)
   {
      this.couponWindow.Open();
   }

   /// <summary>
   /// Without a league, an empty score submission is sent to obtain one. The callback rechecks
   /// HasHighscoreLeague instead of trusting its success flag.
   /// </summary>
   private void highscoreButton_OnClicked(object sender, System.EventArgs args)
   {
      if (!Backend.HasHighscoreLeague)
      {
         Backend.SetMyScore(string.Empty, 0, 0, delegate(bool success, string newLeagueId)
         {
            if (Backend.HasHighscoreLeague)
            {
               this.highscoreWindow.Open();
            }
            else
            {
               this.window_OnShowPopup(this, string.Empty, "error/offline", null, null, null, false);
            }
         });
      }
      else
      {
         this.highscoreWindow.Open();
      }
   }

   public void ShowSettings()
   {
      this.settingsButton_OnClicked(this, null);
   }

   private void settingsButton_OnClicked(object sender, System.EventArgs args)
   {
      newGUI.ShowMainMenu(false);
      this.settingsWindow.Open();
   }

   /// <summary>
   /// The shop needs products and a connection. Otherwise products are loaded in
   /// Backend.ProductCurrency and both conditions are checked again in the callback.
   /// </summary>
   private void shopButton_OnClicked(object sender, System.EventArgs args)
   {
      if (Backend.HasProducts && Backend.IsConnected)
      {
         this.shopWindow.Open();
      }
      else
      {
         Backend.LoadProducts(Backend.ProductCurrency, delegate(bool success)
         {
            if (Backend.HasProducts && Backend.IsConnected)
            {
               this.shopWindow.Open();
            }
            else
            {
               this.window_OnShowPopup(this, string.Empty, "error/offline", null, null, null, false);
            }
         });
      }
   }

   public void ShowMainMenu()
   {
      newGUI.ShowMainMenu(true);
   }

   private void settingsWindow_OnChangeNameButtonClicked(object sender, System.EventArgs e)
   {
      this.changeNameWindow.Open();
   }

   internal override bool NavigateBack()
   {
      newGUI.ShowMainMenu(true);

      GuiWindow window = this.GetCurrentWindow();

      // Returns false on the start window, or with no window open, so the caller handles back
      // itself; any other window is closed and the press counts as handled.
      if (window == null || window.GetType() == typeof(StartScreenWindow))
      {
         return false;
      }

      // Queried again rather than reusing the local window, which holds the same window unless
      // something changed in between.
      if (this.GetCurrentWindow() != null)
      {
         this.GetCurrentWindow().Close();
      }

      return true;
   }

   /// <summary>
   /// Switching to the Level state removes every child of the page.
   /// </summary>
   internal void ShowTitleScreenGui()
   {
      this.state = StartScreenGuiState.Level;
      this.page.RemoveAllChildren();
   }

   protected override void OnUpdate()
   {
   }
}
