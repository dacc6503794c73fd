/*
 * Drives the shop through named GUI clicks and checks how much premium a purchase credits. Results
 * are read from screen text dumps, the game log and direct calls into the game, and backend
 * receipt checks are read through server. The paid test sets UnityPurchasing.StorePays before
 * clicking any buy button.
 */
using System;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    /// <summary>J6 buying premium: the store stand-in answers unpaid unless the test itself makes it pay.</summary>
    public class ShopTests : OnlineStartScreenTest
    {
        [Fact]
        public void UnpaidPurchaseCreditsNothing()
        {
            string shop = game.Run("click OpenShop", "click OpenShop", "screen");
            Assert.Contains("text Amount: 90 PREMIUM\ntext Price: 0,99 €", shop);
            // OpenShop is clicked twice, yet the dump must hold exactly one CloseShop button.
            Assert.Single(shop.Split('\n'), line => line == "button CloseShop");
            // The one-second wait gives the failure callback time to reach the log.
            game.Run("click BuyItem0", "wait 1");
            Assert.Contains("OnPurchaseFailed", game.Log);
            Assert.Equal(0, game.Call(() => PersistentState.Instance.Premium));
            // Time stays paused at 0 while the shop is open, even after a failed purchase, and
            // closing the shop restores 1.
            Assert.Equal(0f, game.Call(() => UnityEngine.Time.timeScale));
            game.Run("click CloseShop");
            Assert.Equal(1f, game.Call(() => UnityEngine.Time.timeScale));
        }

        [Fact]
        public void PaidPurchaseIsValidatedConfirmedAndCreditedOnce()
        {
            game.Call(() => UnityPurchasing.StorePays = true);
            game.Run("click OpenShop", "click BuyItem1");
            // WaitFor polls the screen because validation happens later; BuyItem1 credits 190.
            Assert.True(game.WaitFor(() => game.Run("screen").Contains("ShopMessage: 190 PREMIUM WERE ADDED")));
            Assert.Equal(190, game.Call(() => PersistentState.Instance.Premium));
            Assert.Equal(1, game.Call(() => UnityPurchasing.Confirmed.Count));
            Assert.Single(server.ValidatedTransactions);
            Assert.Contains("text CreditDisplay: 190", game.Run("screen"));
            // A further second passes, and the balance must still be 190, so the credit was
            // applied once.
            game.Run("wait 1");
            Assert.Equal(190, game.Call(() => PersistentState.Instance.Premium));

            // the store delivers the same transaction again: the backend refuses the receipt
            game.Call(() => { Purchaser.Instance.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = UnityPurchasing.Confirmed[0] }); return null; });
            Assert.True(game.WaitFor(() => game.Run("screen").Contains("ShopMessage: THE PAYMENT FAILED")));
            // The refused replay must neither add premium nor confirm the product a second time.
            Assert.Equal(190, game.Call(() => PersistentState.Instance.Premium));
            Assert.Equal(1, game.Call(() => UnityPurchasing.Confirmed.Count));
        }
    }
}
