/*
 * Plays the end of a run through GameSession: loot drops and the EMP consumable, a continue paid
 * with a free continue or with premium, the countdown and its timeout, game over offline and
 * online, and the coupon. Crash is the shared way to die: it deals two 1000-point hits to the
 * player's DamageReceiver on the game's thread, then runs the given commands and returns their
 * output. The online tests start a BackendServer, point the session at its URL and wait for
 * HasHighscoreLeague before starting a run. Where a result must persist, the save folder is
 * reopened in a fresh session afterwards.
 */
using System.Linq;
using System.Text.RegularExpressions;
using BackendStandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J11 loot and consumables, J12 continuing after death, J13 game over and J15 the coupon, through the
    /// real Level set-up (offline, or with the backend stand-in).</summary>
    public class RunEndTests
    {
        /// <summary>Hits the ship past its shield, then past its structure, as crashes do; then runs the commands.</summary>
        private static string Crash(GameSession game, params string[] commands)
        {
            game.Call(() =>
            {
                // 1000 a hit is far above the 120 structure points the ship has in these runs.
                Player.Instance.GetComponent<DamageReceiver>().OnDamage(1000f, null);
                Player.Instance.GetComponent<DamageReceiver>().OnDamage(1000f, null);
                return null;
            });
            return game.Run(commands);
        }

        [Fact]
        public void KilledEnemiesDropLootThatIsCollectedAndTheConsumableFires()
        {
            using (var game = GameSession.Playing())
            {
                // this test's dice: only the EMP weighs, so the drop is known; counters and chances still decide
                game.Call(() =>
                {
                    // Every loot prototype except Consumable_Emp, inactive ones included, loses
                    // its chance, so any drop must be the EMP.
                    foreach (Loot loot in ArcadeLevelGenerator.Instance.lootPrototypeHolder.GetComponentsInChildren<Loot>(true).Where(l => !(l is Consumable_Emp)))
                    {
                        // GetField finds only public fields, so chanceOfDrop is zeroed only on
                        // types that declare it publicly; ?. skips the rest.
                        loot.GetType().GetField("chanceOfDrop")?.SetValue(loot, 0);
                        if (loot is WeaponUp_Temporary upgrade)
                        {
                            // Upgrades roll from per-level chances instead, so those are replaced
                            // by an array of zeros.
                            upgrade.chancesOfDropPerLevel = new int[2];
                        }
                    }
                    return null;
                });
                // Waits up to 40 s for any Loot object in the scene.
                Assert.True(game.WaitFor(() => (int)game.Call(() => Object.FindObjectsOfType<Loot>().Length) > 0, 40f));
                // nothing drops before ten kills (two levels of five)
                Assert.True((int)game.Call(() => GameMode.Instance.Level) >= 3);
                Assert.StartsWith("Consumable_Emp", (string)game.Call(() => Object.FindObjectsOfType<Loot>()[0].name));

                // it drifts down into the ship, which collects it
                Assert.True(game.WaitFor(() => (int)game.Call(() => Player.Instance.consumableAmount) == 3, 20f));
                Assert.Equal("Emp", game.Call(() => Player.Instance.consumableName));
                Assert.Equal("Consumable1", game.Call(() => Object.FindObjectOfType<LevelGUI>().consumableIcon.sprite.name));
                Assert.Contains("text ConsumableAmount: 3", game.Run("screen"));

                // the consumable input fires it at the enemies on screen: its effect, then they stop
                Assert.True(game.WaitFor(() => (bool)game.Call(() => ObjectManager.Enemies.Any(e => e.GetComponent<LifetimeEvents>().IsVisible))));
                // A short press of the Consumable axis spends one charge: 3 becomes 2.
                game.Run("axis Consumable 1", "wait 0.1", "axis Consumable 0");
                Assert.Equal(2, game.Call(() => Player.Instance.consumableAmount));
                Assert.Contains("text ConsumableAmount: 2", game.Run("screen"));
                Assert.Contains("EmpEffect", (string)game.Call(() => string.Join(",", Object.FindObjectsOfType<Effect>().Select(e => e.name))));
                // At least one enemy must be EMPed and have its gun disabled.
                Assert.True((bool)game.Call(() => ObjectManager.Enemies.Any(e => e.isEMPed && !e.GetComponentInChildren<Gun>().enabled)));
                // No log line may start with "Exception: ".
                Assert.DoesNotMatch("(?m)^Exception: ", game.Log);
            }
        }

        [Fact]
        public void FreeContinueResumesThenTimeoutEndsTheRunOffline()
        {
            using (var game = GameSession.Playing())
            {
                // With one free continue, the panel offers to use it rather than buy.
                game.Call(() => { PersistentState.Instance.Continues = 1; return null; });
                string panel = Crash(game, "screen");
                Assert.Equal("Continue", game.State);
                Assert.Equal(0f, game.Call(() => Time.timeScale));
                // The countdown shows 9 here and 7 after 2.5 s more, so it keeps running while the
                // time scale is 0.
                Assert.Contains("text Countdown: 9", panel);
                Assert.Contains("text Continues: YOU HAVE 1 CONTINUES", panel);
                Assert.Contains("text BuyContinueLabel: USE", panel);
                Assert.Contains("text Countdown: 7", game.Run("wait 2.5", "screen"));

                game.Run("click BuyContinue");
                Assert.Equal("Play", game.State);
                // Using the continue spends it, restores the 120 structure points and raises the
                // super shield.
                Assert.Equal(0, game.Call(() => PersistentState.Instance.Continues));
                Assert.Equal(120f, game.Call(() => Player.Instance.StructurePoints));
                Assert.True((bool)game.Call(() => Player.Instance.superShield.activeSelf));
                Assert.Equal(1f, game.Call(() => Time.timeScale));
                Assert.DoesNotContain("button BuyContinue", game.Run("screen"));

                // once the shield is gone, a second death with nothing to pay with times out
                game.Run("wait 6");
                Crash(game);
                Assert.Equal("Continue", game.State);
                Assert.Contains("text BuyContinueLabel: BUY", game.Run("screen"));
                // 14 s outlasts the countdown, which ends the run in GameOver.
                string over = game.Run("wait 14", "screen");
                Assert.Equal("GameOver", game.State);
                Assert.Matches(@"text FinalScore: SCORE \d", over);
                Assert.Contains("button GameOverMenu", over);
                // Offline, the game-over panel shows its go-online warning.
                Assert.True((bool)game.Call(() => Object.FindObjectOfType<GameOverPanel>().goOnlineWarning.activeSelf));
                Assert.DoesNotMatch("(?m)^Exception: ", game.Log);
            }
        }

        [Fact]
        public void TooLittlePremiumShowsTheNoticeThenPremiumPaysAndCloseEndsTheRun()
        {
            using (var game = GameSession.Playing())
            {
                // The player tries to buy a continue with too little premium; the countdown text
                // is captured 1.5 s later.
                string countdown = Regex.Match(Crash(game, "click BuyContinue", "wait 1.5", "screen"), "text Countdown: .").Value;
                string notice = game.Run("wait 3", "screen");
                Assert.Contains("NOT ENOUGH PREMIUM", notice);
                // the countdown waits while the notice is open
                Assert.Contains(countdown, notice);
                // BuyPremium opens the shop, which lists its first item.
                Assert.Contains("button BuyItem0", game.Run("click BuyPremium", "screen"));
                // cancelling the notice lets the countdown go on
                game.Run("click CloseShop", "click CancelGetPremium");
                Assert.DoesNotContain(countdown, game.Run("wait 1.5", "screen"));

                // 25 premium pays for the continue and 5 remain, so the continue costs 20.
                game.Call(() => { PersistentState.Instance.Premium = 25; return null; });
                game.Run("click BuyContinue");
                Assert.Equal("Play", game.State);
                Assert.Equal(5, game.Call(() => PersistentState.Instance.Premium));
                // The purchase is reported to analytics as a continue.
                Assert.Contains("Analytics: item_bought type=continue", game.Log);
                Assert.True((bool)game.Call(() => Player.Instance.superShield.activeSelf));

                game.Run("wait 6");
                // CloseContinue gives up at once, so 4 s later the run is over.
                Crash(game, "click CloseContinue", "wait 4");
                Assert.Equal("GameOver", game.State);
                Assert.Contains("button GameOverRetry", game.Run("screen"));
            }
        }

        [Fact]
        public void GameOverOnlineSendsTheScoreAsksTheNameShowsTheRowsAndRetries()
        {
            using (var server = new BackendServer { Log = null })
            using (var game = new GameSession(null, server.Url))
            {
                server.AddPlayer("Ace", 100000, 100000);
                server.AddPlayer("Bee", 1, 1);
                game.Run("wait 3.5");
                // The run starts only after the backend reports a highscore league.
                Assert.True(game.WaitFor(() => (bool)game.Call(() => Backend.HasHighscoreLeague)));
                game.Run("click StartGame", "wait 3", "click DroneSelectionFinished", "wait 10");
                int id = (int)game.Call(() => PersistentState.Instance.PlayerId);

                // the outro sends the score the run ended with
                int score = GameSession.Score(Crash(game, "screen"));
                Assert.True(score > 0);
                game.Run("click CloseContinue", "wait 4");
                // The server's league score for this player must come to equal the score shown at
                // the crash.
                Assert.True(game.WaitFor(() => server.LeagueScore(id) == score));

                // no name yet: the name prompt comes first
                Assert.Equal("GameOver", game.State);
                // A player without a name is asked first, with "Player" filled in.
                Assert.Contains("field NameInput: Player", game.Run("screen"));
                game.Run("type NameInput Nova", "click AcceptNameChange");
                // Waits until the name is accepted and the final score is listed.
                Assert.True(game.WaitFor(() => game.Run("screen").Contains("text FinalScore")));
                string over = game.Run("screen");
                Assert.Equal("Nova", server.GetName(id));
                // The score is formatted with N0, so the digit grouping matches the screen.
                Assert.Contains("text FinalScore: SCORE " + GameSession.Score(over).ToString("N0"), over);
                Assert.Contains("text Name: Ace", over);
                Assert.Contains("text Name: Nova", over);
                Assert.Contains("text Name: Bee", over);
                Assert.DoesNotContain("field NameInput", over);

                // Retry loads Level a second time and starts again at the Intro.
                game.Run("click GameOverRetry", "wait 1");
                Assert.Equal(2, Regex.Matches(game.Log, "Scene was loaded: Level").Count);
                Assert.Equal("Intro", game.State);
            }
        }

        [Fact]
        public void GameOverAfterAFailedSendKeepsTheBestOfflineScoreAndMenuGoesToTheStartScreen()
        {
            string folder;
            int score;
            using (var server = new BackendServer { Log = null })
            using (var game = new GameSession(null, server.Url))
            {
                // The save folder is kept so a second session can read it below.
                folder = game.DataFolder;
                game.Run("wait 3.5");
                Assert.True(game.WaitFor(() => (bool)game.Call(() => Backend.HasHighscoreLeague)));
                game.Run("click StartGame", "wait 3", "click DroneSelectionFinished", "wait 10");
                // the connection goes: the backend is no longer to be reached
                game.Call(() => { Backend.BackendUrl = "http://127.0.0.1:9/rest.php"; return null; });
                // the run's next score update finds it gone
                Assert.True(game.WaitFor(() => !(bool)game.Call(() => Backend.IsConnected)));

                // The player dies, closes the continue panel, and the score is read from the
                // game-over screen.
                score = GameSession.Score(Crash(game, "click CloseContinue", "wait 4", "screen"));
                Assert.True(score > 0);
                // With the send failed, the score is kept as the best offline score.
                Assert.True(game.WaitFor(() => (int)game.Call(() => PersistentState.Instance.BestReachedOfflineScore) == score));
                // offline there is no name prompt
                string over = game.Run("screen");
                Assert.Equal("GameOver", game.State);
                Assert.Contains("text FinalScore: SCORE " + score.ToString("N0"), over);
                Assert.DoesNotContain("field NameInput", over);

                // GameOverMenu loads the start screen a second time.
                game.Run("click GameOverMenu", "wait 1");
                Assert.Equal(2, Regex.Matches(game.Log, "Scene was loaded: StartScreen").Count);
                Assert.Contains("button StartGame", game.Run("screen"));
                // Quits the game before a new session reuses the folder.
                game.Run("quit", "wait 0.1");
            }
            // kept in the save for the next registration
            using (var game = new GameSession(folder))
            {
                // A fresh session on the same folder loads the score back.
                Assert.Equal(score, game.Call(() => PersistentState.Instance.BestReachedOfflineScore));
            }
        }

        [Fact]
        public void ReachingTheCouponLevelGetsAndStoresACoupon()
        {
            string folder, code;
            using (var server = new BackendServer { Log = null })
            using (var game = new GameSession(null, server.Url))
            {
                folder = game.DataFolder;
                game.Run("wait 3.5");
                Assert.True(game.WaitFor(() => (bool)game.Call(() => Backend.HasHighscoreLeague)));
                game.Run("click StartGame", "wait 3", "click DroneSelectionFinished");
                // No coupon is stored before the run.
                Assert.Null(game.Call(() => PersistentState.Instance.GetCoupon()?.CouponCode));
                // Waits up to 40 s for a coupon code to arrive.
                Assert.True(game.WaitFor(() => game.Call(() => PersistentState.Instance.GetCoupon()?.CouponCode) != null, 40f));
                // asked on reaching the coupon level; the answer may come a level later on a busy machine
                Assert.True((int)game.Call(() => GameMode.Instance.Level) >= 4);
                int id = (int)game.Call(() => PersistentState.Instance.PlayerId);
                // The code the server handed out for this player must be the one saved, worth 5
                // euros.
                code = server.CouponCode(id);
                Assert.Equal(code, game.Call(() => PersistentState.Instance.GetCoupon().CouponCode));
                Assert.Equal(5f, game.Call(() => PersistentState.Instance.GetCoupon().AmountEuro));
                Assert.Contains("CouponEffect", (string)game.Call(() => string.Join(",", Object.FindObjectsOfType<Effect>().Select(e => e.name))));
                // Exactly one coupon.get request, so the coupon is not asked for again once
                // stored.
                Assert.Single(server.Requests.Where(r => r.StartsWith("coupon.get ")));
                game.Run("quit", "wait 0.1");
            }
            // stored in the save
            using (var game = new GameSession(folder))
            {
                // The coupon survives into a fresh session on the same save.
                Assert.Equal(code, game.Call(() => PersistentState.Instance.GetCoupon()?.CouponCode));
            }
        }
    }
}
