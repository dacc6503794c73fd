/*
 * Shows the player's premium balance with a localized label and opens a shop prefab on request. It
 * subscribes to Purchaser in Awake and unsubscribes in OnDestroy, and redraws the balance on start
 * and after each purchase callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CreditButton : MonoBehaviour
{
    public TextMeshProUGUI creditDisplay;
    public GameObject shopPrefab;

    private GameObject currentShop;

    // Use this for initialization
    void Awake()
    {
        Purchaser.RegisterCallback(new Purchaser.CreditsBought(CreditsChanged));
    }

    // Use this for initialization
    void Start()
    {
        Refresh();
    }

    private void Refresh()
    {
        // N0 formats with group separators and no decimals, so 12345 shows as 12,345 under an
        // English culture.
        creditDisplay.text = PersistentState.Instance.Premium.ToString("N0") + "\n<size=16>" + Localization.Instance.GetLocaText("general/premium") + "</size>";
    }

    public void CreditsChanged(int amount)
    {
        Refresh();
    }

    public void OpenShop()
    {
        // Unity's null check is also true once the earlier shop has been destroyed, so a new one
        // can then open.
        if (null == currentShop)
        {
            currentShop = (GameObject)Instantiate(shopPrefab);
        }
    }

    void OnDestroy()
    {
        Purchaser.UnRegisterCallback(new Purchaser.CreditsBought(CreditsChanged));
    }
}
