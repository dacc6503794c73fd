/*
 * Plays whole runs through GameSession, driving the game with text commands such as wait, click,
 * tap and key, and reading back its state, its log and the headless screen listing. One test goes
 * from the start screen through drone selection into play and looks at premium, drones, shots,
 * level, score and structure. The other two start from GameSession.Playing and cover the gun menu
 * and the quit question, including the time scale each state sets.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J9 a run, J10 picking a gun and J14 quitting a run, through the real Level set-up.</summary>
    public class LevelTests
    {
        [Fact]
        public void RunGoesThroughDroneSelectionAndScoresKills()
        {
            using (var game = new GameSession())
            {
                // The 3.5 s wait lets the start screen come up before StartGame is clicked.
                game.Run("wait 3.5", "click StartGame", "wait 1");
                Assert.Contains("Scene was loaded: Level", game.Log);
                Assert.Equal("Intro", game.State);
                // The drone buttons are listed after a further 2 s of the intro.
                Assert.Contains("button SelectDrone0", game.Run("wait 2", "screen"));

                // the first drone is free; the second needs premium, which a new player lacks
                string notice = game.Run("click SelectDrone0", "click SelectDrone1", "screen");
                // While the notice is up, the SelectDrone1 button is not listed.
                Assert.Contains("NOT ENOUGH PREMIUM", notice);
                Assert.DoesNotContain("button SelectDrone1", notice);
                // 12 premium covers the second drone, and after buying, 12 - 5 = 7 remain.
                game.Call(() => { PersistentState.Instance.Premium = 12; return null; });
                game.Run("click CancelGetPremium", "click SelectDrone1", "click DroneSelectionFinished");
                Assert.Equal("Play", game.State);
                Assert.Equal(12 - 5, game.Call(() => PersistentState.Instance.Premium));
                // Two filled drone slots: the free first drone and the bought second one.
                Assert.Equal(2, game.Call(() => Player.Instance.drones.Count(d => d != null)));

                game.Run("wait 10");
                // waves came, enemies flew down and shot, the gun fired, kills scored and raised the level
                Assert.Contains("EnemyShot", (string)game.Call(() => string.Join(",", Object.FindObjectsOfType<Projectile>().Select(p => p.name))));
                Assert.Contains("PlayerShot", (string)game.Call(() => string.Join(",", Object.FindObjectsOfType<Projectile>().Select(p => p.name))));
                Assert.True((int)game.Call(() => GameMode.Instance.Level) >= 2);
                // GameSession.Score reads the score out of the screen listing.
                int score = GameSession.Score(game.Run("screen"));
                Assert.True(score >= 50, "score " + score);
                Assert.Equal(120f, game.Call(() => Player.Instance.MaxStructurePoints));
            }
        }

        [Fact]
        public void GunMenuInputSlowsTimeAndAGunButtonSwitchesTheGun()
        {
            using (var game = GameSession.Playing())
            {
                // A tap at the screen's centre, 360 x 640 of 720 x 1280, opens gun selection and
                // slows time to a tenth.
                game.Run("tap 360 640");
                Assert.Equal("GunSelection", game.State);
                Assert.Equal(0.1f, game.Call(() => Time.timeScale));
                Assert.Contains("button SelectGun2", game.Run("screen"));

                // Choosing a gun returns to play at full speed, with the Heavy configuration and
                // the panel gone.
                game.Run("click SelectGun2");
                Assert.Equal("Play", game.State);
                Assert.Equal(1f, game.Call(() => Time.timeScale));
                Assert.Equal("Heavy", game.Call(() => Player.Instance.gun.configuration.name));
                Assert.DoesNotContain("button SelectGun2", game.Run("screen"));
            }
        }

        [Fact]
        public void EscapeOrQuitButtonAsksAndYesEndsTheRun()
        {
            using (var game = GameSession.Playing())
            {
                // back opens the gun panel, back again asks
                game.Run("key Escape");
                Assert.Equal("GunSelection", game.State);
                game.Run("key Escape");
                Assert.Equal("AskReallyQuit", game.State);
                // The quit question stops time entirely, while the gun panel only slows it to 0.1.
                Assert.Equal(0f, game.Call(() => Time.timeScale));
                Assert.Contains("button ReallyQuitYes", game.Run("screen"));

                game.Run("click ReallyQuitNo");
                Assert.Equal("Play", game.State);
                Assert.Equal(1f, game.Call(() => Time.timeScale));
                Assert.DoesNotContain("button ReallyQuitNo", game.Run("screen"));

                // The gun panel's Quit button reaches the same question as a second Escape.
                game.Run("tap 360 640", "click Quit");
                Assert.Equal("AskReallyQuit", game.State);
                string screen = game.Run("click ReallyQuitYes", "wait 1", "screen");
                // Two StartScreen loads: one at launch and one after confirming.
                Assert.Equal(2, Regex.Matches(game.Log, "Scene was loaded: StartScreen").Count);
                Assert.Contains("button StartGame", screen);
            }
        }
    }
}
