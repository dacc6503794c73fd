/*
 * Fills a shop label each time the object is enabled. For gunType -1 it shows the consumable count
 * and icon, or hides the button when the count is zero. Any other value shows that gun's level as
 * current/max.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SetGunLevels : MonoBehaviour {

    public TextMeshProUGUI gunLevel;
    public int gunType;

    public Sprite[] consSprites;

    public Image consIcon;

    public GameObject consButton;

	void OnEnable () {
		if (gunType == -1)
        {
            if (Player.Instance.consumableAmount == 0)
            {
                consButton.SetActive(false);
            }
            else
            {
                consButton.SetActive(true);
                gunLevel.text = Player.Instance.consumableAmount.ToString();
                // consumableID starts at 1, so ID 1 picks consSprites[0].
                consIcon.sprite = consSprites[Player.Instance.consumableID - 1];
            }
        }
        else
        {
            // Stored levels start at 0, so stored level 2 of a 5-level gun shows as 3/5.
            gunLevel.text = (Player.Instance.gunSetLevels[gunType] + 1) + "/" + Player.Instance.gunSets[gunType].Levels;
        }
	}
	
	void Update () {
		
	}
}
