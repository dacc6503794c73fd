/*
 * Shows and edits player settings: touch control mode and joystick sensitivity, sound, music, push
 * notifications, detail level, player name and premium balance. Each click handler flips or cycles
 * a value on the PersistentState singleton and calls Persist. It then either redraws its own row
 * or raises an event for the owner to act on. refreshControls rebuilds every row from
 * PersistentState and runs on Open and on each PersistentState.OnChanged. Backend connectivity
 * changes switch the name button on and off. The constructor subscribes to those shared events and
 * dispose removes the subscriptions.
 */
using UnityEngine;


internal sealed class SettingsWindow : GuiWindow
{
   private static float controlSensitivity;

   /// <summary>
   /// Detail levels the Details button cycles through, in ascending order. RefreshDetailValues also
   /// uses entries 0 to 2 as upper bounds for its labels, so both methods depend on this same
   /// ordering.
   /// </summary>
   private int[] qualityLevels = new int[] { 0, 1, 3, 4 };

   /// <summary>
   /// Each key looked up in windowContent must exist in the guiSetup tree. The replacers added for
   /// Control_Text and Name_Label read PersistentState each time they run, so their placeholders
   /// follow later changes. Example: with sensitivity 2.5, %multiplier% becomes 2.5.
   /// </summary>
   internal SettingsWindow(GuiPage page, GuiSetup guiSetup)
      : base(page, guiSetup)
   {
      this.windowContent["Back_Button"].OnClicked += this.closeButton_OnClicked;
      this.windowContent["Sound_Button"].OnClicked += this.soundButton_OnClicked;
      this.windowContent["Music_Button"].OnClicked += this.musicButton_OnClicked;
      this.windowContent["Details_Button"].OnClicked += this.detailsButton_OnClicked;
      this.windowContent["Notifications_Button"].OnClicked += this.notificationButton_OnClicked;
      this.windowContent["Premium_Button"].OnClicked += this.shopButton_OnClicked;
      this.windowContent["Control_Button"].OnClicked += this.switchControls_OnButtonClicked;
      (((TextGuiContent)this.windowContent["Control_Text"].Content).replacers).Add(delegate(GuiElement container, string origText)
      {
         return origText.Replace("%multiplier%", PersistentState.Instance.PlayerJoystickSensitivity.ToString());
      });
      ((TextGuiContent)this.windowContent["PremiumBalance_Label"].Content).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");
      ((TextGuiContent)this.windowContent["Name_Label"].Content).Text = "settings/name";
      ((TextGuiContent)this.windowContent["Name_Label"].Content).replacers.Add(delegate(GuiElement container, string origText)
      {
         return origText.Replace("%name%", PersistentState.Instance.Name);
      });
      // Renaming is tied to connectivity. The button starts disabled while Backend is offline, and
      // both Backend_OnConnectivityChanged and refreshControls keep that flag current.
      this.windowContent["Name_Button"].OnClicked += this.nameButton_OnClicked;
      ((ButtonBehaviour)this.windowContent["Name_Button"].GetBehaviour()).Disabled = !Backend.IsConnected;
      // These events keep a reference to this window, so dispose removes both handlers.
      PersistentState.Instance.OnChanged += this.PersistentState_OnChanged;
      Backend.OnConnectivityChanged += this.Backend_OnConnectivityChanged;
   }

   internal event System.EventHandler OnShopButtonClicked;

   internal event System.EventHandler OnPlayerControlsClicked;

   internal event System.EventHandler OnQualityLevelClicked;

   internal event System.EventHandler OnChangeNameButtonClicked;

   internal event System.EventHandler OnMusicButtonClicked;

   protected override void dispose()
   {
      PersistentState.Instance.OnChanged -= this.PersistentState_OnChanged;
      Backend.OnConnectivityChanged -= this.Backend_OnConnectivityChanged;
      base.dispose();
   }

   internal override void Open()
   {
      base.Open();
      this.refreshControls();
   }

   private void PersistentState_OnChanged(object sender, System.EventArgs e)
   {
      this.refreshControls();
   }

   /// <summary>
   /// Reads Backend.IsConnected rather than the hasConnection argument. The disabled flag it sets
   /// also decides what nameButton_OnClicked does.
   /// </summary>
   private void Backend_OnConnectivityChanged(bool hasConnection)
   {
      ((ButtonBehaviour)this.windowContent["Name_Button"].GetBehaviour()).Disabled = !Backend.IsConnected;
   }

   /// <summary>
   /// The premium format groups digits and always keeps one, so 0 prints as 0 and 1234567 as
   /// 1,234,567 under a comma-grouping culture. Name_Label keeps its key and is only invalidated,
   /// so its %name% replacer can pick up a new name. The support id shows any value from 0 up, and
   /// N/A for -1 or less.
   /// </summary>
   private void refreshControls()
   {
      this.RefreshControlValues();
      this.RefreshSoundValues();
      this.RefreshMusicValues();
      this.RefreshDetailValues();
      this.RefreshNotificationValues();
      ((TextGuiContent)this.windowContent["PremiumBalance_Label"].Content).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");
      ((TextGuiContent)this.windowContent["Name_Label"].Content).InvalidateText();
      ((ButtonBehaviour)this.windowContent["Name_Button"].GetBehaviour()).Disabled = !Backend.IsConnected;
      ((TextGuiContent)this.windowContent["Support_Value"].Content).Text = (PersistentState.Instance.PlayerId > -1 ? PersistentState.Instance.PlayerId.ToString() : "N/A");
   }

   /// <summary>
   /// Clicks on the disabled button still arrive here. They show the offline error instead of
   /// raising OnChangeNameButtonClicked, which is raised with null event args.
   /// </summary>
   private void nameButton_OnClicked(GuiElement sender, int button, UnityEngine.Vector3 localPos, bool down)
   {
      if (((ButtonBehaviour)this.windowContent["Name_Button"].GetBehaviour()).Disabled)
      {
         this.ShowMessage(string.Empty, "error/offline", null, false);
      }
      else if (this.OnChangeNameButtonClicked != null)
      {
         this.OnChangeNameButtonClicked(this, null);
      }
   }

   /// <summary>
   /// Without touch input the whole Control row is hidden and its text is left alone. Otherwise the
   /// label key follows the control type. InvalidateText runs even when the key is unchanged, so
   /// the %multiplier% replacer can show the current sensitivity.
   /// </summary>
   private void RefreshControlValues()
   {
      if (!InputManager.Instance.IsTouchPresent)
      {
         this.windowContent["Control"].Visible = false;
         return;
      }

      this.windowContent["Control"].Visible = true;

      if (PersistentState.Instance.PlayerControlType == PlayerTouchControlType.Joystick)
      {
         ((TextGuiContent)this.windowContent["Control_Text"].Content).Text = "settings/control_fast";
      }
      else
      {
         ((TextGuiContent)this.windowContent["Control_Text"].Content).Text = "settings/control_direct";
      }

      ((TextGuiContent)this.windowContent["Control_Text"].Content).InvalidateText();
   }

   private void RefreshSoundValues()
   {
      ((ButtonBehaviour)this.windowContent["Sound_Button"].GetBehaviour()).Active = PersistentState.Instance.SoundsEnabled;

      if (PersistentState.Instance.SoundsEnabled)
      {
         ((TextGuiContent)this.windowContent["Sound_Text"].Content).Text = "settings/on";
      }
      else
      {
         ((TextGuiContent)this.windowContent["Sound_Text"].Content).Text = "settings/off";
      }
   }

   private void RefreshMusicValues()
   {
      ((ButtonBehaviour)this.windowContent["Music_Button"].GetBehaviour()).Active = PersistentState.Instance.MusicEnabled;

      if (PersistentState.Instance.MusicEnabled)
      {
         ((TextGuiContent)this.windowContent["Music_Text"].Content).Text = "settings/on";
      }
      else
      {
         ((TextGuiContent)this.windowContent["Music_Text"].Content).Text = "settings/off";
      }
   }

   private void RefreshNotificationValues()
   {
      ((ButtonBehaviour)this.windowContent["Notifications_Button"].GetBehaviour()).Active = PersistentState.Instance.PushNotificationsEnabled;

      if (PersistentState.Instance.PushNotificationsEnabled)
      {
         ((TextGuiContent)this.windowContent["Notifications_Text"].Content).Text = "settings/on";
      }
      else
      {
         ((TextGuiContent)this.windowContent["Notifications_Text"].Content).Text = "settings/off";
      }
   }

   /// <summary>
   /// Thresholds from qualityLevels: 0 or below is low, 1 is medium, 2 or 3 is high, and above 3 is
   /// ultra.
   /// </summary>
   private void RefreshDetailValues()
   {
      if (PersistentState.Instance.QualityLevel <= this.qualityLevels[0])
      {
         ((TextGuiContent)this.windowContent["Details_Text"].Content).Text = "settings/low";
      }
      else if (PersistentState.Instance.QualityLevel <= this.qualityLevels[1])
      {
         ((TextGuiContent)this.windowContent["Details_Text"].Content).Text = "settings/medium";
      }
      else if (PersistentState.Instance.QualityLevel <= this.qualityLevels[2])
      {
         ((TextGuiContent)this.windowContent["Details_Text"].Content).Text = "settings/high";
      }
      else
      {
         ((TextGuiContent)this.windowContent["Details_Text"].Content).Text = "settings/ultra";
      }
   }

   /// <summary>
   /// Cycles touch controls in a fixed order: Direct, then Joystick at 1.5, 2 and 2.5, then back to
   /// Direct. Exact float comparison holds because only 1.5, 2 and 2.5 are written here, and all
   /// three are exact in binary. Any other sensitivity in Joystick mode goes straight to Direct. No
   /// label is redrawn here; the Control row updates through refreshControls.
   /// </summary>
   private void SwitchControls()
   {
      if (PersistentState.Instance.PlayerControlType == PlayerTouchControlType.Joystick)
      {
         if (PersistentState.Instance.PlayerJoystickSensitivity == 1.5f)
         {
            PersistentState.Instance.PlayerJoystickSensitivity = 2;
         }
         else if (PersistentState.Instance.PlayerJoystickSensitivity == 2)
         {
            PersistentState.Instance.PlayerJoystickSensitivity = 2.5f;
         }
         else
         {
            PersistentState.Instance.PlayerControlType = PlayerTouchControlType.Direct;
         }
      }
      else
      {
         PersistentState.Instance.PlayerControlType = PlayerTouchControlType.Joystick;
         PersistentState.Instance.PlayerJoystickSensitivity = 1.5f;
      }

      PersistentState.Instance.Persist();

      if (this.OnPlayerControlsClicked != null)
      {
         this.OnPlayerControlsClicked(this, null);
      }
   }

   /// <summary>
   /// Picks the entry after the first one at or above the stored level. Traces: 0 becomes 1, 1
   /// becomes 3, and 3 becomes 4. A stored 4 gives index 4, past the end, so it wraps to level 0. A
   /// stored 2 matches the entry 3 and moves to 4. A value above 4 matches nothing, leaves -1, and
   /// also resets to 0.
   /// </summary>
   private void SwitchQualityLevel()
   {
      var qli = PersistentState.Instance.QualityLevel;
      var level = -1;

      for (var i = 0; i < this.qualityLevels.Length; i++)
      {
         if (this.qualityLevels[i] >= qli)
         {
            level = (i + 1);
            break;
         }
      }

      if (level < 0 || level >= this.qualityLevels.Length)
      {
         level = 0;
      }

      PersistentState.Instance.QualityLevel = this.qualityLevels[level];
      PersistentState.Instance.Persist();

      if (this.OnQualityLevelClicked != null)
      {
         this.OnQualityLevelClicked(this, null);
      }
   }

   private void switchControls_OnButtonClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      this.SwitchControls();
   }

   private void detailsButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      this.SwitchQualityLevel();
   }

   private void shopButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      if (this.OnShopButtonClicked != null)
      {
         this.OnShopButtonClicked(this, null);
      }
   }

   private void closeButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      this.Close();
   }

   /// <summary>
   /// Sound, notification and music toggles flip their flag, persist it, and redraw only their own
   /// row. Music also raises OnMusicButtonClicked afterwards.
   /// </summary>
   private void notificationButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      PersistentState.Instance.PushNotificationsEnabled = !PersistentState.Instance.PushNotificationsEnabled;
      PersistentState.Instance.Persist();
      this.RefreshNotificationValues();
   }

   private void soundButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      PersistentState.Instance.SoundsEnabled = !PersistentState.Instance.SoundsEnabled;
      PersistentState.Instance.Persist();
      this.RefreshSoundValues();
   }

   private void musicButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      PersistentState.Instance.MusicEnabled = !PersistentState.Instance.MusicEnabled;
      PersistentState.Instance.Persist();
      this.RefreshMusicValues();

      if (this.OnMusicButtonClicked != null)
      {
         this.OnMusicButtonClicked(this, null);
      }
   }
}
