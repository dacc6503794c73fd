/*
 * Runs the game-over screen. The owner calls SetInitialRank and SetAchievedScore, then Open, then
 * Update every frame. Update counts the round's points into the player's entry on a local copy of
 * the league board while the player's row swaps past entries it overtakes. It then shows an
 * all-time panel if the all-time score rose, or only the offline text if no league board was
 * loaded at Open. League data comes in through Backend_OnHighscoreReceived, and button clicks are
 * passed on as events.
 */
using System;
using System.Linq;
using UnityEngine;


internal sealed class GameoverWindow : GuiWindow {
    internal const int RankElementCount = 6;
    internal const int RankElementPlayerIdx = 2;// index within the elements (not the real rank!)
    /// <summary>
    /// Scale of the player's row; updateRankClimbAnimation shifts that slot down by (1.7 - 1) * 0.5
    /// = 0.35 row steps for the larger row.
    /// </summary>
    internal const float RankElementPlayerSize = 1.7f;

    /// <summary>
    /// Y of the first row and the spacing between rows, read from the layout once; every row
    /// position is computed from these two.
    /// </summary>
    private float rankElementTopY;
    private float rankElementStepY;

    private GuiElement[] rankElements;
    private GuiElement scoreElement;
    private GuiElement glowElement;
    private GuiElement allTimePanel;
    private GuiElement allTimeScoreText;
    private GuiElement ranksElement;
    private GuiElement offlineText;

    /// <summary>
    /// Entries from before this round: Open restarts the league score from the first one, and the
    /// all-time one decides whether the all-time panel appears.
    /// </summary>
    private HighscoreEntry initialLeaguePlayerRank;
    private HighscoreEntry initialAlltimePlayerRank;
    /// <summary>
    /// Points still to be counted; Counting drains this to zero, and the score text shows the
    /// remaining value.
    /// </summary>
    private int achievedScore = 0;
    private int scoreTransferSpeed = 0;
    /// <summary>
    /// Board copy that the animation reorders; its entries are new objects, so changing Rank and
    /// Score here leaves Backend's list unchanged.
    /// </summary>
    private HighscoreEntry[] displayHighscore;
    /// <summary>
    /// Player's own element inside displayHighscore, held by reference, so score and rank changes
    /// through it appear on the board.
    /// </summary>
    private HighscoreEntry playerLeagueRank;
    private HighscoreEntry finalAlltimePlayerRank;
    private bool rankIsClimbing;
    private float rankClimbFade;

    private State state = State.PreOpen;
    private float stateTimeoutTime;
    private float alltimeStartTime;

    internal GameoverWindow(GuiPage page, GuiSetup guiSetup) : base(page, guiSetup) {
        windowContent["Menu_Button"].OnClicked += menuButton_OnClicked;
        windowContent["TryAgain_Button"].OnClicked += retryButton_OnClicked;
        windowContent["HighscorePanel"].OnClicked += HighscorePanel_OnClicked;

        rankElements = new GuiElement[RankElementCount];
        for (int i = 0; i < RankElementCount; ++i) {
            rankElements[i] = windowContent["Rank" + i];
        }

        glowElement = null;
        scoreElement = windowContent["AchievedScore"];
        ranksElement = windowContent["Ranks"];
        offlineText = windowContent["OfflineText"];
        offlineText.Visible = false;
        allTimePanel = windowContent["AlltimePanel"];
        allTimePanel.Visible = false;
        allTimeScoreText = windowContent["AlltimeText"];

        (allTimeScoreText.Content as TextGuiContent).replacers.Add(
            (GuiElement element, string original) => original
                .Replace("%score%", finalAlltimePlayerRank.Score.ToString())
                .Replace("%rank%", finalAlltimePlayerRank.Rank.ToString())
            );

        (scoreElement.Content as TextGuiContent)
            .replacers.Add(
            (GuiElement element, string original) => original.Replace("%score%", achievedScore.ToString())
        );

        // Spacing comes from the first two rows alone, so the layout must place Rank1 below Rank0
        // at the spacing wanted for all rows.
        rankElementTopY = rankElements[0].PositionRelParent.y;
        rankElementStepY = rankElements[1].PositionRelParent.y - rankElements[0].PositionRelParent.y;

        PersistentState.Instance.OnChanged += PersistentState_OnChanged;

        Backend.OnHighscoreLeagueReceived += Backend_OnHighscoreReceived;

        state = State.PreOpen;
        // The league may have loaded before this window was built, so the handler is run once now
        // instead of waiting for the event.
        if (Backend.HasHighscoreLeague) {
            Backend_OnHighscoreReceived(true);
        }
    }

    internal event EventHandler OnShopButtonClicked;
    internal event EventHandler OnMenuButtonClicked;
    internal event EventHandler OnRetryButtonClicked;

    private void HighscorePanel_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down) {
    }

    protected override void dispose() {
        Backend.OnHighscoreLeagueReceived -= Backend_OnHighscoreReceived;
        PersistentState.Instance.OnChanged -= PersistentState_OnChanged;

        base.dispose();
    }

    internal override void Open() {
        base.Open();

        // With no league board there is nothing to animate; Update stays idle in Offline.
        if (!Backend.HasHighscoreLeague) {
            state = State.Offline;
            offlineText.Visible = true;
            ranksElement.Visible = false;
            return;
        }

        state = State.PreCounting;
        stateTimeoutTime = Time.realtimeSinceStartup + 1.0f;
        // Starting from the pre-round score puts the player at the old standing; the sort then
        // orders by score, highest first, and renumbers ranks 1..n by position.
        playerLeagueRank.Score = initialLeaguePlayerRank.Score;

        // build the display highscore board
        Array.Sort(displayHighscore, (a, b) => (-a.Score.CompareTo(b.Score)));
        for (int i = 0; i < displayHighscore.Length; ++i) {
            displayHighscore[i].Rank = i + 1;
        }
        rankIsClimbing = false;
        rankClimbFade = 1.0f;
        setGlowTransparency(0.0f);
        updateRankClimbAnimation();

        // About three seconds of counting for large scores, e.g. 100 points give ceil(33.3) = 34
        // points per second.
        scoreTransferSpeed = Mathf.CeilToInt(achievedScore / 3f);
    }

    internal override void Close() {
        state = State.PreOpen;
        stateTimeoutTime = 0;
        base.Close();
    }

    internal void Update() {
        switch (state) {
        case State.PreCounting:
            if (Time.realtimeSinceStartup > stateTimeoutTime) {
                state = State.Counting;
                stateTimeoutTime = 0;
            }
            break;
        case State.Counting:
            // Each frame moves speed * deltaTime points, at least 1 and at most what remains: 3000
            // per second at 60 fps moves 50, while 34 per second moves 1 because 0.57 is raised to
            // 1.
            int scoreTransferDelta = (int)Mathf.Max(scoreTransferSpeed * Time.deltaTime, 1);
            scoreTransferDelta = Mathf.Min(scoreTransferDelta, achievedScore);
            achievedScore -= scoreTransferDelta;
            playerLeagueRank.Score += scoreTransferDelta;
            (scoreElement.Content as TextGuiContent).InvalidateText();

            // A climb lasts half a second because fade rises by 2 per second, and no further swap
            // starts until it ends; the glow, sin(fade * pi), peaks halfway.
            if (rankIsClimbing) {
                rankClimbFade += Time.deltaTime * 2f;
                if (rankClimbFade >= 1.0f) {
                    rankIsClimbing = false;
                    rankClimbFade = 1.0f;
                }

                float glowAlpha = Mathf.Sin(rankClimbFade * Mathf.PI);
                setGlowTransparency(glowAlpha);
            }
            if (!rankIsClimbing) {
                // The entry above the player is at index Rank - 2, and a tie is enough to
                // overtake: a player at rank 5 whose score reaches index 3's score swaps to index
                // 3 and becomes rank 4, while the other entry becomes rank 5.
                if (playerLeagueRank.Rank > 1 && playerLeagueRank.Score >= displayHighscore[playerLeagueRank.Rank - 2].Score) {
                    int oldPlayerIdx = playerLeagueRank.Rank - 1;
                    int newPlayerIdx = oldPlayerIdx - 1;
                    // swap the two entries
                    var tmp = displayHighscore[oldPlayerIdx];
                    displayHighscore[oldPlayerIdx] = displayHighscore[newPlayerIdx];
                    displayHighscore[newPlayerIdx] = tmp;
                    displayHighscore[newPlayerIdx].Rank--;
                    displayHighscore[oldPlayerIdx].Rank++;

                    rankIsClimbing = true;
                    rankClimbFade = 0.0f;
                }
            }
            updateRankClimbAnimation();

            // Leaving Counting waits for a running climb, so the last swap is shown in full.
            if (achievedScore == 0 && !rankIsClimbing) {
                state = State.PreAllTimeResult;
                stateTimeoutTime = Time.realtimeSinceStartup + 1.0f;
            }

            break;
        case State.PreAllTimeResult:
            if (Time.realtimeSinceStartup > stateTimeoutTime) {
                state = State.AllTimeResult;
                stateTimeoutTime = 0;

                scoreElement.Visible = false;
                // The panel is shown only when an all-time entry exists and there was no earlier
                // one or its score rose; the score text is hidden either way.
                if (finalAlltimePlayerRank != null) {
                    if (initialAlltimePlayerRank == null || initialAlltimePlayerRank.Score < finalAlltimePlayerRank.Score) {
                        (allTimeScoreText.Content as TextGuiContent).InvalidateText();
                        allTimePanel.Visible = true;
                    }
                }
                alltimeStartTime = Time.realtimeSinceStartup;
            }
            break;
        case State.AllTimeResult: {
                TextureGuiContent content = (TextureGuiContent)allTimePanel.Content;

                // Alpha starts at 0.75 and reaches a base of 0.5 after half a second; the sine
                // then swings it between 0.35 and 0.65 every 4/3 seconds.
                content.Color.a = 0.5f * Math.Max(0, 0.5f - (Time.realtimeSinceStartup - alltimeStartTime)) + 0.5f // base transparency
                    + 0.15f * Mathf.Sin((Time.realtimeSinceStartup - alltimeStartTime) * Mathf.PI * 1.5f); // fade effect
            }
            break;
        case State.Offline:
            break;
        }
    }

    private void setGlowTransparency(float alpha) {
        if (glowElement != null) {
            TextureGuiContent content = (TextureGuiContent)glowElement.Content;
            content.Color.a = alpha;
            glowElement.AngleDegrees = Time.realtimeSinceStartup * 360.0f;
        }
    }

    private void updateRankClimbAnimation() {
        for (int i = 0; i < RankElementCount; ++i) {
            // personIdx = Rank - 3 + i, so slot 2 holds the player; at rank 5 the slots show board
            // indices 2 to 7, and slots off the board are hidden.
            int personIdx = playerLeagueRank.Rank - RankElementPlayerIdx + i - 1;
            // Slot 0 appears only when fade is above 0.9 and slot 5 only below 0.5, so at rest
            // slots 0 to 4 are the ones drawn.
            if (i > 0 || rankClimbFade > 0.9f) {
                if (personIdx >= 0 && personIdx < displayHighscore.Length) {
                    if (i < RankElementCount - 1 || rankClimbFade < 0.5f) {
                        // position the element; if it is the player element, make her scale up
                        float yOffset = i;
                        if (i < RankElementPlayerIdx) {
                            // Offsets are in row steps. At rest (fade 1) the slots sit at 0.5,
                            // 1.5, 2.35, 4 and 5. Right after a swap (fade 0), slot 1 sits at 0.5
                            // and slot 3, the entry just overtaken, at 1.5, the places those
                            // entries held before the swap, so rows slide without jumping while
                            // slot 3 moves 2.5 steps down past the player.
                            yOffset += (rankClimbFade - 0.5f);
                        } else if (i == RankElementPlayerIdx) {
                            yOffset += (RankElementPlayerSize - 1.0f) * 0.5f;
                        } else if (i == 3) {
                            yOffset += -1.5f + 2.5f * rankClimbFade;
                        } else if (i > 3) {
                            yOffset += rankClimbFade;
                        }

                        float newY = rankElementTopY + yOffset * rankElementStepY;

                        rankElements[i].Visible = true;
                        rankElements[i].PositionRelParent = new Vector2(rankElements[i].PositionRelParent.x, newY);
                        (rankElements[i].FindChild("Name").Content as TextGuiContent).Text = displayHighscore[personIdx].Name;
                        (rankElements[i].FindChild("Score").Content as TextGuiContent).Text = displayHighscore[personIdx].Score.ToString();
                        (rankElements[i].FindChild("Rank").Content as TextGuiContent).Text = displayHighscore[personIdx].Rank.ToString();
                        continue;
                    }
                }
            }
            rankElements[i].Visible = false;
        }
    }

    private void PersistentState_OnChanged(object sender, EventArgs e) {
        if (displayHighscore == null) {
            return; // display board may not have been built yet
        }

        // if the player name has changed, reflect it in the highscore list
        foreach (HighscoreEntry entry in displayHighscore) {
            if (entry.PlayerId == PersistentState.Instance.PlayerId) {
                entry.Name = PersistentState.Instance.Name;
            }
        }
    }

    private void Backend_OnHighscoreReceived(bool success) {
        // Rebuilding now would replace the board the animation is reordering, so updates that
        // arrive while the window is open are dropped.
        if (IsOpen()) {
            Debug.LogWarning("Backend_OnHighscoreReceived was called after GameoverWindows was opened. Ignoring...");
            return;
        }

        if (Backend.HasHighscoreLeague) {
            displayHighscore = new HighscoreEntry[Backend.HighscoreLeague.Count];
            for (int i = 0; i < displayHighscore.Length; ++i) {
                displayHighscore[i] = new HighscoreEntry() {
                    Rank = Backend.HighscoreLeague[i].Rank,
                    Name = Backend.HighscoreLeague[i].Name,
                    PlayerId = Backend.HighscoreLeague[i].PlayerId,
                    Score = Backend.HighscoreLeague[i].Score
                };

                if (displayHighscore[i].PlayerId == PersistentState.Instance.PlayerId) {
                    playerLeagueRank = displayHighscore[i];
                }
            }
        }
    }

    internal void SetInitialRank(HighscoreEntry initialLeagueRank, HighscoreEntry initialAlltimeRank) {
        initialLeaguePlayerRank = initialLeagueRank;
        initialAlltimePlayerRank = initialAlltimeRank;
    }

    /// <summary>
    /// Call before Open, which derives the counting speed from this score; a call made while the
    /// window is open is logged and still applied.
    /// </summary>
    internal void SetAchievedScore(int achievedScore) {
        if (IsOpen()) {
            Debug.LogError("SetAchievedScore() must not be called after the GameOverWindow has been opened.");
        }

        this.achievedScore = achievedScore;
        (scoreElement.Content as TextGuiContent).InvalidateText();

        finalAlltimePlayerRank = null;
        if (Backend.HasHighscoreGlobal) {
            foreach (HighscoreEntry entry in Backend.HighscoreGlobal) {
                if (entry.PlayerId == PersistentState.Instance.PlayerId) {
                    finalAlltimePlayerRank = entry;
                    break;
                }
            }
        }
    }

    private void shopButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down) {
        if (OnShopButtonClicked != null) {
            OnShopButtonClicked(this, null);
        }
    }

    private void retryButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down) {
        if (OnRetryButtonClicked != null) {
            OnRetryButtonClicked(this, null);
        }
    }

    private void menuButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down) {
        if (OnMenuButtonClicked != null) {
            OnMenuButtonClicked(this, null);
        }
    }

    private enum State {
        PreOpen,
        PreCounting,
        Counting,
        PreAllTimeResult,
        AllTimeResult,
        Offline
    }
}
