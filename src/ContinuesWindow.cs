/*
 * Offers to continue a run, with a countdown measured in real time. updateButton chooses whether
 * the main button uses an owned continue, buys one with premium, or backs out. The window reports
 * the outcome through OnContinue, OnDontContinue, OnNotEnoughPremium and OnPremiumButtonClicked.
 * The owner must call UpdateCountdown each frame and should call SetScores so the next-goal text
 * has data. Labels follow PersistentState and Backend events, and dispose unsubscribes from them.
 */
using UnityEngine; 

sealed class ContinuesWindow : GuiWindow
{
    /// <summary>
    /// The first digit shown is (int)(8.9 + 1) = 9, and each later digit lasts one second.
    /// </summary>
    internal const float CountdownDuration = 8.9f;
    private float continueCountdownEndTime;
    private int lastCountdownTickDigit;

    private string continueButtonText = string.Empty;

    /// <summary>
    /// USE spends an owned continue, BUY spends premium, and CLOSE declines.
    /// </summary>
    private enum ContinueButtonState { USE, BUY, CLOSE }
    private ContinueButtonState buttonState = ContinueButtonState.CLOSE;

    /// <summary>
    /// A null higherRank selects the rank-one text instead of the next-goal text.
    /// </summary>
    private HighscoreEntry higherRank;
    private int playerScore;
    private bool isPaused;

    internal event System.EventHandler OnPremiumButtonClicked;
    internal event System.EventHandler OnContinue;
    internal event System.EventHandler OnDontContinue;
    internal event System.EventHandler OnNotEnoughPremium;

    internal ContinuesWindow(GuiPage page, GuiSetup guiSetup) : base(page, guiSetup)
    {
        (this.windowContent["PremiumBalance_Label"].Content as TextGuiContent).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");
        (this.windowContent["Continues_Label"].Content as TextGuiContent).replacers.Add(new TextGuiContentPlaceholderReplacer(delegate(GuiElement Container, string origText) {
            return origText.Replace("%continues%", PersistentState.Instance.Continues.ToString());
        }));

        this.windowContent["Premium_Button"].OnClicked += new GuiElement.MouseButtonEventHandler(premiumButton_OnClicked);
        this.windowContent["Continue_Button"].OnClicked += new GuiElement.MouseButtonEventHandler(continueButton_OnClicked);
        this.windowContent["Close_Button_ClickArea"].OnClicked += new GuiElement.MouseButtonEventHandler(closeButton_OnClicked);

        (this.windowContent["Continues_Label"].Content as TextGuiContent).replacers.Add(new TextGuiContentPlaceholderReplacer(delegate(GuiElement Container, string origText) {
 	        return origText.Replace("%continues%", PersistentState.Instance.Continues.ToString());
        }));

        (this.windowContent["ScoreText_Label"].Content as TextGuiContent).replacers.Add(new TextGuiContentPlaceholderReplacer(delegate(GuiElement Container, string origText) {
            // Shows the points still needed to reach the next entry. For example, Score 12000 and
            // playerScore 9500 show "2,500". The format adds group separators and renders zero as
            // "0".
            if(higherRank != null)
                return Localization.Instance.GetLocaText("continue/nextgoal").Replace("%score%", (higherRank.Score - playerScore).ToString("###,###,###,###,##0")).Replace("%rank%", higherRank.Rank.ToString()).Replace("%playername%",higherRank.Name);
            else
                return Localization.Instance.GetLocaText("continue/rank_one").Replace("%score%", (playerScore).ToString("###,###,###,###,##0"));
        }));

        // The price stays hidden until updateButton picks the BUY state.
        windowContent["ContinuePrice"].Visible = false;

        PersistentState.Instance.OnChanged += new System.EventHandler(PersistentState_OnChanged);
        Backend.OnProductsLoaded += new LoadProductsCompleteHandler(Backend_OnProductsLoaded);
        Backend.OnHighscoreLeagueReceived += new GetHighscoreCompletedHandler(Backend_OnHighscoreReceived);
        Backend.OnConnectivityChanged += new OnConnectionChangedHandler(Backend_OnConnectivityChanged);
    }

    protected override void dispose()
    {
        Backend.OnConnectivityChanged -= new OnConnectionChangedHandler(Backend_OnConnectivityChanged);
        Backend.OnHighscoreLeagueReceived -= new GetHighscoreCompletedHandler(Backend_OnHighscoreReceived);
        Backend.OnProductsLoaded -= new LoadProductsCompleteHandler(Backend_OnProductsLoaded);
        PersistentState.Instance.OnChanged -= new System.EventHandler(PersistentState_OnChanged);
        base.dispose();
    }

    internal override void Open()
    {
        // Scores and button are refreshed before showing, and the countdown restarts after
        // base.Open.
        SetScores(playerScore, higherRank);
        updateButton ();
        base.Open ();
        ResetCountdown();
    }

    internal override void Close()
    {
        base.Close();
    }

    /// <summary>
    /// Refreshes the balance, re-runs the continues placeholder and re-evaluates the button.
    /// </summary>
    void PersistentState_OnChanged(object sender, System.EventArgs e)
    {
        (this.windowContent["PremiumBalance_Label"].Content as TextGuiContent).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");
        (this.windowContent["Continues_Label"].Content as TextGuiContent).InvalidateText();
        updateButton ();
    }

    private void Backend_OnProductsLoaded(bool success)
    {
        updateButton();
    }

    private void Backend_OnHighscoreReceived(bool success)
    {
        updateScoreEntry();
    }

    private void Backend_OnConnectivityChanged(bool hasConnection)
    {
        updateButton();
    }

    private void updateButton()
    {
        windowContent["ContinuePrice"].Visible = false;

        // Checked in priority order: owned continues, then enough premium, then store products
        // while connected. The third case also uses BUY, so the click handler checks the balance
        // again. Otherwise the button only backs out.
        if (PersistentState.Instance.Continues > 0)
        {
            buttonState = ContinueButtonState.USE;
            continueButtonText = "continue/use";
        }
        else if (PersistentState.Instance.Premium >= ShopPrices.ContinuePrice)
        {
            buttonState = ContinueButtonState.BUY;
            windowContent["ContinuePrice"].Visible = true;
            continueButtonText = "general/buy";
        }
        else if (Backend.HasProducts && Backend.IsConnected)
        {
            buttonState = ContinueButtonState.BUY;
            windowContent["ContinuePrice"].Visible = true;
            continueButtonText = "general/buy";
        }
        else
        {
            buttonState = ContinueButtonState.CLOSE;
            continueButtonText = "general/back";
        }

        (this.windowContent["Buy_Label"].Content as TextGuiContent).Text = continueButtonText;
    }

    internal void SetScores(int playerScore, HighscoreEntry higherRank)
    {
        this.playerScore = playerScore;
        this.higherRank = higherRank;
        updateScoreEntry();
    }

    private void updateScoreEntry()
    {
        // The score text is shown only once a highscore league is loaded, and its placeholder is
        // recomputed each time.
        if (Backend.HasHighscoreLeague)
        {
            (this.windowContent["ScoreText_Label"].Content as TextGuiContent).InvalidateText();
            windowContent["ScoreText_Label"].Visible = true;
        }
        else
        {
            windowContent["ScoreText_Label"].Visible = false;
        }
    }

    internal void UpdateCountdown()
    {
        // Pausing only skips updates and does not move the end time, so paused time still counts
        // unless ResetCountdown is called.
        if (!IsOpen() || isPaused)
        {
            return;
        }

        if (continueCountdownEndTime > Time.realtimeSinceStartup)
        {
            // Remaining time plus one, truncated. For example, 8.9 s left gives 9 and 0.3 s gives
            // 1.
            int countdownTickDigit = (int)(continueCountdownEndTime - Time.realtimeSinceStartup + 1f);
            if (countdownTickDigit != lastCountdownTickDigit)
            {
                (this.windowContent["Countdown_Label"].Content as TextGuiContent).Text = countdownTickDigit.ToString();
                // No tick sounds for the first digit after a reset, because lastCountdownTickDigit
                // is then 0.
                if (lastCountdownTickDigit > 0)
                {
                    (GuiManager.Instance as LevelGuiManager).PlayCountdownTick();
                }
                lastCountdownTickDigit = countdownTickDigit;
            }
        }

        // On expiry the window raises OnDontContinue and closes.
        if (continueCountdownEndTime <= Time.realtimeSinceStartup)
        {
            if (OnDontContinue != null)
            {
                OnDontContinue(this, null);
            }
            Close();
        }
    }

    private void closeButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        if (OnDontContinue != null)
        {
            OnDontContinue(this, null);
        }
        Close();
    }

    private void premiumButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        if (OnPremiumButtonClicked != null)
        {
            OnPremiumButtonClicked (this, null);
        }
    }

    private void continueButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        if (buttonState == ContinueButtonState.USE)
        {
            // The continue is spent and persisted before OnContinue fires.
            PersistentState.Instance.Continues--;
            PersistentState.Instance.Persist();
            if (OnContinue != null)
            {
                OnContinue(this, null);
            }
            Close();
        }
        else if (buttonState == ContinueButtonState.BUY)
        {
            // BUY can also mean products are available but premium is short, so the balance is
            // checked again here. The price is deducted, logged with id 100 and a negative amount,
            // and persisted.
            if (PersistentState.Instance.Premium >= ShopPrices.ContinuePrice)
            {
                PersistentState.Instance.Premium -= ShopPrices.ContinuePrice;
                PersistentState.Instance.StorePendingIngamePurchaseLog(System.Guid.NewGuid(), Utils.GetUnixTimestamp(), 100, "Continue", -ShopPrices.ContinuePrice);
                PersistentState.Instance.Persist();
                if (OnContinue != null)
                {
                    OnContinue (this, null);
                }
                Close();
            }
            else if (OnNotEnoughPremium != null)
            {
                OnNotEnoughPremium(this, null);
            }

        }
        else if (buttonState == ContinueButtonState.CLOSE)
        {
            if (OnDontContinue != null)
            {
                OnDontContinue(this, null);
            }
            Close();
        }
    }

    internal void Pause(bool pause)
    {
        isPaused = pause;
    }

    internal void ResetCountdown()
    {
        // Restarts the full countdown and clears the last digit so the first digit is written
        // without a tick.
        continueCountdownEndTime = Time.realtimeSinceStartup + CountdownDuration;
        lastCountdownTickDigit = 0;
    }
} 
