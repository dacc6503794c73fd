/*
 * Main-menu window with buttons for play, settings, shop, highscores, help, credits and coupon.
 * Each button handler just raises the matching public delegate, null-checked and with null event
 * args, for the owner to handle. The premium balance follows PersistentState changes. The
 * highscore button's disabled flag follows Backend.HasHighscoreLeague. The coupon button and code
 * are refreshed from PersistentState on each Open.
 */
using UnityEngine;


internal sealed class StartScreenWindow : GuiWindow
{
   /// <summary>
   /// These are plain public delegate fields, not events, so any holder can assign or invoke them
   /// directly.
   /// </summary>
   public System.EventHandler OnCreditsButtonClicked;
   public System.EventHandler OnPlayButtonClicked;
   public System.EventHandler OnSettingsButtonClicked;
   public System.EventHandler OnShopButtonClicked;
   public System.EventHandler OnHighscoreButtonClicked;
   public System.EventHandler OnHelpButtonClicked;
   public System.EventHandler OnCouponButtonClicked;

   private Coupon coupon;

   internal StartScreenWindow(GuiPage page, GuiSetup guiSetup)
      : base(page, guiSetup)
   {
      this.windowContent["Play_Button"].OnClicked += this.playButton_OnClicked;
      this.windowContent["Settings_Button"].OnClicked += this.settingsButton_OnClicked;
      this.windowContent["Premium_Button"].OnClicked += this.shopButton_OnClicked;
      // The highscore button starts disabled without a league, and Backend_OnHighscoreReceived
      // keeps it current.
      this.windowContent["Highscore_Button"].OnClicked += this.highscoreButton_OnClicked;
      ((ScalableClickAnimationGuiBhvr)this.windowContent["Highscore_Button"].GetBehaviour()).Disabled = !Backend.HasHighscoreLeague;

      ((TextGuiContent)this.windowContent["Help_Label"].Content).replacers.Add(delegate(GuiElement container, string origText)
      {
         // %rank% in the help label is always replaced with the fixed text 3.
         return origText.Replace("%rank%", "3");
      });
      this.windowContent["Help_Button"].OnClicked += this.helpButton_OnClicked;

      ((TextGuiContent)this.windowContent["PremiumBalance_Label"].Content).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");
      this.windowContent["Credits_Button"].OnClicked += this.creditsButton_OnClicked;
      this.windowContent["Coupon_Button"].OnClicked += this.couponButton_OnClicked;

      // The constructor only fills the code text. Whether Coupon_Button is visible is decided in
      // Open.
      coupon = PersistentState.Instance.GetCoupon();

      if (coupon != null)
      {
         ((TextGuiContent)this.windowContent["CouponCode"].Content).Text = coupon.CouponCode;
      }

      // Both subscriptions are removed in dispose before the base cleanup.
      PersistentState.Instance.OnChanged += this.PersistentState_OnChanged;

      Backend.OnHighscoreLeagueReceived += this.Backend_OnHighscoreReceived;
   }

   protected override void dispose()
   {
      Backend.OnHighscoreLeagueReceived -= this.Backend_OnHighscoreReceived;
      PersistentState.Instance.OnChanged -= this.PersistentState_OnChanged;
      base.dispose();
   }

   /// <summary>
   /// The coupon is read again on every open, so one granted or used while the window was closed
   /// shows up here. A null coupon hides the button and leaves the old code text in place.
   /// </summary>
   internal override void Open()
   {
      base.Open();

      coupon = PersistentState.Instance.GetCoupon();

      if (coupon == null)
      {
         this.windowContent["Coupon_Button"].Visible = false;
      }
      else
      {
         this.windowContent["Coupon_Button"].Visible = true;
         ((TextGuiContent)this.windowContent["CouponCode"].Content).Text = PersistentState.Instance.GetCoupon().CouponCode;
      }
   }

   private void PersistentState_OnChanged(object sender, System.EventArgs e)
   {
      ((TextGuiContent)this.windowContent["PremiumBalance_Label"].Content).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");
   }

   /// <summary>
   /// Ignores success and reads Backend.HasHighscoreLeague directly.
   /// </summary>
   private void Backend_OnHighscoreReceived(bool success)
   {
      ((ScalableClickAnimationGuiBhvr)this.windowContent["Highscore_Button"].GetBehaviour()).Disabled = !Backend.HasHighscoreLeague;
   }

   internal void OnUpdate()
   {
   }

   /// <summary>
   /// Raising OnPlayButtonClicked with no handler attached does nothing, and the same holds for
   /// every button below.
   /// </summary>
   private void playButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      if (this.OnPlayButtonClicked != null)
      {
         this.OnPlayButtonClicked(this, null);
      }
   }

   private void helpButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      if (this.OnHelpButtonClicked != null)
      {
         this.OnHelpButtonClicked(this, null);
      }
   }

   private void creditsButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      if (this.OnCreditsButtonClicked != null)
      {
         this.OnCreditsButtonClicked(this, null);
      }
   }

   private void couponButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      if (this.OnCouponButtonClicked != null)
      {
         this.OnCouponButtonClicked(this, null);
      }
   }

   private void highscoreButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      if (this.OnHighscoreButtonClicked != null)
      {
         this.OnHighscoreButtonClicked(this, null);
      }
   }

   private void settingsButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      if (this.OnSettingsButtonClicked != null)
      {
         this.OnSettingsButtonClicked(this, null);
      }
   }

   private void shopButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      if (this.OnShopButtonClicked != null)
      {
         this.OnShopButtonClicked(this, null);
      }
   }
}
