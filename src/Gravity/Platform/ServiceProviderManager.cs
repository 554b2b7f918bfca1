/*
 * Front for the store service: Init binds StoreServiceProvider.Instance and hands it this object
 * as listener together with Products, and the purchase, restore, rating, forum, price and
 * recording calls are passed straight on to it. The provider reports back through the
 * IServiceProviderListener methods, each of which raises its matching event only when it has
 * subscribers. Calls that go to currentSP before Init find it null and throw.
 */
using System;
using UnityEngine;

namespace Gravity.Platform
{
    /// <summary>
    /// Sets up the store provider with the products, passes the store calls on to it and raises
    /// its callbacks as events.
    /// </summary>
    public class ServiceProviderManager : MonoBehaviour, IServices, IServiceProviderListener
    {
        private static ServiceProviderManager instance;

        /// <summary>
        /// Filled by callers through Products, then handed to the provider in Init.
        /// </summary>
        private ProductDataCollection products = new ProductDataCollection();

        private IServiceProvider currentSP;

        public event Action StoreInitCompleted;
        public event Action<PurchaseArgs> PurchaseSucceeded;
        public event Action<PurchaseArgs, string> PurchaseFailed;
        public event Action<PurchaseArgs> RestoreProductItem;
        /// <summary>
        /// Raised from OnStartRecord with the provider's success flag.
        /// </summary>
        public event Action<bool> StartRecordComplete;
        public event Action<bool> StopRecordComplete;

        /// <summary>
        /// Created on first use, on its own object kept across scene loads.
        /// </summary>
        public static ServiceProviderManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = new GameObject("ServiceProviderManager").AddComponent<ServiceProviderManager>();
                }
                return instance;
            }
        }

        public ProductDataCollection Products
        {
            get { return products; }
        }

        public IServiceProvider CurrentSP
        {
            get { return currentSP; }
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Runs after Products is filled.
        /// </summary>
        public void Init()
        {
            currentSP = StoreServiceProvider.Instance;
            // Passes this object as listener, so the On methods below are how results come back.
            currentSP.Setup(this, products);
        }

        public void Purchase(PurchaseArgs args)
        {
            currentSP.Purchase(args);
        }

        public void RestorePurchases()
        {
            currentSP.RestorePurchases();
        }

        public void RateGame()
        {
            currentSP.RateGame();
        }

        public void ShowForum()
        {
            currentSP.ShowForum();
        }

        public void StopRecording()
        {
            currentSP.StopRecording();
        }

        public string GetLocalizedPriceString(string productID)
        {
            return currentSP.GetLocalizedPriceString(productID);
        }

        /// <summary>
        /// Quits through Unity rather than the provider; Application.Quit does nothing in the
        /// editor.
        /// </summary>
        public void ExitGame()
        {
            Application.Quit();
        }

        public void OnInitialized()
        {
            if (StoreInitCompleted != null)
            {
                StoreInitCompleted();
            }
        }

        /// <summary>
        /// error is the provider's text, passed on unchanged with the same args.
        /// </summary>
        public void OnPurchaseFailed(PurchaseArgs args, string error)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(args, error);
            }
        }

        public void OnPurchaseSucceeded(PurchaseArgs args)
        {
            if (PurchaseSucceeded != null)
            {
                PurchaseSucceeded(args);
            }
        }

        public void OnRestoreProductItem(PurchaseArgs args)
        {
            if (RestoreProductItem != null)
            {
                RestoreProductItem(args);
            }
        }

        public void OnStartRecord(bool success)
        {
            if (StartRecordComplete != null)
            {
                StartRecordComplete(success);
            }
        }

        public void OnStopRecord(bool success)
        {
            if (StopRecordComplete != null)
            {
                StopRecordComplete(success);
            }
        }
    }
}
