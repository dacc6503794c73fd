// Stand-in for the app store's billing (UnityEngine.Purchasing), not Unity's code: it answers every purchase unpaid
// (OnPurchaseFailed). Only a test's own call (StorePays, internal to the tests) makes it pay with a receipt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public sealed class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId => id;
        public ProductType type { get; internal set; }
    }

    public sealed class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public sealed class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public sealed class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public sealed class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public sealed class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Set only by a test's own call: the store then pays instead of answering unpaid.</summary>
        internal static bool StorePays;
        /// <summary>The purchases the game confirmed, in order.</summary>
        internal static readonly List<Product> Confirmed = new List<Product>();
        private static readonly string[] prices = { "0,99 €", "1,99 €", "4,49 €", "9,99 €", "29,99 €" };

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener);
            for (int i = 0; i < builder.products.Count; i++)
            {
                controller.products.all.Add(new Product
                {
                    definition = builder.products[i],
                    metadata = new ProductMetadata { localizedPriceString = prices[i % prices.Length] }
                });
            }
            // Here OnInitialized runs inside Initialize, before it returns; in Unity IAP
            // initialization finishes later and the listener is called back asynchronously.
            listener.OnInitialized(controller, controller);
        }

        private sealed class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();

            public StoreController(IStoreListener listener)
            {
                this.listener = listener;
            }

            public void InitiatePurchase(Product product)
            {
                if (!StorePays)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                string transaction = Guid.NewGuid().ToString("N");
                var bought = new Product
                {
                    definition = product.definition,
                    metadata = product.metadata,
                    transactionID = transaction,
                    receipt = "{\"Store\":\"stand-in\",\"TransactionID\":\"" + transaction + "\",\"ProductId\":\"" + product.definition.id + "\"}"
                };
                // The result of ProcessPurchase is ignored here, so Pending has no effect; in
                // Unity IAP a Pending purchase stays open and is delivered again on a later start
                // until ConfirmPendingPurchase is called.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = bought });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                Debug.Log("Store: purchase confirmed: " + product.definition.id + " " + product.transactionID);
                Confirmed.Add(product);
            }
        }
    }
}
