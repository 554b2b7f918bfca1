/*
 * Contracts between the game and a platform service. IServiceProvider takes calls for purchases,
 * restores, rating, forum, recording, localized prices and exit. Setup hands over the listener and
 * the product list. Purchase outcomes come back through OnPurchaseSucceeded or OnPurchaseFailed
 * with a PurchaseArgs.
 */
using System;

namespace Gravity.Platform
{
    public interface IServiceProviderListener
    {
        void OnInitialized();
        void OnPurchaseFailed(PurchaseArgs args, string error);
        void OnPurchaseSucceeded(PurchaseArgs args);
        void OnRestoreProductItem(PurchaseArgs args);

        void OnStartRecord(bool success);
        void OnStopRecord(bool success);
    }

    public interface IServiceProvider
    {
        bool IsReady { get; }

        void Setup(IServiceProviderListener listener, ProductDataCollection products);

        void Purchase(PurchaseArgs args);

        void RestorePurchases();

        void RateGame();

        void ShowForum();

        void StartRecord();

        void StopRecording();

        string GetLocalizedPriceString(string productID);

        string GetLocalizedCurrencyCode(string productID);

        decimal GetLocalizedPrice(string productID);

        void ExitGame();
    }
}
