/*
 * Tracks which highscore list is selected (current league, last league or all-time) and turns
 * backend load events into events of its own. The constructor subscribes to Backend's static
 * events and sets the static RankGuiElement.RankSetup, so Dispose must be called to drop those
 * subscriptions. Load results set lastHighscoreLoaded, which SwitchLeague and GetError use to tell
 * an offline state apart from a missing last league. Label text comes from replacers built by
 * GetReplacerForElement, whose closures read the selected type each time they run.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


internal sealed class HighscoreWindowContent
{
    /// <summary>
    /// Starts at the enum's default value until SetState or SwitchLeague changes it.
    /// </summary>
    private HighscoreType highscoreType;

    /// <summary>
    /// Row slots sized by the maximum entry counts; a null slot holds no row.
    /// </summary>
    private RankGuiElement[] leagueGuiElements;
    private RankGuiElement[] alltimeGuiElements;

    private GuiElement leagueContainer;
    private GuiElement alltimeContainer;

    private GuiElement placeholderElement;

    private int maxLeagueEntries;
    private int maxAlltimeEntries;

    /// <summary>
    /// True only while the latest last-league load reported success; a later failed load sets it
    /// back to false.
    /// </summary>
    private bool lastHighscoreLoaded;

    
    internal HighscoreWindowContent( GuiSetup rankElementSetup, GuiElement leagueContainer, int maxLeagueEntries, GuiElement alltimeContainer, int maxAlltimeEntries, GuiElement placeholderElement )
    {
        // This is static, so every RankGuiElement created afterwards, from any window, uses this
        // setup.
        RankGuiElement.RankSetup = rankElementSetup;

        this.leagueContainer = leagueContainer;
        this.alltimeContainer = alltimeContainer;
        this.maxAlltimeEntries = maxAlltimeEntries;
        this.maxLeagueEntries = maxLeagueEntries;

        this.placeholderElement = placeholderElement;

        leagueGuiElements = new RankGuiElement[maxLeagueEntries];
        alltimeGuiElements = new RankGuiElement[maxAlltimeEntries];

        Backend.OnHighscoreLeagueReceived += Backend_OnCurrentLeagueReceived;
        Backend.OnLastHighscoreLeagueReceived += Backend_OnLastLeagueReceived;
    }


    internal event GetHighscoreCompletedHandler OnCurrentLeagueLoaded;
    internal event GetHighscoreCompletedHandler OnLastLeagueLoaded;


    internal void UpdateRanks()
    {
    }


    /// <summary>
    /// Removes the row at index from container and empties its slot. An already empty slot is
    /// skipped, so repeated calls have no further effect.
    /// </summary>
    private void destroyRankElement( GuiElement container, RankGuiElement[] rankElements, int index )
    {
        if( rankElements[index] == null )
        {
            return;
        }

        container.RemoveChild( rankElements[index].GuiElement );
        rankElements[index] = null;
    }

    private void loadLastHighscore()
    {
        Backend.GetLastHighscore( null );
    }

    /// <summary>
    /// Ranks are updated before listeners run, and success is passed on unchanged.
    /// </summary>
    private void Backend_OnCurrentLeagueReceived( bool success )
    {
        UpdateRanks();

        if( OnCurrentLeagueLoaded != null )
        {
            OnCurrentLeagueLoaded( success );
        }
    }

    private void Backend_OnLastLeagueReceived( bool success )
    {
        lastHighscoreLoaded = success;

        UpdateRanks();

        if( OnLastLeagueLoaded != null )
        {
            OnLastLeagueLoaded( success );
        }
    }


    internal HighscoreType GetHighscoreType()
    {
        return highscoreType;
    }


    internal void Dispose()
    {
        Backend.OnHighscoreLeagueReceived -= Backend_OnCurrentLeagueReceived;
        Backend.OnLastHighscoreLeagueReceived -= Backend_OnLastLeagueReceived;
    }


    /// <summary>
    /// Maps the selected type to the matching Backend list; an unknown type is logged and yields
    /// null.
    /// </summary>
    internal List<HighscoreEntry> GetHighscore()
    {
        switch( highscoreType )
        {
            case HighscoreType.CurrentLeague:
                return Backend.HighscoreLeague;

            case HighscoreType.LastLeague:
                return Backend.LastHighscoreLeague;

            case HighscoreType.Alltime:
                return Backend.HighscoreGlobal;

            default:

                Debug.LogError( "Failed to get Highscore: Unknown Type: " + highscoreType );
                break;
        }

        return null;
    }

    /// <summary>
    /// Only LastLeague can produce an error. A successful load with no last league gives
    /// error/lasthighscore, a failed or missing load gives error/offline, and a loaded last league
    /// gives an empty string.
    /// </summary>
    private string GetError( HighscoreType type )
    {
        switch( type )
        {
            case HighscoreType.LastLeague:

                if( lastHighscoreLoaded && !Backend.HasLastHighscoreLeague )
                {
                    return "error/lasthighscore";
                }
                else if( !lastHighscoreLoaded )
                {
                    return "error/offline";
                }

                break;
        }

        return string.Empty;
    }


    /// <summary>
    /// Toggles between the current and the last league. Leaving CurrentLeague runs the same checks
    /// as GetError does for LastLeague and returns the error key without changing state when a
    /// check fails. From LastLeague it always switches back, and from Alltime it does nothing. An
    /// empty return means success.
    /// </summary>
    internal string SwitchLeague()
    {
        switch( highscoreType )
        {
            case HighscoreType.CurrentLeague:

                if( lastHighscoreLoaded && !Backend.HasLastHighscoreLeague )
                {
                    return "error/lasthighscore";
                }
                else if( !lastHighscoreLoaded )
                {
                    return "error/offline";
                }

                this.SetStateLastLeague();
                break;

            case HighscoreType.LastLeague:

                this.SetStateCurrentLeague();
                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns null for any element name other than the two handled here.
    /// </summary>
    internal TextGuiContentPlaceholderReplacer GetReplacerForElement( string elementName )
    {
        if( elementName.Equals( "SwitchHighscore_Label" ) )
        {
            return new TextGuiContentPlaceholderReplacer( ( Container1, origText ) =>
            {
                switch( highscoreType )
                {
                    case HighscoreType.CurrentLeague:
                        return Localization.Instance.GetLocaText( "highscore/showLast" );

                    case HighscoreType.LastLeague:
                        return Localization.Instance.GetLocaText( "highscore/showCurrent" );
                }

                // Alltime gets an empty switch label.
                return string.Empty;
            } );
        }
        else if( elementName.Equals( "HighscoreTitle_Label" ) )
        {
            return new TextGuiContentPlaceholderReplacer( ( Container1, origText ) =>
            {
                switch( highscoreType )
                {
                    case HighscoreType.CurrentLeague:
                    {
                        if( Container1.UserData == null )
                        {
                            return string.Empty;
                        }

                        TimeSpan time = (TimeSpan) Container1.UserData;

                        // Days are folded into hours, so 1 day, 2 h, 5 min and 9 s give 26:05:09.
                        // Each part is padded only when it is at most nine, so 100 hours prints as
                        // 100.
                        int hours = ( time.Days * 24 + time.Hours );
                        string hourString = string.Empty + hours;

                        string minuteString = string.Empty + time.Minutes;
                        string secondString = string.Empty + time.Seconds;

                        if( hours <= 9 ) hourString = "0" + hours;
                        if( time.Minutes <= 9 ) minuteString = "0" + time.Minutes;
                        if( time.Seconds <= 9 ) secondString = "0" + time.Seconds;

                        string timeString;
                        timeString = hourString + ":" + minuteString + ":" + secondString;

                        // The formatted time replaces %time% in the localized round text.
                        return Localization.Instance.GetLocaText( "highscore/thisround" ).Replace( "%time%", timeString );
                    }

                    case HighscoreType.LastLeague:

                        return Localization.Instance.GetLocaText( "highscore/lastround" );
                }

                return string.Empty;
            } );
        }

        return null;
    }


    /// <summary>
    /// Requesting the type already selected returns at once; unrecognised values fall through to
    /// the current league.
    /// </summary>
    internal void SetState( HighscoreType type )
    {
        if( highscoreType == type )
        {
            return;
        }

        switch( type )
        {
            case HighscoreType.LastLeague:

                SetStateLastLeague();
                break;


            case HighscoreType.Alltime:

                SetStateAlltime();
                break;

            case HighscoreType.CurrentLeague:
            default:

                SetStateCurrentLeague();
                break;
        }
    }

    private void SetStateCurrentLeague()
    {
        highscoreType = HighscoreType.CurrentLeague;

        UpdateRanks();
    }

    private void SetStateLastLeague()
    {
        highscoreType = HighscoreType.LastLeague;

        UpdateRanks();
    }

    private void SetStateAlltime()
    {
        highscoreType = HighscoreType.Alltime;
    }
}
