// Stand-in for Unity IAP (UnityEngine.Purchasing and .Extension): the store initializes the listener with the
// products the builder holds; every purchase it is asked for answers unpaid through OnPurchaseFailed. Nothing here
// makes a purchase: only a caller's own ProcessPurchase call does (with a Product and PurchaseEventArgs it builds).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    /// <summary>
    /// Unlike Unity IAP, no store is reached. Initialize always succeeds on the next frame and
    /// never calls OnInitializeFailed, with every added product available to purchase. Every
    /// InitiatePurchase fails with PaymentDeclined about a second later instead of opening a
    /// payment dialog. Store-specific ids are only logged, and the extension provider has no
    /// GetExtension to offer.
    /// </summary>
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        UserCancelled,
        PaymentDeclined
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            Debug.Log("[Store] StandardPurchasingModule.Instance");
            return new StandardPurchasingModule();
        }
    }

    /// <summary>A product's id in each store, keyed by store name.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        /// <summary>
        /// Takes one store name per call, while Unity IAP's IDs.Add accepts several; here a second
        /// id for the same store replaces the first.
        /// </summary>
        public void Add(string id, string store)
        {
            ids[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            Debug.Log("[Store] ConfigurationBuilder.Instance");
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            Debug.Log("[Store] AddProduct " + id + " " + type + " (" + string.Join(", ", storeIDs.Select(p => p.Key + ": " + p.Value)) + ")");
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public ProductType type { get; }
    }

    public class Product
    {
        public Product(ProductDefinition definition, bool availableToPurchase = true)
        {
            this.definition = definition;
            this.availableToPurchase = availableToPurchase;
        }

        public ProductDefinition definition { get; }
        public bool availableToPurchase { get; }
    }

    public class ProductCollection
    {
        private readonly List<Product> all;

        internal ProductCollection(IEnumerable<Product> products)
        {
            all = products.ToList();
        }

        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public static class UnityPurchasing
    {
        /// <summary>The store answers on the next frame with a controller holding the builder's products.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Debug.Log("[Store] Initialize " + builder.products.Count + " product(s)");
            var store = new Store(listener, builder.products.Select(d => new Product(d)));
            Engine.After(0f, () =>
            {
                Debug.Log("[Store] initialized");
                listener.OnInitialized(store, store);
            });
        }

        private class Store : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public Store(IStoreListener listener, IEnumerable<Product> products)
            {
                this.listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; }

            /// <summary>The store dialog answers about a second later: not paid.</summary>
            public void InitiatePurchase(Product product)
            {
                Debug.Log("[Store] InitiatePurchase " + product.definition.id);
                Engine.After(1f, () =>
                {
                    Debug.Log("[Store] purchase of " + product.definition.id + " not paid");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                });
            }
        }
    }
}
