/*
 * Routes ad requests through one process-wide manager that keeps a list of IAdProvider instances
 * and a current provider. Show checks for a callback, network reachability and provider readiness
 * in that order, and reports the first failed check to the callback immediately. If all checks
 * pass, it stores the callback and asks the current provider to show the ad. When the provider
 * raises CloseEvent, OnCloseEvent passes the result to the stored callback once and then rotates
 * to the next provider.
 */
using System;
using System.Collections.Generic;
using Gravity.Platform.Belverio;
using UnityEngine;

public class AdvertisementManager
{
    public enum AdProviderType
    {
        YoMob,
    }

    public bool enableDebug = false;

    private List<IAdProvider> providerList;
    private IAdProvider currentProvider;
    /// <summary>
    /// Position of currentProvider in providerList; CurrentProviderType casts it to AdProviderType,
    /// so index 0 reads as YoMob.
    /// </summary>
    private int currentProviderIndex;

    /// <summary>
    /// Completion handler for the ad being shown; it is null when none is waiting.
    /// </summary>
    private Action<AdsResult> callback;

    /// <summary>
    /// Only BelverioProvider is registered, so the rotation wraps back to index 0 every time.
    /// </summary>
    private AdvertisementManager()
    {
        this.providerList = new List<IAdProvider>();

        var belverio = BelverioProvider.Instance;
        belverio.CloseEvent += this.OnCloseEvent;
        this.providerList.Add(belverio);

        this.currentProviderIndex = 0;
        this.currentProvider = this.providerList[0];
        if(this.enableDebug)
            Debug.LogFormat("Current provider {0}", this.CurrentProviderType);
    }

    public static AdvertisementManager Instance { get { return Nested.instance; } }

    public bool IsReady
    {
        get { return this.currentProvider.IsReady; }
    }

    public AdProviderType CurrentProviderType
    {
        get { return (AdProviderType)this.currentProviderIndex; }
    }

    private void OnCloseEvent(AdsResult result)
    {
        if(this.callback != null)
        {
            // The field is cleared before the handler runs, so a handler that calls Show again
            // keeps its new callback rather than having it wiped afterwards.
            var pending = this.callback;
            this.callback = null;
            pending(result);
        }

        this.ChooseNextProvider();
    }

    private void ChooseNextProvider()
    {
        // Wraps with modulo; with one provider, (0 + 1) % 1 = 0.
        this.currentProviderIndex = (this.currentProviderIndex + 1) % this.providerList.Count;
        this.currentProvider = this.providerList[this.currentProviderIndex];
        if(this.enableDebug)
            Debug.LogFormat("Current provider {0}", this.CurrentProviderType);
    }

    public bool IsRewardVideoAvailable(string adGroupID)
    {
        return this.currentProvider.IsRewardVideoAvailable(adGroupID);
    }

    public void Show(string adGroupID, AdsType adType, Action<AdsResult> callback)
    {
        if(callback == null)
        {
            Debug.LogError("callback is null");
            return;
        }

        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            callback(AdsResult.NetworkNotReachable);
            return;
        }

        if(this.currentProvider.IsReady == false)
        {
            callback(AdsResult.NotReady);
            return;
        }

        // Overwrites any callback still pending from an earlier Show.
        this.callback = callback;
        this.currentProvider.Show(adGroupID, adType);
    }

    private class Nested
    {
        /// <summary>
        /// The nested type's static initializer creates the single instance, and the private
        /// constructor prevents any others.
        /// </summary>
        internal static readonly AdvertisementManager instance = new AdvertisementManager();
    }
}
