/*
 * Offers a lazily created, single shared instance for product queries and purchases. Initialize
 * forces its creation. Purchase unlocks the cursor, then asks UnityPlugin to buy the product, and
 * failures go to the static OnPurchaseCompleted handler as a null first argument plus a message.
 */
using System.Collections.Generic;

internal sealed class Payment
{
    public const string ProductIdNumberSeperator = "!";
    private string log;
    /// <summary>
    /// Created on the first access to Instance.
    /// </summary>
    private static Payment payment = null;

    internal static OnPaymentPurchaseHandler OnPurchaseCompleted;

    private Payment()
    {
    }

    internal static Payment Instance
    {
        get
        {
            if (payment == null)
            {
                payment = new Payment();
            }

            return payment;
        }
    }

    internal static void Initialize()
    {
        // Will trigger initialization of this class on Unity engine's main thread as required.
        Instance.ToString();
    }

    /// <summary>
    /// Returns null rather than an empty dictionary when Backend has no products, so callers must
    /// check for null.
    /// </summary>
    internal Dictionary<string, ProductDefinition> GetProducts()
    {
        if (!Backend.HasProducts)
        {
            return null;
        }

        return Backend.ProductsByProductId;
    }

    internal void Purchase(string productId)
    {
        // Android IAP cannot handle locked cursors... and will ignore user input.
        if (UnityEngine.Cursor.lockState == UnityEngine.CursorLockMode.Locked)
        {
            UnityEngine.Cursor.lockState = UnityEngine.CursorLockMode.None;
        }

        // A false result is reported at once through OnPurchaseCompleted; this method does not
        // report on the true path.
        if (!UnityPlugin.Instance.PurchaseProduct(productId))
        {
            if (OnPurchaseCompleted != null)
            {
                OnPurchaseCompleted(null, "Something went wrong. Failed to purchase...");
            }
        }
    }

    private static void Instance_OnPurchaseCompleted(string transaction, string productIdNumbered, string receipt, string comparableTransaction)
    {
    }

    /// <summary>
    /// The errorCode is not forwarded; subscribers always receive "error/payment".
    /// </summary>
    private static void Instance_OnPurchaseFailed(string transactionId, string errorCode)
    {
        if (OnPurchaseCompleted != null)
        {
            OnPurchaseCompleted(null, "error/payment");
        }
    }
}
