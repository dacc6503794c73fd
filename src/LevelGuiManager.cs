/*
 * Builds and runs the in-level GUI: a full-screen level screen with a hidden FPS label, a title
 * bar built from the TitleBar setup, and a set of windows that all share one page. buildGui
 * creates everything and hooks each window's opening, closing and message events to common
 * handlers. It also caches each stat bar's full size in the titleBarContent lookup. setScores
 * stores score and rank data, and each OnUpdate call scales the health, shield and rank-progress
 * bars from that data and from Player.Instance. Popups pause the continues countdown while they
 * are open.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public sealed class LevelGuiManager : GuiManager
{
	public bool ShowDebugInfo = true;

	public GuiSetup TitleBar;

	public GuiSetup DroneSelectionWindowSetup;
	public GuiSetup ContinuesWindowSetup;
	public GuiSetup ReallyQuitWindowSetup;
	public GuiSetup ShopWindowSetup;
	public GuiSetup ShopItemSetup;
	public GuiSetup GunMenuSetup;
	public GuiSetup LoadingScreenSetup;
	public GuiSetup GameOverSetup;
	public GuiSetup GameOverNameSetup;
	
	public UnityEngine.Animation ConsumableIconAnimation;
	public AudioSource countdownTickAudio;
	private GuiElement levelScreen;
	private GuiElement fpsLabel;
	private GuiElement buildLabel;
	/// <summary>
	/// The full widths are captured once in buildGui from the title bar's initial layout and act as
	/// the 100% size that OnUpdate scales against.
	/// </summary>
	private float playerMaxHealthWidth;
	private float playerMaxHealthTexWidth;
	private float playerMaxShieldWidth;
	private float playerMaxShieldTexWidth;
	private float playerProgressWidth;
	private float playerProgressTexWidth;
	/// <summary>
	/// Set to Off in buildGui and changed to Level only by ShowLevelGui.
	/// </summary>
	private LevelGuiState state;
	private ScalableTextureGuiContent windowScreenBorder;
	private int playerRank;
	private int playerScoreTotal;
	private int playerScore;
	private HighscoreEntry lowerRank;
	/// <summary>
	/// The neighbouring highscore entries that bracket the player's total score; a null higherRank
	/// hides the rank progress bar and stops it being updated.
	/// </summary>
	private HighscoreEntry higherRank;
	private FPSTracker fpsTracker;

	internal ContinuesWindow ContinuesWindow;
	internal ReallyQuitWindow ReallyQuitWindow;
	internal DroneSelectionWindow DroneSelectionWindow;
	internal ShopWindow ShopWindow;
	internal GunSelectionMenu GunMenu;
	internal GameoverWindow GameoverWindow;
	internal GameoverNameWindow GameoverNameWindow;
	internal LoadingWindow LoadingWindow;

	private GuiElement titleBar;
	/// <summary>
	/// Maps element names from the TitleBar setup tree to their instances; every title bar lookup
	/// in this class uses these string keys, so a renamed element in the setup throws
	/// KeyNotFoundException.
	/// </summary>
	private Dictionary<string, GuiElement> titleBarContent;

	/// <summary>
	/// LevelScreenControl reads this value to shrink the top frustum plane, so enemies under the
	/// title bar count as not visible.
	/// </summary>
	public float titleBarViewHeight = 0.1f;
	public float bottomBarViewHeight = 0.1f;

	/// <summary>
	/// Holds the Consumable_Image texture exactly as the setup supplied it.
	/// </summary>
	private Texture2D emptyConsumableSlotIcon;

	internal LevelGuiState State
	{
		get
		{
			return this.state;
		}
	}

	/// <summary>
	/// Construction order matters: the level screen goes onto the page first, then the windows,
	/// then the title bar lookup. The stat-bar widths are read before OnUpdate can change them.
	/// </summary>
	protected override void buildGui()
	{
		this.state = LevelGuiState.Off;

		this.fpsTracker = base.GetComponentInChildren<FPSTracker>();

		this.levelScreen = new GuiElement();
		this.levelScreen.Name = "Level Screen";
		this.levelScreen.PositionRelParent = new Vector2(0.5f, 0.5f);
		this.levelScreen.SizeRelParent = new Vector2(1, 1f);
		this.levelScreen.AlignmentPointLocal = new Vector2(0.5f, 0.5f);
		this.levelScreen.WantsMouseEvents = false;

		this.fpsLabel = new GuiElement();
		this.fpsLabel.Name = "FPS Label";
		this.fpsLabel.PositionRelParent = new Vector2(0.5f, -0.05f);
		this.fpsLabel.SizeRelParent = new Vector2(1f, 0.2f);
		this.fpsLabel.AlignmentPointLocal = new Vector2(0.5f, 0f);
		this.fpsLabel.WantsMouseEvents = false;
		this.fpsLabel.Content = new TextGuiContent{
			Alignments = GuiTextAlignments.Middle,
			Font = this.GetFont(),
			Text = ("test/fps"),
			TextSize = 0.2f,
			Color = Color.white,
		};
		// The label only re-evaluates its text when the tracker reports a new value, not on every
		// frame.
		fpsTracker.OnFpsUpdated += delegate(object sender, EventArgs bla) {
			(this.fpsLabel.Content as TextGuiContent).InvalidateText();
		};
		this.fpsLabel.Visible = false;

		this.levelScreen.AddChild(fpsLabel);

		this.page.AddChild(this.levelScreen);

		// All windows are created on the same page as the level screen. Their own classes control
		// how they stack and show.
		this.GunMenu = new GunSelectionMenu(this.page, this.GunMenuSetup);

		this.DroneSelectionWindow = new DroneSelectionWindow(this.page, this.DroneSelectionWindowSetup);
		this.DroneSelectionWindow.OnPremiumButtonClicked += window_OnPremiumClicked;
		this.DroneSelectionWindow.OnShowMessage += window_OnShowPopup;
		this.DroneSelectionWindow.OnOpening += window_OnOpening;
		this.DroneSelectionWindow.OnClosed += window_OnClosed;
		
		this.ContinuesWindow = new ContinuesWindow(this.page, this.ContinuesWindowSetup);
		this.ContinuesWindow.OnPremiumButtonClicked += window_OnPremiumClicked;
		this.ContinuesWindow.OnNotEnoughPremium += window_OnNotEnoughPremium;
		this.ContinuesWindow.OnOpening += window_OnOpening;
		this.ContinuesWindow.OnClosed += window_OnClosed;

		this.ReallyQuitWindow = new ReallyQuitWindow(this.page, this.ReallyQuitWindowSetup);
		this.ReallyQuitWindow.OnOpening += window_OnOpening;
		this.ReallyQuitWindow.OnClosed += window_OnClosed;

		this.ShopWindow = new ShopWindow(this.page, this.ShopWindowSetup, this.ShopItemSetup);
		this.ShopWindow.OnClosed += new EventHandler(this.window_OnClosed);
		this.ShopWindow.OnOpening += new EventHandler(this.window_OnOpening);
		this.ShopWindow.OnShowMessage += new GuiWindow.ShowMessageEventHandler(this.window_OnShowPopup);
		
		this.GameoverWindow = new GameoverWindow(this.page, this.GameOverSetup);
		this.GameoverWindow.OnShopButtonClicked += window_OnPremiumClicked;
		this.GameoverWindow.OnOpening += window_OnOpening;
		this.GameoverWindow.OnClosed += window_OnClosed;

		this.GameoverNameWindow = new GameoverNameWindow(this.page, this.GameOverNameSetup);
		this.GameoverNameWindow.OnOpening += window_OnOpening;
		this.GameoverNameWindow.OnClosed += window_OnClosed;
		this.GameoverNameWindow.OnShowMessage += window_OnShowPopup;

		this.titleBarContent = new Dictionary<string, GuiElement>();
		// InstantiateTree fills the dictionary through the out parameter, so the instance created
		// on the line above is replaced.
		this.titleBar = this.TitleBar.InstantiateTree(out this.titleBarContent);

		(this.titleBarContent["Score_Label"].Content as TextGuiContent).Text = string.Empty;
		(this.titleBarContent["Rank_Label"].Content as TextGuiContent).Text = "highscore/rank";
		(this.titleBarContent["Rank_Label"].Content as TextGuiContent).replacers.Add(
			new TextGuiContentPlaceholderReplacer((GuiElement container, string origText) => {
				// The replacer runs each time the label text is evaluated, so setScores only has
				// to update playerRank and invalidate the text.
				return origText.Replace("%rank%", this.playerRank.ToString());
			}
		));
		(this.titleBarContent["ConsumableCount_Label"].Content as TextGuiContent).Text = string.Empty;

		// rem width of stat bars
		this.playerMaxHealthWidth = this.titleBarContent["HealthBar"].SizeRelParent.x;
		// The full bar widths are stored here. OnUpdate sets width = full × fraction, so a 0.4
		// wide bar at 50 of 200 points becomes 0.1 wide.
		this.playerMaxShieldWidth = this.titleBarContent["ShieldBar"].SizeRelParent.x;
		// The texture rect width is scaled by the same fraction as the element, so the bar shows a
		// proportional slice of the texture and does not squeeze the whole image.
		this.playerMaxHealthTexWidth = (this.titleBarContent["HealthBar"].Content as TextureGuiContent).TexRect.width;
		this.playerMaxShieldTexWidth = (this.titleBarContent["ShieldBar"].Content as TextureGuiContent).TexRect.width;

		this.playerProgressWidth = this.titleBarContent["RankProgressBar"].SizeRelParent.x;
		this.playerProgressTexWidth = (this.titleBarContent["RankProgressBar"].Content as TextureGuiContent).TexRect.width;

		(this.titleBarContent["Consumable_Image"].Content as TextureGuiContent).TexRect = new Rect(0, 0, 1, 1);
		(this.titleBarContent["ConsumableBackground_Image"].Content as TextureGuiContent).BorderMaterial = ConsumableIconAnimation.GetComponent<Renderer>().material;
		this.emptyConsumableSlotIcon = (this.titleBarContent["Consumable_Image"].Content as TextureGuiContent).Texture;

		this.titleBarContent["CloseButton"].OnClicked += titleBarQuit_OnClicked;
		// The close button stays hidden until ShowGunSelectionMenu(true) shows it.
		this.titleBarContent["CloseButtonSection"].Visible = false;

		// While any popup is open, the continues countdown is paused.
		this.PopupWindow.OnOpened += this.PopupWindow_OnOpened;
		this.PopupWindow.OnClosed += this.PopupWindow_OnClosed;

		// Passing a null animation makes LoadingWindow.Open skip the Play call.
		this.LoadingWindow = new LoadingWindow(this.page, this.LoadingScreenSetup, null);
	}


	internal event EventHandler OnQuit;
	/// <summary>
	/// A quit click is ignored unless the gun selection menu is open.
	/// </summary>
	private void titleBarQuit_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if(this.GunMenu.IsOpen())
		{
			if (this.OnQuit != null)
			{
				this.OnQuit(this, null);
			}
		}
	}

	internal event EventHandler OnNavigateBack;
	/// <summary>
	/// When the top window is exactly a ShopWindow (subclasses don't match), back closes it.
	/// Otherwise the request goes to OnNavigateBack subscribers. The method returns true in every
	/// case.
	/// </summary>
	internal override bool NavigateBack()
	{
		GuiWindow current = GetCurrentWindow();
		if ((current != null) && (current.GetType() == typeof(ShopWindow)))
		{
			current.Close();
		}
		else if (this.OnNavigateBack != null)
		{
			this.OnNavigateBack(this, null);
		}
		return true;
	}

	protected override void OnCleanUp()
	{
		this.ContinuesWindow.CleanUp();
		this.DroneSelectionWindow.CleanUp();
		this.ShopWindow.CleanUp();
		this.GunMenu.CleanUp();
		this.GameoverWindow.CleanUp();
		this.GameoverNameWindow.CleanUp();
	}

	/// <summary>
	/// If products are loaded and the backend is connected, the shop opens at once. Otherwise
	/// products are loaded first and the same two conditions are checked again. The callback's
	/// success flag is not used, and an offline message is shown if the conditions still fail.
	/// </summary>
	private void window_OnPremiumClicked(object sender, EventArgs args)
	{
		if (Backend.HasProducts && Backend.IsConnected)
		{
			ShowShopWindow(true);
		}
		else
		{
			Backend.LoadProducts(Backend.ProductCurrency, delegate(bool success)
			{
				if (Backend.HasProducts && Backend.IsConnected)
				{
					ShowShopWindow(true);
				}
				else
				{
					window_OnShowPopup(this, String.Empty, "error/offline", null, null, null, false);
				}
			});
		}
	}

	/// <summary>
	/// Each animation state is rewound to time 0, sampled and disabled, so the icon starts from its
	/// first frame. Then the clip named after the player's consumable plays. A missing clip only
	/// logs a warning.
	/// </summary>
	internal void HighlightConsumableIcon()
	{
		foreach(AnimationState state in this.ConsumableIconAnimation)
		{
			this.ConsumableIconAnimation[state.name].time = 0f;
			this.ConsumableIconAnimation[state.name].enabled = true;
			this.ConsumableIconAnimation.Sample();
			this.ConsumableIconAnimation[state.name].enabled = false;
		}
		if(this.ConsumableIconAnimation.GetClip(Player.Instance.consumableName) != null)
		{
			this.ConsumableIconAnimation.Play(Player.Instance.consumableName);
		}
		else
		{
			Debug.LogWarning("ConsumableIconAnimation not found: " + Player.Instance.consumableName);
		}
	}

	private void Start()
	{
		this.guiCamera.OnPostRenderEvent += cameraEventProvider_OnPostRenderEvent;
	}

	/// <summary>
	/// The game-over windows update only while open. When there is no player, the method returns
	/// early, so the stat bars and the continues countdown are not updated.
	/// </summary>
	protected override void OnUpdate()
	{
		if (this.GameoverNameWindow.IsOpen())
		{ this.GameoverNameWindow.Update(); }

		if(this.GameoverWindow.IsOpen())
		{ this.GameoverWindow.Update(); }

		if(Player.Instance == null)
		{ return;}

		// For example, 75 of 100 structure points with a full width of 0.3 gives a bar width of
		// 0.225.
		float healthPart = Player.Instance.StructurePoints / Player.Instance.MaxStructurePoints;

		Vector2 sizeRelParent = this.titleBarContent["HealthBar"].SizeRelParent;
		sizeRelParent.x = playerMaxHealthWidth * healthPart;
		this.titleBarContent["HealthBar"].SizeRelParent = sizeRelParent;
		Rect texRect = (this.titleBarContent["HealthBar"].Content as TextureGuiContent).TexRect;
		texRect.width = playerMaxHealthTexWidth * healthPart;
		(this.titleBarContent["HealthBar"].Content as TextureGuiContent).TexRect = texRect;

		// The same variable is reused for the shield fraction and later for the rank progress.
		healthPart = Player.Instance.ShieldPoints / Player.Instance.MaxShieldPoints;

		sizeRelParent = this.titleBarContent["ShieldBar"].SizeRelParent;
		sizeRelParent.x = playerMaxShieldWidth * healthPart;
		this.titleBarContent["ShieldBar"].SizeRelParent = sizeRelParent;
		texRect = (this.titleBarContent["ShieldBar"].Content as TextureGuiContent).TexRect;
		texRect.width = playerMaxShieldTexWidth * healthPart;
		(this.titleBarContent["ShieldBar"].Content as TextureGuiContent).TexRect = texRect;
		
		if(this.higherRank != null)
		{
			// With no lower entry, progress is measured from zero. For example, lower 1000, higher
			// 2000 and total 1500 gives (1500−1000)/(2000−1000) = 0.5.
			int base_score = (this.lowerRank == null) ? 0 : this.lowerRank.Score;
			healthPart = (float)(this.playerScoreTotal - base_score) / (float)(this.higherRank.Score - base_score);

			sizeRelParent = this.titleBarContent["RankProgressBar"].SizeRelParent;
			sizeRelParent.x = playerProgressWidth * healthPart;
			this.titleBarContent["RankProgressBar"].SizeRelParent = sizeRelParent;
			texRect = (this.titleBarContent["RankProgressBar"].Content as TextureGuiContent).TexRect;
			texRect.width = playerProgressTexWidth * healthPart;
			(this.titleBarContent["RankProgressBar"].Content as TextureGuiContent).TexRect = texRect;
		}
		
		// Runs on every update that has a player, whether or not the continues window is open.
		this.ContinuesWindow.UpdateCountdown();
	}

	/// <summary>
	/// League and all-time ranks both go to the game-over window, but the name window receives only
	/// the league rank.
	/// </summary>
	internal void SetInitialRank(HighscoreEntry leagueRank, HighscoreEntry alltimeRank)
	{
		this.GameoverWindow.SetInitialRank(leagueRank, alltimeRank);
		this.GameoverNameWindow.SetInitialRank(leagueRank);
	}

	/// <summary>
	/// This and the Show methods below only open or close their window. The gun menu version also
	/// toggles the title bar close button.
	/// </summary>
	internal void ShowContinuesWindow(bool show)
	{
		if (show)
		{
			this.ContinuesWindow.Open();
		}
		else
		{
			this.ContinuesWindow.Close();
		}
	}

	internal void ShowGunSelectionMenu(bool show)
	{
		this.titleBarContent["CloseButtonSection"].Visible = show;
		if(show)
		{
			this.GunMenu.Open();
		}
		else
		{
			this.GunMenu.Close();
		}
	}

	internal void ShowLoadingScreen(bool show)
	{
		if(show)
		{
			this.LoadingWindow.Open();
		}
		else
		{
			this.LoadingWindow.Close();
		}
	}

	internal void ShowDroneSelectionWindow(bool show)
	{
		if (show)
		{
			this.DroneSelectionWindow.Open();
		}
		else
		{
			this.DroneSelectionWindow.Close();
		}
	}

	internal void ShowShopWindow(bool show)
	{
		if (show)
		{
			this.ShopWindow.Open();
		}
		else
		{
			this.ShopWindow.Close();
		}
	}

	/// <summary>
	/// Only opens the window; this class offers no call that closes it.
	/// </summary>
	internal void ShowRequestNameWindow()
	{
		this.GameoverNameWindow.Open();
	}

	internal void ShowGameoverWindow(bool show)
	{
		if (show)
		{
			this.GameoverWindow.Open();
		}
		else
		{
			this.GameoverWindow.Close();
		}
	}

	internal void ShowReallyQuitWindow(bool show)
	{
		if (show)
		{
			this.ReallyQuitWindow.Open();
		}
		else
		{
			this.ReallyQuitWindow.Close();
		}
	}

	/// <summary>
	/// The popup's sender is the ContinuesWindow, and its buy button leads to the same shop path as
	/// the premium buttons.
	/// </summary>
	private void window_OnNotEnoughPremium(object sender, EventArgs e)
	{
		this.PopupWindow.ShowMessage(this.ContinuesWindow, null, "error/premium", null, "general/buypremium", this.window_OnPremiumClicked);
	}

	private void PopupWindow_OnOpened(object sender, EventArgs e)
	{
		this.ContinuesWindow.Pause(true);
	}

	/// <summary>
	/// ResetCountdown is called before unpausing, so the countdown resumes from its reset value and
	/// not from where the popup interrupted it.
	/// </summary>
	private void PopupWindow_OnClosed(object sender, EventArgs e)
	{
		this.ContinuesWindow.ResetCountdown();
		this.ContinuesWindow.Pause(false);
	}

	/// <summary>
	/// displayScore drives only the score label. totalScore feeds the rank progress bar and the
	/// continues window.
	/// </summary>
	internal void setScores(int displayScore, int totalScore, int rank, HighscoreEntry lowerRank, HighscoreEntry higherRank)
	{
		this.playerRank = rank;
		this.playerScore = displayScore;
		this.playerScoreTotal = totalScore;
		this.lowerRank = lowerRank;
		this.higherRank = higherRank;

		// rank progress bar is only visible if there is a rank to progress to
		this.titleBarContent["RankProgressBar"].Visible = (higherRank != null);
		this.titleBarContent["RankProgressBarBg"].Visible = (higherRank != null);
		
		// A rank of zero or less hides the rank label.
		this.titleBarContent["Rank_Label"].Visible = playerRank > 0;
		(this.titleBarContent["Rank_Label"].Content as TextGuiContent).InvalidateText();

		(this.titleBarContent["Score_Label"].Content as TextGuiContent).Text = playerScore.ToString("###,###,###,###,##0");
		
		// The score format inserts group separators from the current culture, so 1234567 can show
		// as "1,234,567", and zero shows as "0".
		this.ContinuesWindow.SetScores(this.playerScoreTotal, higherRank);
	}

	/// <summary>
	/// Sets state to Level even when hiding. Every page child is removed, and only the level screen
	/// is added back.
	/// </summary>
	internal void ShowLevelGui(bool show)
	{
		this.state = LevelGuiState.Level;
		this.page.RemoveAllChildren();
		if(show)
		{
			this.page.AddChild(this.levelScreen);
		}
	}

	/// <summary>
	/// For example, a view height of 0.1 gives a bar height of 0.15 at y 0.95. The extra 0.05 sits
	/// past the parent's edge, since y = 1.05 − height.
	/// </summary>
	internal void SetTitleBarHeight(float titleBarViewHeight)
	{
		Vector2 size = this.titleBar.SizeRelParent;
		size.y = titleBarViewHeight + 0.05f;
		this.titleBar.SizeRelParent = size;

		Vector2 pos = this.titleBar.PositionRelParent;
		pos.y = 1.05f - titleBarViewHeight;
		this.titleBar.PositionRelParent = pos;
	}

	/// <summary>
	/// The tick is silent when sounds are turned off in the persistent settings.
	/// </summary>
	internal void PlayCountdownTick()
	{
		if(PersistentState.Instance.SoundsEnabled)
		{
			this.countdownTickAudio.Play();
		}
	}
}
