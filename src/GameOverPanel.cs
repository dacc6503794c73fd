using UnityEngine;

using TMPro;

/// <summary>
/// Gameover panel in the game.
/// </summary>
public class GameOverPanel : MonoBehaviour 
{
	/// <summary>
	/// Reference to the component that can set textfield for the final score.
	/// </summary>
	public TextMeshProUGUI finalScore;
	/// <summary>
	/// Reference to online/offline notification symbol
	/// </summary>
	public GameObject goOnlineWarning;
	
	public GameObject newAlltimeScore;
	
	/// <summary>
	/// Prefab for score entry in the top score panel.
	/// </summary>
	public GameObject highscorePrefab;
	public GameObject highscorePlayerPrefab;
	
	/// <summary>
	/// Root object game over panel to create highscore prefab to. It must be an object
	/// to which grid layout component is attached to.
	/// </summary>
	public GameObject highscoreContainer;
	
	/// <summary>
	/// Show the offline warning if there is no backend connection.
	/// </summary>
	void OnEnable()
	{
		goOnlineWarning.SetActive(!Backend.IsConnected);
	}
	
	/// <summary>
	/// Show the gameover panel, and setup listing based on the latest
	/// available information.
	/// </summary>
	internal void Init(int setScore, HighscoreEntry initialAlltimePlayerRank, HighscoreEntry initialLeagueRank)
	{
		string txt = Localization.Instance.GetLocaText("gameover/score");
		// N0 groups thousands by the current culture, for example 12345 becomes "12,345".
		finalScore.text = txt.Replace("%SCORE%", setScore.ToString("N0"));
		
		// New all time highscore?
		HighscoreEntry globalRank = null;
		if(Backend.HasHighscoreGlobal)
		{
			for(int i=0; i<Backend.HighscoreGlobal.Count; i++)
			{
				if(Backend.HighscoreGlobal[i].PlayerId != PersistentState.Instance.PlayerId)
					continue;
				
				// Enable all-time score panel
				globalRank = Backend.HighscoreGlobal[i];
				break;
			}
		}
		
		// Shows the panel only when the global score beat the score the player had before the
		// round, or when no earlier global entry exists.
		if (globalRank != null && (initialAlltimePlayerRank == null || initialAlltimePlayerRank.Score < globalRank.Score))
		{
			newAlltimeScore.SetActive(true);
			
			txt = Localization.Instance.GetLocaText("highscore/alltimetext");
			newAlltimeScore.GetComponentInChildren<TextMeshProUGUI>().text = 
				txt.Replace("%SCORE%", globalRank.Score.ToString()).Replace("%RANK%", globalRank.Rank.ToString());
		}

		// If backend highscore was loaded, then it can be dynamically extended.
		int playerPosition = -1;
		if (Backend.HasHighscoreLeague)
		{
			for (int i=0; i<Backend.HighscoreLeague.Count; i++)
			{
				HighscoreEntry entry = Backend.HighscoreLeague[i];
				if (entry.PlayerId == PersistentState.Instance.PlayerId)
				{
					// Does not break, so on duplicate ids the last match wins.
					playerPosition = i;
				}
			}
		}
		
		// Shows up to two rows above and below the player: at index 5 that means rows 3 to 7, at
		// index 0 rows 0 to 2. When the player is missing, the index -1 gives rows 0 to 1.
		int startIdx = Mathf.Max(0, playerPosition-2);
		// Without a league (offline) the list is null: no rows.
		int endIdx = Backend.HasHighscoreLeague ? Mathf.Min(Backend.HighscoreLeague.Count-1, playerPosition+2) : -1;

		// Fill the container with remote highscores
		for (int i=startIdx; i<=endIdx; i++)
		{
			GameObject go;
			if (Backend.HighscoreLeague[i].PlayerId == PersistentState.Instance.PlayerId)
			{
				go = Instantiate(highscorePlayerPrefab);

				// A smaller rank number is better; the difference, such as rank 10 to 7 giving 3,
				// is shown as places gained.
				if (initialLeagueRank != null && initialLeagueRank.Rank > Backend.HighscoreLeague[i].Rank)
				{
					go.GetComponent<FillHighscoreEntry>().Fill(
						Backend.HighscoreLeague[i].Rank, 
						PersistentState.Instance.Name, 
						Backend.HighscoreLeague[i].Score,
						initialLeagueRank.Rank - Backend.HighscoreLeague[i].Rank);
				}
				else
				{
					go.GetComponent<FillHighscoreEntry>().Fill(
						Backend.HighscoreLeague[i].Rank, 
						PersistentState.Instance.Name, 
						Backend.HighscoreLeague[i].Score, 
						0);
				}
			}
			else
			{
				go = Instantiate(highscorePrefab);
				go.GetComponent<FillHighscoreEntry>().Fill(
					Backend.HighscoreLeague[i].Rank,
					Backend.HighscoreLeague[i].Name,
					Backend.HighscoreLeague[i].Score,
					0
				);
			}

			// Set local parent so that it is seen within containeromgame object.
			go.transform.SetParent(highscoreContainer.transform, false);
		}
	}

	/// <summary>
	/// Updates the GameoverPanel (nothing to do here)
	/// </summary>
	void Update () 
	{
	}
}
