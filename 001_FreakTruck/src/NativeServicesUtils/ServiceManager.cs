using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace NativeServicesUtils
{
    /// <summary>
    /// Static facade over the platform's game services and Unity IAP. It picks the platform's
    /// subclass itself; the subclass signs in and talks to the achievements and leaderboard
    /// service, while purchases go through Unity IAP here for every platform.
    /// </summary>
    public abstract class ServiceManager : IStoreListener
    {
        public enum ServiceAuthStatus
        {
            None,
            Success,
            Failed,
        }

        [Serializable]
        public class GameScore
        {
            public string userName;
            public int rank;
            public long value;
        }

        /// <summary>
        /// gameId is the game's own name for the achievement and serviceId the service's;
        /// progress runs from 0 to 1 over the given number of stages.
        /// </summary>
        [Serializable]
        public class GameAchievement
        {
            public string gameId;
            public string serviceId;
            public string name;
            public string description;
            public string completeDescription;
            public int stages;
            public double progress;
            public bool isComplete;
        }

        /// <summary>
        /// Written by the subclass's Auth; GetServiceAuthStatus reads it.
        /// </summary>
        protected ServiceAuthStatus serviceAuthStatus = ServiceAuthStatus.None;

        ServiceAuthStatus purchaseInitStatus = ServiceAuthStatus.None;
        IStoreController storeController;
        Action<bool, Dictionary<string, Product>> initPurchaseCallback;
        readonly Dictionary<string, Action<bool>> purchaseCallbacks = new Dictionary<string, Action<bool>>();

        static ServiceManager Current
        {
            get
            {
#if UNITY_ANDROID
                return AndroidManager.GetInstance();
#else
                throw new PlatformNotSupportedException("Native services are only written for Android.");
#endif
            }
        }

        protected abstract void Auth(Action<bool> callback);
        protected abstract void LoadAchievements(Action<Dictionary<string, GameAchievement>> callback);
        protected abstract void UpdateAchievement(GameAchievement gameAchievement, Action<bool> callback);
        protected abstract void LoadLeaderboard(string leaderboardID, int startIndex, int endIndex, Action<GameScore, GameScore[]> callback);
        protected abstract void UpdateLeaderboard(string leaderboardID, long score, Action<bool> callback);

        #region SERVICES
        public static void AuthService(Action<bool> callback)
        {
            Current.Auth(callback);
        }

        public static ServiceAuthStatus GetServiceAuthStatus()
        {
            return Current.serviceAuthStatus;
        }

        /// <summary>
        /// The dictionary is keyed by the service's achievement id.
        /// </summary>
        public static void LoadGameAchievements(Action<Dictionary<string, GameAchievement>> callback)
        {
            Current.LoadAchievements(callback);
        }

        public static void UpdateGameAchievement(GameAchievement gameAchievement, Action<bool> callback)
        {
            Current.UpdateAchievement(gameAchievement, callback);
        }

        /// <summary>
        /// The callback gets the player's own score and the loaded rows.
        /// </summary>
        public static void LoadGameLeaderboard(string leaderboardID, int startIndex, int endIndex, Action<GameScore, GameScore[]> callback)
        {
            Current.LoadLeaderboard(leaderboardID, startIndex, endIndex, callback);
        }

        public static void UpdateGameLeaderboard(string leaderboardID, long score, Action<bool> callback)
        {
            Current.UpdateLeaderboard(leaderboardID, score, callback);
        }
        #endregion

        #region PURCHASES
        /// <summary>
        /// None until InitPurchaseProducts has been answered by the store.
        /// </summary>
        public static ServiceAuthStatus PurchaseInitStatus
        {
            get
            {
                return Current.purchaseInitStatus;
            }
        }

        /// <summary>
        /// True once the store has been initialised and handed over its controller.
        /// </summary>
        public static bool CanMakePayments
        {
            get
            {
                return Current.storeController != null;
            }
        }

        /// <summary>
        /// Registers the products with Unity IAP. The callback gets the store's products by id, or
        /// false and an empty dictionary when the store can't be initialised.
        /// </summary>
        public static void InitPurchaseProducts(Dictionary<string, ProductType> products, Action<bool, Dictionary<string, Product>> callback)
        {
            ServiceManager manager = Current;
            manager.initPurchaseCallback = callback;

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (KeyValuePair<string, ProductType> product in products)
            {
                builder.AddProduct(product.Key, product.Value);
            }

            UnityPurchasing.Initialize(manager, builder);
        }

        /// <summary>
        /// Null before the store is initialised or for an id it doesn't know.
        /// </summary>
        public static Product TryGetProductFromID(string productId)
        {
            IStoreController controller = Current.storeController;
            if (controller == null)
                return null;

            return controller.products.WithID(productId);
        }

        /// <summary>
        /// The callback gets true once the store reports the purchase processed, false when the
        /// product can't be bought or the store reports the purchase failed.
        /// </summary>
        public static void TryPurchase(string productId, Action<bool> callback)
        {
            Product product = TryGetProductFromID(productId);
            if (product == null || !product.availableToPurchase)
            {
                callback(false);
                return;
            }

            ServiceManager manager = Current;
            manager.purchaseCallbacks[productId] = callback;
            manager.storeController.InitiatePurchase(product);
        }

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            purchaseInitStatus = ServiceAuthStatus.Success;

            Dictionary<string, Product> products = new Dictionary<string, Product>();
            foreach (Product product in controller.products.all)
            {
                products.Add(product.definition.id, product);
            }

            AnswerInitPurchase(true, products);
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            purchaseInitStatus = ServiceAuthStatus.Failed;
            AnswerInitPurchase(false, new Dictionary<string, Product>());
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs purchaseEvent)
        {
            AnswerPurchase(purchaseEvent.purchasedProduct.definition.id, true);
            return PurchaseProcessingResult.Complete;
        }

        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            AnswerPurchase(product.definition.id, false);
        }

        void AnswerInitPurchase(bool success, Dictionary<string, Product> products)
        {
            Action<bool, Dictionary<string, Product>> callback = initPurchaseCallback;
            initPurchaseCallback = null;
            if (callback != null)
                callback(success, products);
        }

        /// <summary>
        /// A purchase nobody waits for (one the store hands back from an earlier session) is only
        /// completed.
        /// </summary>
        void AnswerPurchase(string productId, bool success)
        {
            Action<bool> callback;
            if (purchaseCallbacks.TryGetValue(productId, out callback))
            {
                purchaseCallbacks.Remove(productId);
                callback(success);
            }
        }
        #endregion
    }
}
