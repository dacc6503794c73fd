/*
 * Fills a shop panel with five premium packs and buys the pack chosen by index. Start writes the
 * amounts and the store prices, registers for purchase results and freezes game time.
 * PurchaseFinished turns each result into a localized message. Close must be called to unregister,
 * restore time to normal speed and destroy the panel. The amount labels, price labels and product
 * IDs all share the indexes 0 to 4, so the labels, the product IDs and the button indexes in
 * BuyItem must stay in the same order.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FillShopItems : MonoBehaviour
{
    public TextMeshProUGUI[] creditAmounts;
    public TextMeshProUGUI[] prices;
    public TextMeshProUGUI message;

    void Start()
    {
        // Both arrays need at least five entries, or these writes throw.
        creditAmounts[0].text = "" + (90) + " " + Localization.Instance.GetLocaText("general/premium");
        creditAmounts[1].text = "" + (190) + " " + Localization.Instance.GetLocaText("general/premium");
        creditAmounts[2].text = "" + (450) + " " + Localization.Instance.GetLocaText("general/premium");
        creditAmounts[3].text = "" + (1000) + " " + Localization.Instance.GetLocaText("general/premium");
        creditAmounts[4].text = "" + (3000) + " " + Localization.Instance.GetLocaText("general/premium");

        prices[0].text = Purchaser.Instance.GetPrice("com.altano.coldspace.90premium");
        prices[1].text = Purchaser.Instance.GetPrice("com.altano.coldspace.190premium");
        prices[2].text = Purchaser.Instance.GetPrice("com.altano.coldspace.450premium");
        prices[3].text = Purchaser.Instance.GetPrice("com.altano.coldspace.1000premium");
        prices[4].text = Purchaser.Instance.GetPrice("com.altano.coldspace.3000premium");

        Purchaser.RegisterCallback(new Purchaser.CreditsBought(PurchaseFinished));
        // Setting the time scale to zero pauses the game while the shop is open; only Close sets
        // it back to 1.
        UnityEngine.Time.timeScale = 0.0f;
    }

    public void BuyItem(int index)
    {
        // Any index outside 0 to 4 matches no case, so nothing is bought.
        switch (index)
        {
            case 0:
                Purchaser.Instance.BuyProductID("com.altano.coldspace.90premium");
                break;
            case 1:
                Purchaser.Instance.BuyProductID("com.altano.coldspace.190premium");
                break;
            case 2:
                Purchaser.Instance.BuyProductID("com.altano.coldspace.450premium");
                break;
            case 3:
                Purchaser.Instance.BuyProductID("com.altano.coldspace.1000premium");
                break;
            case 4:
                Purchaser.Instance.BuyProductID("com.altano.coldspace.3000premium");
                break;
        }
    }

    public void PurchaseFinished(int amount)
    {
        // The callback passes -1 on failure and the credited amount on success.
        if (amount == -1)
        {
            message.text = Localization.Instance.GetLocaText("error/payment");
        }
        else {
            String localizedMSG = Localization.Instance.GetLocaText("success/payment");
            // For example, an amount of 190 replaces %AMOUNT% in the success text with 190.
            localizedMSG = localizedMSG.Replace("%AMOUNT%", amount.ToString());
            message.text = localizedMSG;
        }
    }

    public void Close()
    {
        Purchaser.UnRegisterCallback(new Purchaser.CreditsBought(PurchaseFinished));
        UnityEngine.Time.timeScale = 1.0f;
        // The object is destroyed at once rather than at the end of the frame.
        UnityEngine.Object.DestroyImmediate(this.gameObject);
    }

    void Update()
    {}
}
