using System;
using System.IO;
using System.Linq;
using BackendStandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's own Backend and PersistentState against the backend stand-in: J1's registration, J7's
    /// backup and recovery, J8's server messages.</summary>
    public class BackendTests : IDisposable
    {
        private readonly BackendServer server = new BackendServer { Log = null };

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Matching the method name plus a space keeps a method whose name merely begins with
        /// another from being counted with it.
        /// </summary>
        private int Count(string method) => server.Requests.Count(r => r.StartsWith(method + " "));

        [Fact]
        public void LaunchRegistersOnceAndSendsOfflineBest()
        {
            string folder;
            using (var game = new GameSession(null, server.Url))
            {
                // Kept so that the second session starts from the same saved data, as a relaunch
                // would.
                folder = game.DataFolder;
                Assert.True(game.WaitFor(() => Count("log.login") > 0));
                Assert.Equal(1, game.Call(() => PersistentState.Instance.PlayerId));
                Assert.False(string.IsNullOrEmpty((string)game.Call(() => PersistentState.Instance.InstallId)));
                // a best score reached offline waits for the next registration
                game.Call(() => { PersistentState.Instance.RegisterOfflineScore(700); PersistentState.Instance.Persist(); return null; });
                game.Run("quit", "wait 0.1");
            }
            using (var game = new GameSession(folder, server.Url))
            {
                // The relaunch should send the offline best of 700 for player 1, and the next
                // check expects it cleared locally afterwards.
                Assert.True(game.WaitFor(() => Count("log.login") > 1 && server.AllTimeScore(1) == 700));
                Assert.True(game.WaitFor(() => (int)game.Call(() => PersistentState.Instance.BestReachedOfflineScore) == 0));
            }
            // Two launches but one registration: the relaunch reuses the stored player id and
            // sends no device update.
            Assert.Equal(1, Count("device.register"));
            Assert.Equal(0, Count("device.update"));
        }

        [Fact]
        public void BackupEvery20SecondsIsRecoveredAfterReinstall()
        {
            using (var game = new GameSession(null, server.Url))
            {
                game.Run("wait 3.5", "click OpenSettings", "click ToggleMusic");
                // Up to 25 seconds of game time leaves room for a full 20-second backup interval
                // after the toggle.
                Assert.True(game.WaitFor(() => server.GetStore(1)?.ContainsKey("MusicEnabled") == true, 25f));
                Assert.Equal("False", server.GetStore(1)["MusicEnabled"]);
                // Deleting the data folder imitates a reinstall; the next session also gets a new
                // empty folder because it passes null.
                Directory.Delete(game.DataFolder, true);
            }
            using (var game = new GameSession(null, server.Url))
            {
                // The server is shared by both sessions, so this count includes the first
                // session's requests.
                Assert.True(game.WaitFor(() => Count("store.get") > 1));
                Assert.True(game.WaitFor(() => !(bool)game.Call(() => PersistentState.Instance.MusicEnabled)));
                Assert.Equal(1, game.Call(() => PersistentState.Instance.PlayerId));
            }
        }

        [Fact]
        public void ServerMessagesTakeEffectAndAreAcknowledged()
        {
            using (var game = new GameSession(null, server.Url))
            {
                Assert.True(game.WaitFor(() => Count("log.login") > 0));
                server.QueueMessage(1, "PREMIUM_ADD", "50");
                server.QueueMessage(1, "NAME_RESET", "Comet");
                server.QueueMessage(1, "VERSION_INCOMPATIBLE", "");
                game.Run("wait 3");
                Assert.True(game.WaitFor(() => (int)game.Call(() => PersistentState.Instance.Premium) == 50));
                Assert.True(game.WaitFor(() => (string)game.Call(() => PersistentState.Instance.Name) == "Comet"));
                Assert.True(game.WaitFor(() => game.Run("screen").Contains("PLEASE UPDATE THE GAME")));
                // Of the three queued messages, exactly one is expected to stay pending once the
                // effects above are seen.
                Assert.True(game.WaitFor(() => server.PendingMessages(1).Count == 1));
                Assert.Contains("50", game.Run("screen"));
            }
        }
    }
}
