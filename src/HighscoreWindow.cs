/*
 * Shows the highscore window, which switches between league and all-time rankings and counts down
 * the time left in the current league. RankGuiElement wraps one instantiated row of rank, name and
 * score labels, built from the shared static RankSetup. HighscoreWindow connects its buttons to a
 * HighscoreWindowContent, which owns the selected highscore type and the backend subscriptions.
 * After each state change, updateHighscore re-runs the label replacers and swaps which container
 * and tab buttons are shown. The remaining league time is stored as a TimeSpan in the title
 * label's UserData, and OnUpdate takes one second off it for each due tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One highscore row. RankSetup must be assigned before any instance is constructed, because the
/// constructor instantiates its element tree from it.
/// </summary>
internal sealed class RankGuiElement
{
    /// <summary>
    /// Shared by every row; HighscoreWindowContent's constructor sets it.
    /// </summary>
    internal static GuiSetup RankSetup;

    internal GuiElement rankElement;
    TextGuiContent rankLabel;
    TextGuiContent nameLabel;
    TextGuiContent scoreLabel;

    /// <summary>
    /// Holds -1 until the constructor assigns the real rank through the setter.
    /// </summary>
    private int rank = -1;


    internal RankGuiElement(int rank)
    {
        Dictionary<string, GuiElement> rankDict;
        // Instantiates a new element tree and returns its named children in rankDict, which the
        // following lines look up by name.
        rankElement = RankSetup.InstantiateTree(out rankDict);

        rankLabel = rankDict["Rank"].Content as TextGuiContent;
        // rankLabel has to be assigned before this line, because the Rank setter writes its text.
        Rank = rank;    // make sure to use setter
        nameLabel = rankDict["PlayerName"].Content as TextGuiContent;
        scoreLabel = rankDict["Score"].Content as TextGuiContent;
    }


    internal Vector2 Size
    {
        get
        {
            return rankElement.SizeRelParent;
        }
    }


    internal Vector2 Position
    {
        get
        {
            return rankElement.PositionRelParent;
        }
        set
        {
            rankElement.PositionRelParent = value;
        }
    }


    internal string PlayerName
    {
        set
        {
            nameLabel.Text = value;
        }
    }

    internal int Score
    {
        set
        {
            // The pattern groups digits and always prints at least one digit, so 1234567 becomes
            // 1,234,567 (with the current culture's separator) and 0 becomes 0.
            scoreLabel.Text = value.ToString("###,###,###,###,##0");
        }
    }


    internal int Rank
    {
        get
        {
            return rank;
        }
        set
        {
            rank = value;
            rankLabel.Text = rank.ToString();
        }
    }


    internal bool Visible
    {
        set
        {
            rankElement.Visible = value;
        }
    }


    internal GuiElement GuiElement
    {
        get
        {
            return rankElement;
        }
    }


    /// <summary>
    /// Assumes the row's behaviour is a ScalableClickAnimationGuiBhvr; with any other behaviour the
    /// as-cast yields null and the assignment throws.
    /// </summary>
    internal bool Active
    {
        set
        {
            // clicking only active for existing entries
            (rankElement.GetBehaviour() as ScalableClickAnimationGuiBhvr).Active = value;
        }
    }

    /// <summary>
    /// Sets all labels and flags in one call. It writes the rank label directly and leaves the
    /// stored rank field unchanged, so the Rank getter still returns the earlier value.
    /// </summary>
    internal void Set( string playerName, int score, int rank, bool visible, bool active )
    {
        rankElement.Visible = visible;

        nameLabel.Text = playerName;
        rankLabel.Text = rank.ToString();
        scoreLabel.Text = score.ToString("###,###,###,###,##0");

        (rankElement.GetBehaviour() as ScalableClickAnimationGuiBhvr).Active = active;
    }
}


internal sealed class HighscoreWindow : GuiWindow
{
    /// <summary>
    /// Row capacity used for both the league list and the all-time list.
    /// </summary>
    internal const int RankEntryCount = 20;

    private HighscoreWindowContent highscoreWindowContent;

    /// <summary>
    /// The back button's x position from the layout. updateHighscore restores it when leaving the
    /// all-time view, which centres the button at 0.5.
    /// </summary>
    private float backButtonX;

    internal HighscoreWindow( GuiPage page, GuiSetup guiSetup, GuiSetup rankElementSetup )
    : base( page, guiSetup )
    {
        backButtonX = windowContent["Back_Button"].PositionRelParent.x;

        highscoreWindowContent = new HighscoreWindowContent( rankElementSetup,
                                                             windowContent["LeagueElementContainer"],
                                                             HighscoreWindow.RankEntryCount,
                                                             windowContent["AlltimeElementContainer"],
                                                             HighscoreWindow.RankEntryCount,
                                                             windowContent["Placeholder"] );

        (windowContent["PremiumBalance_Label"].Content as TextGuiContent).Text = PersistentState.Instance.Premium.ToString( "###,###,###,###,##0" );

        windowContent["Back_Button"].OnClicked += closeButton_OnClicked;
        windowContent["SwitchLeague_Button"].OnClicked += switchLeagueButton_OnClicked;
        windowContent["LeagueHighscore_Button"].OnClicked += leagueHighscoreButton_OnClicked;
        windowContent["AlltimeHighscore_Button"].OnClicked += alltimeHighscoreButton_OnClicked;
        windowContent["Premium_Button"].OnClicked += shopButton_OnClicked;

        windowContent["LeagueElementContainer"].ReleaseMouseOnLeave = false;
        windowContent["AlltimeElementContainer"].ReleaseMouseOnLeave = false;

        // The switch button starts disabled; OnLastHighscoreLeagueReceived enables it once a last
        // league exists.
        windowContent["SwitchLeague_Button"].WantsMouseEvents = true;

        (windowContent["SwitchLeague_Button"].GetBehaviour() as ButtonBehaviour).Disabled = true;

        // The replacer's closure reads the content's highscore type each time it runs, not just
        // once here. A null return means GetReplacerForElement does not handle this name.
        TextGuiContentPlaceholderReplacer replacer = highscoreWindowContent.GetReplacerForElement( "SwitchHighscore_Label" );

        if( replacer != null )
        {
            (windowContent["SwitchHighscore_Label"].Content as TextGuiContent).replacers.Add( replacer );
        }
        else
        {
            Debug.LogError( "Replacer null for SwitchHighscore_Label" );
        }


        // Seeds the countdown with the backend's remaining league time. The title replacer and
        // OnUpdate both cast this UserData to TimeSpan.
        windowContent["HighscoreTitle_Label"].UserData = Backend.HighscoreLeagueRemainingTime;

        replacer = highscoreWindowContent.GetReplacerForElement( "HighscoreTitle_Label" );

        if( replacer != null )
        {
            (windowContent["HighscoreTitle_Label"].Content as TextGuiContent).replacers.Add( replacer );
        }
        else
        {
            Debug.LogError( "Replacer null for HighscoreTitle_Label" );
        }

        highscoreWindowContent.OnCurrentLeagueLoaded += OnHighscoreLeagueReceived;
        highscoreWindowContent.OnLastLeagueLoaded += OnLastHighscoreLeagueReceived;

        // The first countdown tick is due one second from now.
        updateTime = Time.time + 1.0f;

        // Applies the initial highscore type to the labels, buttons and containers.
        updateHighscore();
    }

    internal event EventHandler OnShopButtonClicked;

    /// <summary>
    /// Unsubscribes the content from Backend's static events, then unsubscribes this window from
    /// the content's events.
    /// </summary>
    protected override void dispose()
    {
        base.dispose();

        highscoreWindowContent.Dispose();
        highscoreWindowContent.OnCurrentLeagueLoaded -= OnHighscoreLeagueReceived;
        highscoreWindowContent.OnLastLeagueLoaded -= OnLastHighscoreLeagueReceived;
    }

    /// <summary>
    /// If the reload finds no current league, the window closes. Otherwise the countdown restarts
    /// from the freshly reported remaining time.
    /// </summary>
    private void OnHighscoreLeagueReceived( bool success )
    {
        if( !Backend.HasHighscoreLeague )
        {
            Close();

            return;
        }

        updateTime = Time.time + 1.0f;
        windowContent["HighscoreTitle_Label"].Content.Container.UserData = Backend.HighscoreLeagueRemainingTime;
    }

    /// <summary>
    /// League switching is enabled only when a last league exists.
    /// </summary>
    private void OnLastHighscoreLeagueReceived( bool success )
    {
        (windowContent["SwitchLeague_Button"].GetBehaviour() as ButtonBehaviour).Disabled = !Backend.HasLastHighscoreLeague;
    }

    /// <summary>
    /// Time of the next countdown tick; -1 disables ticking.
    /// </summary>
    float updateTime = -1.0f;

    /// <summary>
    /// The countdown advances only when OnUpdate is called, and by at most one second per call. If
    /// calls come two seconds apart, only one second is still subtracted. Each due tick subtracts a
    /// second from the stored TimeSpan, schedules the next tick a second later and invalidates the
    /// title so its replacer reformats it. While UserData is null, the check repeats on each call
    /// and changes nothing.
    /// </summary>
    internal void OnUpdate()
    {
        if( updateTime != -1.0f && updateTime <= Time.time )
        {
            if( windowContent["HighscoreTitle_Label"].Content.Container.UserData != null )
            {
                TimeSpan time = (TimeSpan) windowContent["HighscoreTitle_Label"].Content.Container.UserData;

                windowContent["HighscoreTitle_Label"].Content.Container.UserData = time.Subtract( new TimeSpan( 0, 0, 1 ) );
                updateTime = Time.time + 1.0f;

                (windowContent["HighscoreTitle_Label"].Content as TextGuiContent).InvalidateText();
            }
        }
    }

    internal override void Open()
    {
        // Ranks are refreshed before the base class opens the window.
        highscoreWindowContent.UpdateRanks();

        base.Open();
    }

    /// <summary>
    /// Toggles between the current and the last league. When SwitchLeague reports any error, a
    /// message with the last-highscore key is shown and the view is left as it was.
    /// </summary>
    private void switchLeagueButton_OnClicked( GuiElement sender, int button, Vector3 localPos, bool down )
    {
        string error;

        error = highscoreWindowContent.SwitchLeague();

        if( !string.IsNullOrEmpty( error )  )
        {
            ShowMessage( string.Empty, "error/lasthighscore", null, false );
            
            return;
        }

        updateHighscore();
    }

    private void leagueHighscoreButton_OnClicked( GuiElement sender, int button, Vector3 localPos, bool down )
    {
        // SetState ignores a request for the type already shown, but the view is refreshed anyway.
        highscoreWindowContent.SetState( HighscoreType.CurrentLeague );

        updateHighscore();
    }

    private void alltimeHighscoreButton_OnClicked( GuiElement sender, int button, Vector3 localPos, bool down )
    {
        highscoreWindowContent.SetState( HighscoreType.Alltime );

        updateHighscore();
    }

    private void closeButton_OnClicked( GuiElement sender, int button, Vector3 localPos, bool down )
    {
        this.Close();
    }

    /// <summary>
    /// Raises OnShopButtonClicked with null event args; nothing happens when no handler is
    /// attached.
    /// </summary>
    private void shopButton_OnClicked( GuiElement sender, int button, Vector3 localPos, bool down )
    {
        if( OnShopButtonClicked != null )
        {
            OnShopButtonClicked( this, null );
        }
    }

    /// <summary>
    /// Invalidating both labels makes their replacers regenerate text for the current type. Only
    /// Alltime takes the first branch; CurrentLeague and LastLeague both show the league container
    /// together with the switch button.
    /// </summary>
    private void updateHighscore()
    {
        (windowContent["HighscoreTitle_Label"].Content as TextGuiContent).InvalidateText();
        (windowContent["SwitchHighscore_Label"].Content as TextGuiContent).InvalidateText();

        // Vector2 is a struct, so the edited copy has to be written back at the end.
        Vector2 backButtonPos = windowContent["Back_Button"].PositionRelParent;

        if( highscoreWindowContent.GetHighscoreType() == HighscoreType.Alltime )
        {
            backButtonPos.x = 0.5f;

            windowContent["SwitchLeague_Button"].Visible = false;
            (windowContent["LeagueHighscore_Button"].GetBehaviour() as ButtonBehaviour).Active = false;
            (windowContent["AlltimeHighscore_Button"].GetBehaviour() as ButtonBehaviour).Active = true;

            windowContent["LeagueElementContainer"].Visible = false;
            windowContent["AlltimeElementContainer"].Visible = true;
        }
        else
        {
            backButtonPos.x = backButtonX;

            windowContent["SwitchLeague_Button"].Visible = true;
            (windowContent["LeagueHighscore_Button"].GetBehaviour() as ButtonBehaviour).Active = true;
            (windowContent["AlltimeHighscore_Button"].GetBehaviour() as ButtonBehaviour).Active = false;

            windowContent["LeagueElementContainer"].Visible = true;
            windowContent["AlltimeElementContainer"].Visible = false;
        }

        windowContent["Back_Button"].PositionRelParent = backButtonPos;
    }
}
