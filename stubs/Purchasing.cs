// Billing stand-in for the engine's in-app purchasing (UnityEngine.Purchasing): it answers unpaid.
// Initialize reports the builder's products as available with a price text; a purchase fails as
// declined unless a test's own call has set UnityPurchasing.testPays; restoring is only for Apple
// platforms, which this is not.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing {
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IStoreListener {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }
    public interface IStoreController {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }
    public interface IExtensionProvider {
        T GetExtension<T>() where T : IStoreExtension;
    }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension {
        void RestoreTransactions(Action<bool> callback);
    }
    public interface IPurchasingModule { }

    public class ProductDefinition {
        public string id, storeSpecificId;
    }
    public class ProductMetadata {
        public string localizedPriceString;
    }
    public class Product {
        public ProductDefinition definition;
        public ProductMetadata metadata;
        public bool availableToPurchase;
    }
    public class ProductCollection {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }
    public class PurchaseEventArgs {
        public Product purchasedProduct;
        public override string ToString() => "PurchaseEventArgs " + purchasedProduct.definition.id;
    }

    public class StandardPurchasingModule : IPurchasingModule {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder {
        internal readonly ProductCollection products = new ProductCollection();
        public static ConfigurationBuilder Instance(IPurchasingModule first) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) {
            if (products.WithID(id) == null)
                products.all.Add(new Product {
                    definition = new ProductDefinition { id = id, storeSpecificId = id },
                    metadata = new ProductMetadata { localizedPriceString = "$0.99" },
                    availableToPurchase = true
                });
            return this;
        }
    }

    public static class UnityPurchasing {
        // Only a test's own call sets this; the store otherwise declines every payment.
        public static bool testPays;

        /// <summary>
        /// OnInitialized runs at once, inside this call, and no store is contacted. In Unity IAP,
        /// initialization finishes later through the listener's callbacks and may end in
        /// OnInitializeFailed.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) =>
            listener.OnInitialized(new Store { listener = listener, products = builder.products }, new Store());

        class Store : IStoreController, IExtensionProvider {
            internal IStoreListener listener;
            public ProductCollection products { get; internal set; }
            public void InitiatePurchase(Product product) {
                // The returned PurchaseProcessingResult is ignored. In Unity IAP, Pending keeps
                // the transaction open until ConfirmPendingPurchase is called.
                if (testPays) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
            public T GetExtension<T>() where T : IStoreExtension => default;
        }
    }
}
