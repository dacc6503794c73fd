/*
 * Game-over variant of the name dialog that also shows whether the player's rank improved.
 * SetInitialRank records the rank from before the run. When the highscore league arrives, the
 * player's own entry becomes finalRank. refreshUi picks the rank-up or rank-fail text and fills in
 * both ranks. The window unsubscribes from the league event in dispose.
 */
using UnityEngine;

sealed class GameoverNameWindow : ChangeNameWindow
{
    private HighscoreEntry initialRank;
    private HighscoreEntry finalRank;

    internal GameoverNameWindow(GuiPage page, GuiSetup guiSetup) : base(page, guiSetup)
    {
        (this.windowContent["GameOverText_Label"].Content as TextGuiContent).Text = "gameover/rankup";
        (this.windowContent["GameOverText_Label"].Content as TextGuiContent).replacers.Add(new TextGuiContentPlaceholderReplacer(delegate(GuiElement Container, string origText) {
            string newText = origText;
            // Each rank placeholder is replaced only when its entry is set.
            if (finalRank != null)
            {
                newText = newText.Replace("%finalRank%", finalRank.Rank.ToString());
            }
            if (initialRank != null)
            {
                newText = newText.Replace("%initialRank%", initialRank.Rank.ToString());
            }
            return newText;
        }));

        Backend.OnHighscoreLeagueReceived += new GetHighscoreCompletedHandler(Backend_OnHighscoreReceived);

    }

    internal void SetInitialRank (HighscoreEntry initialRank)
    {
        this.initialRank = initialRank;
        // Both ranks start equal, so until the league arrives the text is rank-fail.
        this.finalRank = initialRank;
    }

    private void refreshUi()
    {
        // The text is hidden without a league or before SetInitialRank. A move from rank 12 to 9
        // shows rank-up, and an unchanged rank shows rank-fail.
        bool rankVisible = Backend.HasHighscoreLeague && initialRank != null && finalRank != null;
        windowContent["GameOverText_Label"].Visible = rankVisible;
        if (rankVisible)
        {
            if (finalRank.Rank < initialRank.Rank)
            {
                (this.windowContent["GameOverText_Label"].Content as TextGuiContent).Text = "gameover/rankup";
            }
            else
            {
                (this.windowContent["GameOverText_Label"].Content as TextGuiContent).Text = "gameover/rankfail";
            }
            (this.windowContent["GameOverText_Label"].Content as TextGuiContent).InvalidateText();
        }
    }

    internal override void Open()
    {        
        base.Open();
        refreshUi();
    }

    void Backend_OnHighscoreReceived(bool success)
    {
        if (Backend.HasHighscoreLeague)
        {
            // Linear search for the player's own entry. If it is not found, finalRank and the UI
            // stay as they were.
            for (int i = 0; i < Backend.HighscoreLeague.Count; i++)
            {
                var entry = Backend.HighscoreLeague[i];
                if (entry.PlayerId == PersistentState.Instance.PlayerId)
                {
                    finalRank = entry;
                    refreshUi();
                    break;
                }
            }
        }
    }

    protected override void dispose()
    {
        Backend.OnHighscoreLeagueReceived -= new GetHighscoreCompletedHandler(Backend_OnHighscoreReceived);
        base.dispose();
    }
}
