/*
 * Starts fresh GameSession instances and checks the splash-to-start-screen flow, quitting, and
 * what the data folder carries into the next start. Tests that span two starts keep the first
 * session's DataFolder and pass it to the second constructor, so both sessions share one save.
 * Each using block disposes its session before the next one begins.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>J1 launch, J16 quit and the save kept across starts (J7's local part).</summary>
    public class StartTests
    {
        [Fact]
        public void LaunchShowsSplashThenStartScreenInEnglish()
        {
            using (var game = new GameSession())
            {
                // After one second only the splash has loaded; by 3.5 seconds in all, the start
                // screen has loaded.
                game.Run("wait 1");
                Assert.Contains("Scene was loaded: SplashScreen", game.Log);
                Assert.DoesNotContain("StartScreen", game.Log);
                string screen = game.Run("wait 2.5", "screen");
                Assert.Contains("Scene was loaded: StartScreen", game.Log);
                Assert.Contains("button StartGame", screen);
                Assert.Contains("PREMIUM", screen);
                Assert.True((bool)game.Call(() => PersistentState.Instance.Running));
            }
        }

        [Fact]
        public void ClickEndsSplashOnlyAfterMinimumTime()
        {
            using (var game = new GameSession())
            {
                // The first tap at 0.5 s is ignored, while the second at 1.2 s (0.5 + 0.2 + 0.5)
                // loads the start screen. The minimum splash time therefore lies between those
                // two.
                game.Run("wait 0.5", "tap 100 100", "wait 0.2");
                Assert.DoesNotContain("Loading Scene: StartScreen", game.Log);
                game.Run("wait 0.5", "tap 100 100", "wait 0.2");
                Assert.Contains("Loading Scene: StartScreen", game.Log);
            }
        }

        [Fact]
        public void StartAfterCrashResetsQuality()
        {
            string folder;
            using (var game = new GameSession())
            {
                folder = game.DataFolder;
                // Persist runs without a quit, so the next start from this folder reports a prior
                // crash and resets QualityLevel from 3 to 0.
                game.Call(() => { PersistentState.Instance.QualityLevel = 3; PersistentState.Instance.Persist(); return null; });
            }
            using (var game = new GameSession(folder))
            {
                Assert.Contains("PRIOR CRASH DETECTED", game.Log);
                Assert.Equal(0, game.Call(() => PersistentState.Instance.QualityLevel));
            }
        }

        [Fact]
        public void EscapeOnStartScreenQuitsAndClearsRunning()
        {
            string folder;
            using (var game = new GameSession())
            {
                folder = game.DataFolder;
                // The 3.5 s wait reaches the start screen before Escape is pressed.
                game.Run("wait 3.5", "key Escape");
                Assert.Contains("Application.Quit", game.Log);
                Assert.False((bool)game.Call(() => PersistentState.Instance.Running));
            }
            // Quitting cleared Running, so a start from the same folder logs no crash.
            using (var game = new GameSession(folder))
            {
                Assert.DoesNotContain("PRIOR CRASH DETECTED", game.Log);
            }
        }

        [Fact]
        public void SettingIsSavedEncryptedAndReadBackOnNextStart()
        {
            string folder;
            using (var game = new GameSession())
            {
                folder = game.DataFolder;
                // Music is turned off and the game is quit, then the value is read after a short
                // wait.
                game.Run("wait 3.5", "click OpenSettings", "click ToggleMusic", "quit", "wait 0.1");
                Assert.False((bool)game.Call(() => PersistentState.Instance.MusicEnabled));
            }
            // The plain field name must not appear in cache.dat, yet the next start still reads
            // MusicEnabled back as false.
            Assert.DoesNotContain("MusicEnabled", File.ReadAllText(Path.Combine(folder, "cache.dat")));
            using (var game = new GameSession(folder))
            {
                Assert.False((bool)game.Call(() => PersistentState.Instance.MusicEnabled));
            }
        }
    }
}
