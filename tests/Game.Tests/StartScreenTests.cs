/*
 * Exercises the start screen's settings, help, highscore and name-change panels by clicking named
 * buttons and reading the dump from game.Run("screen"), whose lines read as "text Name: value" or
 * "button Name". In-game state is checked with game.Call. Players and leagues are seeded on server
 * before the game is driven, and backend effects are read back from it. Results that depend on the
 * backend are polled with game.WaitFor rather than read once.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    /// <summary>J2 settings, J3 help, J4 highscores and J5 change name, through NewGUI's buttons and the backend stand-in.</summary>
    public class StartScreenTests : OnlineStartScreenTest
    {
        [Fact]
        public void SettingsTogglesPersistAndRelabel()
        {
            string screen = game.Run("click OpenSettings", "wait 0.1", "screen");
            Assert.Contains("text PlayerID: 1", screen);
            Assert.Contains("button ChangeName\n", screen);
            // While settings are open, the main menu's OpenHelp button is absent.
            Assert.DoesNotContain("button OpenHelp", screen);

            // ToggleControls is clicked twice, so sensitivity ends at 2 (JOYSTICK X2), while one
            // Details click gives quality 3 (HIGH).
            screen = game.Run("click ToggleSound", "click ToggleMusic", "click ToggleDetails", "click ToggleControls",
                "click ToggleControls", "click ToggleNotifications", "wait 0.1", "screen");
            Assert.Contains("ToggleSoundLabel: OFF", screen);
            Assert.Contains("ToggleMusicLabel: OFF", screen);
            Assert.Contains("ToggleDetailsLabel: HIGH", screen);
            Assert.Contains("ToggleControlsLabel: CONTROLS: JOYSTICK X2", screen);
            Assert.Contains("ToggleNotificationsLabel: OFF", screen);
            // Turning sound off mutes the AudioSource on the scene-state object, not only the
            // label.
            Assert.True((bool)game.Call(() => Object.FindObjectOfType<StartScreenSceneState>().GetComponent<AudioSource>().mute));
            Assert.Equal(3, game.Call(() => QualitySettings.level));
            // The saved values appear in the order sound, music, quality, sensitivity,
            // notifications.
            Assert.Equal("False,False,3,2,False", game.Call(() => string.Join(",", PersistentState.Instance.SoundsEnabled,
                PersistentState.Instance.MusicEnabled, PersistentState.Instance.QualityLevel, PersistentState.Instance.PlayerJoystickSensitivity,
                PersistentState.Instance.PushNotificationsEnabled)));

            // The privacy-policy click shows up as an Application.OpenURL log entry, and the fake
            // validation finishes later, hence WaitFor.
            game.Run("click OpenPrivacyPolicy", "click StartFakeValidation");
            Assert.Contains("Application.OpenURL: https://", game.Log);
            Assert.True(game.WaitFor(() => game.Log.Contains("Fake Validation. Success")));
            Assert.Contains("button OpenHelp", game.Run("click CloseSettings", "screen"));
        }

        [Fact]
        public void HelpShowsRankTextAndReturnsToMenu()
        {
            string screen = game.Run("click OpenHelp", "wait 0.1", "screen");
            Assert.Contains("text HelpRankText: RANK 3", screen);
            Assert.DoesNotContain("button StartGame", screen);
            // The child's scale is compared with the exact float quotient, with no tolerance.
            Assert.Equal(252f / 315f, game.Call(() => Object.FindObjectOfType<NewGUI>().itemScale[0].transform.GetChild(0).localScale.x));
            Assert.Contains("button StartGame", game.Run("click CloseHelp", "screen"));
        }

        [Fact]
        public void HighscoresListLeagueAllTimeAndLastLeague()
        {
            // AddPlayer takes a name, a league score and an all-time score, as the league rows and
            // all-time rows below show.
            server.AddPlayer("Vega", 900, 5000);
            server.AddPlayer("Rigel", 300, 100);
            // ShowHighscore is clicked again on each poll until the league timer text appears.
            Assert.True(game.WaitFor(() => game.Run("click ShowHighscore", "screen").Contains("HighscoreTimer: 6 DAYS  23 HOURS")));
            // the panel follows the league as the scene state polls it
            Assert.True(game.WaitFor(() => Rows().Contains("Vega")));
            // The expected string fixes the row order: the two ScoreRow clones with Vega first,
            // then the player's own PlayerScoreRow with 0.
            Assert.Equal("ScoreRow(Clone):Vega:900,ScoreRow(Clone):Rigel:300,PlayerScoreRow(Clone):Player:0", Rows());
            game.Run("click SwitchToAllTime");
            // All-time scores carry a thousands separator, and the timer is only shown for the
            // league.
            Assert.Equal("ScoreRow(Clone):Vega:5,000,ScoreRow(Clone):Rigel:100,PlayerScoreRow(Clone):Player:0", Rows());
            Assert.DoesNotContain("HighscoreTimer", game.Run("screen"));

            server.StartNewLeague();
            game.Run("click SwitchToLeague");
            // After a new league starts, the panel is hidden and reshown on each poll until
            // Backend.HasLastHighscoreLeague is true; these clicks return an empty string.
            Assert.True(game.WaitFor(() => game.Run("click HideHighscore", "click ShowHighscore") == "" && (bool)game.Call(() => Backend.HasLastHighscoreLeague)));
            // The last-league view still holds Vega's 900.
            Assert.Contains("SHOW CURRENT LEAGUE", game.Run("click ToggleLast", "screen"));
            Assert.StartsWith("ScoreRow(Clone):Vega:900", Rows());
            Assert.Contains("button StartGame", game.Run("click HideHighscore", "screen"));
        }

        /// <summary>
        /// Joins each FillHighscoreEntry as object name, player name and score text, separated by
        /// commas.
        /// </summary>
        private string Rows() => (string)game.Call(() => string.Join(",", Object.FindObjectsOfType<FillHighscoreEntry>()
            .Select(r => r.name + ":" + r.playerName.text + ":" + r.scoreText.text)));

        [Fact]
        public void ChangeNameRefusesShortAndTakenNamesAndSavesAnAcceptedOne()
        {
            int other = server.AddPlayer("Vega", 0, 0);
            // "ab" is refused at once, with no wait, because the name is too short.
            game.Run("click OpenSettings", "click ChangeName", "type NameInput ab", "click AcceptNameChange");
            Assert.Contains("text NameError: THE NAME IS TOO SHORT", game.Run("screen"));
            game.Run("type NameInput Vega", "click AcceptNameChange");
            // A taken name is refused only after the backend answers, so the error is polled.
            Assert.True(game.WaitFor(() => game.Run("screen").Contains("NameError: THIS NAME IS NOT AVAILABLE")));

            game.Run("type NameInput Starpilot", "click AcceptNameChange");
            // An accepted name closes the input field and is stored locally and on the server
            // under id 1, the PlayerID the settings show.
            Assert.True(game.WaitFor(() => game.Run("screen").Contains("text NameLabel: NAME: Starpilot")));
            Assert.DoesNotContain("NameInput", game.Run("screen"));
            Assert.Equal("Starpilot", game.Call(() => PersistentState.Instance.Name));
            Assert.Equal("Starpilot", server.GetName(1));
            // The other player's name stays unchanged.
            Assert.Equal("Vega", server.GetName(other));
        }
    }
}
