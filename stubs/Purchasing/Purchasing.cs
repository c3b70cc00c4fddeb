// Stand-in for Unity IAP (UnityEngine.Purchasing). No store is reached: initialisation succeeds
// with the products the caller asks for, and a purchase answers unpaid (OnPurchaseFailed) unless a
// test has set TestStore.NextPurchasePaid. Answers are delivered at once.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    /// <summary>
    /// No store answers, so no price is known: 0 with no currency code.
    /// </summary>
    public class ProductMetadata
    {
        public string isoCurrencyCode { get { return ""; } }
        public decimal localizedPrice { get { return 0m; } }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Always true in this stub. In Unity IAP it reflects whether the store offered the
        /// product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        /// <summary>Set by a paid purchase only.</summary>
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            var list = new List<Product>();
            foreach (var definition in definitions)
            {
                if (byId.ContainsKey(definition.id))
                    continue;
                var product = new Product(definition);
                byId.Add(definition.id, product);
                list.Add(product);
            }
            all = list.ToArray();
        }

        public Product[] all { get; private set; }

        public Product WithID(string id)
        {
            Product product;
            return id != null && byId.TryGetValue(id, out product) ? product : null;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IPurchasingModule
    {
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule instance;

        public static StandardPurchasingModule Instance()
        {
            return instance ?? (instance = new StandardPurchasingModule());
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The modules are ignored in this stub. In Unity IAP they choose the store that
        /// initialisation talks to.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Succeeds with the builder's products; with none, fails as the store does
        /// (NoProductsAvailable).
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            listener.OnInitialized(new StoreController(listener, new ProductCollection(builder.products)), new ExtensionProvider());
        }

        private class ExtensionProvider : IExtensionProvider
        {
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                InitiatePurchase(product);
            }

            /// <summary>
            /// Unpaid unless a test has asked for the next purchase to be paid; the switch is used
            /// up by this purchase either way.
            /// </summary>
            public void InitiatePurchase(Product product)
            {
                if (product == null || products.WithID(product.definition.id) != product)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                bool paid = TestStore.NextPurchasePaid;
                TestStore.NextPurchasePaid = false;
                if (!paid)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                // A random GUID stands in here, where Unity IAP gives the store's own transaction
                // id.
                product.transactionID = Guid.NewGuid().ToString("N");
                // The returned PurchaseProcessingResult is ignored in this stub. In Unity IAP,
                // Pending keeps the purchase open until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }

    /// <summary>
    /// Test-only switch (internal, visible to the Tests assembly only): when set, the next purchase
    /// is paid and goes to ProcessPurchase. Nothing in the game or the host sets it.
    /// </summary>
    internal static class TestStore
    {
        internal static bool NextPurchasePaid { get; set; }
    }
}
