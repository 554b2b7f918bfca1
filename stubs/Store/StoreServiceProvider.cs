// Stands in for the device's store/billing provider (an IServiceProvider): nothing is ever paid. Each purchase is
// reported failed on the next frame, a restore finds nothing, prices are the products' default prices.
using System;
using Gravity.DOB;
using UnityEngine;

namespace Gravity.Platform
{
    public class StoreServiceProvider : MonoBehaviour, IServiceProvider
    {
        private static StoreServiceProvider instance;

        private IServiceProviderListener listener;
        private ProductDataCollection products;
        private Action pending;

        public static StoreServiceProvider Instance
        {
            get
            {
                if (!instance)
                {
                    instance = new GameObject("StoreServiceProvider").AddComponent<StoreServiceProvider>();
                }
                return instance;
            }
        }

        public bool IsReady
        {
            get { return true; }
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        private void Update()
        {
            var action = pending;
            pending = null;
            if (action != null)
            {
                action();
            }
        }

        public void Setup(IServiceProviderListener listener, ProductDataCollection products)
        {
            this.listener = listener;
            this.products = products;
            listener.OnInitialized();
        }

        public void Purchase(PurchaseArgs args)
        {
            pending += () => listener.OnPurchaseFailed(args, "Not paid");
        }

        public void RestorePurchases()
        {
        }

        public void RateGame()
        {
        }

        public void ShowForum()
        {
        }

        public void StartRecord()
        {
        }

        public void StopRecording()
        {
        }

        public string GetLocalizedPriceString(string productID)
        {
            return string.Format("$ {0:F2}", GetLocalizedPrice(productID));
        }

        public string GetLocalizedCurrencyCode(string productID)
        {
            return "USD";
        }

        public decimal GetLocalizedPrice(string productID)
        {
            return products.GetProductDataByProductID(productID).defaultPrice;
        }

        public void ExitGame()
        {
            Application.Quit();
        }
    }
}
