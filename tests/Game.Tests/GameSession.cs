using System;
using System.IO;
using System.Text;
using BackendStandIn;
using HostProgram;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// One start of the game, as the start program runs it, in an AppDomain of its own so that every session begins
    /// with fresh static state. Frames follow each other at once, with a short pause for the backend's threads.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        private readonly Remote remote;
        public readonly string DataFolder;

        public GameSession(string dataFolder = null, string backendUrl = "http://127.0.0.1:9/rest.php")
        {
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            string bin = Path.GetDirectoryName(typeof(GameSession).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain("game", null, new AppDomainSetup { ApplicationBase = bin });
            remote = (Remote)domain.CreateInstanceAndUnwrap(typeof(Remote).Assembly.FullName, typeof(Remote).FullName);
            remote.Start(DataFolder, backendUrl);
        }

        /// <summary>Runs the commands of the start program; returns what they print.</summary>
        public string Run(params string[] commands) => remote.Run(commands);

        /// <summary>Everything the game logged so far.</summary>
        public string Log => remote.Log;

        public bool QuitRequested => remote.QuitRequested;

        /// <summary>
        /// Lets the game run until the condition holds: at most the given seconds of game time, and at least a minute of
        /// the clock, since the backend's threads answer in real time however slowly frames go on a busy machine.
        /// </summary>
        public bool WaitFor(Func<bool> condition, float seconds = 15f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (float waited = 0f; !condition(); waited += 0.25f)
            {
                if (waited > seconds && clock.Elapsed.TotalSeconds > 60)
                {
                    return false;
                }
                Run("wait 0.25");
            }
            return true;
        }

        /// <summary>A new session playing a run: past the splash, the start screen and the drone selection.</summary>
        public static GameSession Playing()
        {
            var game = new GameSession();
            game.Run("wait 3.5", "click StartGame", "wait 3", "click DroneSelectionFinished", "wait 1");
            Xunit.Assert.Equal("Play", game.State);
            return game;
        }

        /// <summary>The arcade game mode's state during a run.</summary>
        public string State => (string)Call(() => ((ArcadeGameMode)GameMode.Instance).State.ToString());

        /// <summary>The HUD's score on a printed screen.</summary>
        public static int Score(string screen) =>
            int.Parse(System.Text.RegularExpressions.Regex.Match(screen, @"text Score: ([\d,]+)").Groups[1].Value.Replace(",", ""));

        /// <summary>Runs a lambda that captures nothing inside the game's domain, e.g. to read its state.</summary>
        public object Call(Func<object> read) => remote.Call(read);

        /// <summary>
        /// Ends the session: no more frames run, so the game starts nothing new and its last requests end on their own.
        /// The domain is not unloaded: under Mono an unload aborts the game's threads in the middle of their network
        /// reads, which leaves the process unable to exit after its tests, or crashes it.
        /// </summary>
        public void Dispose()
        {
        }

        public sealed class Remote : MarshalByRefObject
        {
            private readonly StringBuilder log = new StringBuilder();
            private Host host;

            public void Start(string dataFolder, string backendUrl)
            {
                Debug.Logged += line => { lock (log) log.AppendLine(line); };
                host = new Host(dataFolder, backendUrl, false);
            }

            public string Run(string[] commands)
            {
                var output = new StringBuilder();
                foreach (string command in commands)
                {
                    output.Append(host.Execute(command));
                }
                return output.ToString();
            }

            public string Log { get { lock (log) return log.ToString(); } }
            public bool QuitRequested => Engine.QuitRequested;
            public object Call(Func<object> read) => read();
            public override object InitializeLifetimeService() => null;
        }
    }

    /// <summary>A test that starts on the start screen, online with the backend stand-in.</summary>
    public abstract class OnlineStartScreenTest : IDisposable
    {
        protected readonly BackendServer server = new BackendServer { Log = null };
        protected readonly GameSession game;

        protected OnlineStartScreenTest()
        {
            game = new GameSession(null, server.Url);
            game.Run("wait 3.5");
            // registered (the player id known) and online (the highscore button follows the connection)
            Xunit.Assert.True(game.WaitFor(() => (int)game.Call(() => PersistentState.Instance.PlayerId) > 0
                && game.Run("screen").Contains("button ShowHighscore\n")));
        }

        public void Dispose()
        {
            game.Dispose();
            server.Dispose();
        }
    }
}
