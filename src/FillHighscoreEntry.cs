using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FillHighscoreEntry : MonoBehaviour
{
    public TextMeshProUGUI posText = null;
    public TextMeshProUGUI playerName = null;
    public TextMeshProUGUI scoreText = null;

    public GameObject rankUpArrow;
    public TextMeshProUGUI rankUpNumber;

	public void Fill(int pos, string plname, int score, int rankUps=0)
	{
		posText.text = "" + pos;
        playerName.text = plname;
        scoreText.text = "" + score.ToString("N0");

        // The arrow shows only with rank ups, so a reused row drops a previous arrow.
        if (rankUps > 0)
        {
            rankUpNumber.text = "" + rankUps;
        }
        rankUpArrow.SetActive(rankUps > 0);
	}
}
