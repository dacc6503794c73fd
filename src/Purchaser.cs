using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using System.Collections.Generic;

/// <summary>
/// Stays alive for the whole session and keeps store callbacks arriving; Instance points at
/// whichever Purchaser woke last.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Static so a second Purchaser reuses the same store connection; Init skips setup once
        /// this is set.
        /// </summary>
        static IStoreController m_StoreController;
        static IExtensionProvider m_StoreExtensionProvider;

        /// <summary>
        /// Android and iOS IDs are identical strings, so registering only the Android set also
        /// covers iOS and SetCreditAmount can match on the iOS names.
        /// </summary>
        public const string kAndroid90 = "com.altano.coldspace.90premium";
        public const string kAndroid190 = "com.altano.coldspace.190premium";
        public const string kAndroid450 = "com.altano.coldspace.450premium";
        public const string kAndroid1000 = "com.altano.coldspace.1000premium";
        public const string kAndroid3000 = "com.altano.coldspace.3000premium";

        public const string kIOS90 = "com.altano.coldspace.90premium";
        public const string kIOS190 = "com.altano.coldspace.190premium";
        public const string kIOS450 = "com.altano.coldspace.450premium";
        public const string kIOS1000 = "com.altano.coldspace.1000premium";
        public const string kIOS3000 = "com.altano.coldspace.3000premium";

		public delegate void CreditsBought(int amount);
		static CreditsBought saveCallback;

		/// <summary>
		/// Handoff to Update on the main thread: 0 means nothing to report, -1 means a failure to
		/// report, and a positive value is credits to add.
		/// </summary>
		int creditsCredited= 0;

		/// <summary>
		/// Keyed by receipt text, because the validation reply hands back only the receipt; an
		/// identical receipt replaces the earlier entry.
		/// </summary>
		Dictionary<string, Product> pendingProducts;

		static ValidatePaymentCompleteHandler ga;

        internal static Purchaser Instance
        {
            get
            {
                return _instance;

            }
        }

        static Purchaser _instance = null;

        void Awake()
        {
            _instance = this;
        }

        void Start()
        {
            Init();
        }

		/// <summary>
		/// Callbacks receive either the credited amount or -1 for a failed purchase.
		/// </summary>
		public static void RegisterCallback(CreditsBought toRegister){
			saveCallback += toRegister;
		}

		public static void UnRegisterCallback(CreditsBought toUnRegister){
			saveCallback -= toUnRegister;
		}

		public static void RefreshCredits(int amount){
			if (saveCallback != null) {
				saveCallback.Invoke(amount);
			}
		}

		/// <summary>
		/// Debug round trip to the backend; it never touches the store or credits.
		/// </summary>
		public static void FakeValidation()
		{
			Backend.ValidatePayment ("fake_id", "please return this receipt", new ValidatePaymentCompleteHandler (GotFakeValidation));
		}
		public static void GotFakeValidation(bool success, string fakereceipt){
			Debug.Log ("Fake Validation. Success " + success + " receipt: " + fakereceipt);
		}

		public void Init(){

			// Recreated on every Init, so any purchases still waiting for validation are
			// forgotten.
			pendingProducts = new Dictionary<string, Product>();

			if (m_StoreController == null)
			{
				InitializePurchasing();
			}
		}
			
        public void InitializePurchasing()
        {
            // If we have already connected to Purchasing ...
            if (IsInitialized())
            {
                // ... we are done here.
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // All packs are Consumable, so a pack can be bought again once its purchase has been
            // confirmed.
            builder.AddProduct(kAndroid90, ProductType.Consumable);
            builder.AddProduct(kAndroid190, ProductType.Consumable);
            builder.AddProduct(kAndroid450, ProductType.Consumable);
            builder.AddProduct(kAndroid1000, ProductType.Consumable);
            builder.AddProduct(kAndroid3000, ProductType.Consumable);

            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        bool IsInitialized()
        {
            // Only say we are initialized if both the Purchasing references are set.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        public string GetPrice(string which)
        {
            // Shown as-is when the store is not initialized yet.
            string price = "n/a";

            if (m_StoreController != null){
                // WithID can return null for an unknown ID, which would throw here.
                price = m_StoreController.products.WithID(which).metadata.localizedPriceString;
            }

            return price;
        }

        public void BuyProductID(string productId)
        {
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.

                    m_StoreController.InitiatePurchase(product);
                }
                // Otherwise ...
                else
                {
					// Setting -1 makes the next Update tell the callbacks that the purchase
					// failed.
					creditsCredited = -1;
                    // ... report the product look-up failure situation  
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
				creditsCredited  = -1;
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initiailization.
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Purchasing has succeeded initializing. Collect our Purchasing references.
            Debug.Log("OnInitialized: PASS");

            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;
            // Purchasing is now initialized. Purchasing may now be used.
        }


        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }

        /// <summary>
        /// Returns Pending so the store keeps the transaction open until the server accepts the
        /// receipt; the purchase is only confirmed in ValidationComplete.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
			if (!pendingProducts.ContainsKey (args.purchasedProduct.receipt)) {
				pendingProducts.Add (args.purchasedProduct.receipt, args.purchasedProduct);
			} else {
				pendingProducts[args.purchasedProduct.receipt] = args.purchasedProduct;
			}
			// The transaction ID and the receipt go to the server, and the reply comes back to
			// ValidationComplete.
			Backend.ValidatePayment (args.purchasedProduct.transactionID,args.purchasedProduct.receipt, new ValidatePaymentCompleteHandler (ValidationComplete));

            return PurchaseProcessingResult.Pending;

        }

		public void ValidationComplete(bool success, string receipt){
			Debug.Log ("Validation result: " + success);
			if (success) {
				// Confirm first, then set the amount, then remove; the amount is only paid out
				// later in Update through ChangeCredits.
				if (pendingProducts.ContainsKey (receipt)) {
					m_StoreController.ConfirmPendingPurchase(pendingProducts[receipt]);
					SetCreditAmount(pendingProducts[receipt]);
					pendingProducts.Remove(receipt);
				} else {
					// Only a 30-character slice of the receipt is logged. It starts 46 from the
					// end, so a 100-character receipt logs characters 54 to 83. Receipts of 46
					// characters or fewer log "n/a".
					if (receipt.Length > 46) {
						Dictionary<string, object> parameters = new Dictionary<string, object>{{"receipt", receipt.Substring(receipt.Length - 46, 30)}};
						AnalyticsEvent.Custom("productNotFound", parameters);
					} else{
						Dictionary<string, object> parameters = new Dictionary<string, object>{ {"receipt", "n/a"}};
						AnalyticsEvent.Custom("productNotFound", parameters);
					}
					// Validation passed but no pending product matched, for example after Init
					// cleared the list, so nothing is credited or confirmed.
					creditsCredited = -1;
				}
			} else {
				if (receipt.Length > 46) {
					Dictionary<string, object> parameters = new Dictionary<string, object>{{"receipt", receipt.Substring(receipt.Length - 46, 30)}};
					AnalyticsEvent.Custom("validationFail", parameters);
				} else{
					Dictionary<string, object> parameters = new Dictionary<string, object>{ {"receipt", "n/a"}};
					AnalyticsEvent.Custom("validationFail", parameters);
				}
				creditsCredited = -1;
			}
		}

		/// <summary>
		/// A new pack ID needs a case here, or it reports -1 even though the purchase was already
		/// confirmed.
		/// </summary>
		void SetCreditAmount(Product p){
			switch (p.definition.id) {
			case kIOS90:
				creditsCredited = 90;
				break;
			case kIOS190:
				creditsCredited = 190;
				break;
			case kIOS450:
				creditsCredited = 450;
				break;
			case kIOS1000:
				creditsCredited = 1000;
				break;
			case kIOS3000:
				creditsCredited = 3000;
				break;
			default:
				// Unrecognized product.
				creditsCredited = -1;
				break;
			}
		}

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
            // this reason with the user to guide their troubleshooting actions.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }

		/// <summary>
		/// Adds to the saved premium balance, writes it at once, and reports the amount bought
		/// rather than the new total.
		/// </summary>
		public void ChangeCredits(int amount){

			PersistentState.Instance.Premium += amount;
			PersistentState.Instance.Persist();
			// This amount is passed to the callbacks. Update resets the field to 0 right after
			// this returns, so nothing is paid twice.
			creditsCredited = amount;
			Dictionary<string, object> parameters = new Dictionary<string, object>{{"amount", amount.ToString()}};
			AnalyticsEvent.Custom("credits_bought", parameters);
			// let whomever asked know what the new amount is
			if (saveCallback != null) {
				saveCallback.Invoke( creditsCredited);
			}
		}

		void Update(){
			// The field may be set from store callbacks, so rewards and saves are applied here,
			// once per value, then cleared.
			if (creditsCredited != 0) {
				if (creditsCredited == -1) {
					if (saveCallback != null) {
						saveCallback.Invoke (creditsCredited);
					}
				} else {
					ChangeCredits (creditsCredited);
				}
				creditsCredited = 0;
			}

		}

    }
