/*
 * Wraps the Heyzap SDK behind the ad provider interface. The constructor starts the SDK, installs
 * one display listener per ad kind, and pre-fetches every group and type listed in the
 * advertisement data. Ads are addressed by a tag made of the group ID, an underscore and the ad
 * type name. Show records that tag and type as pending, then shows the ad if it is available, or
 * else raises NotReady and fetches it. The listeners update a shared adsState as show, failed and
 * reward results arrive, raise Finished or Failed on hide, then fetch the pending tag again.
 */
using System.Text;
using Gravity.DOB;
using UnityEngine;

public class HeyzapProvider : IAdProvider
{
    public bool IsReady
    {
        // Network reachability only; it gates fetching, not showing.
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    private enum AdsState
    {
        Failed,
        Show,
        Complete,
        Incomplete,
        Hide,
    }

    public event System.Action<AdsResult> CloseEvent;

    private bool enableDebug = false;

    /// <summary>
    /// Shared by all three listeners and reset to Failed at the start of each Show; the hide
    /// handlers read it to choose the result.
    /// </summary>
    private AdsState adsState;

    /// <summary>
    /// Tag and type of the most recent Show; FetchAds reloads only this pair.
    /// </summary>
    private string pendingAdsTag;

    private AdsType pendingAdsType;

    public HeyzapProvider()
    {
        Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);
        Heyzap.HZVideoAd.SetDisplayListener(VideoAdDisplayListener);
        Heyzap.HZInterstitialAd.SetDisplayListener(InterstitialAdDisplayListener);
        Heyzap.HZIncentivizedAd.SetDisplayListener(RewardVideoAdDisplayListener);
        if (enableDebug)
        {
            Heyzap.HeyzapAds.ShowMediationTestSuite();
        }

        // Pre-fetching runs only if the network is reachable at construction; otherwise nothing is
        // fetched until a Show miss or a hide calls FetchAds.
        InitFetchAds();
    }

    public void Show(string adGroupID, AdsType adsType)
    {
        adsState = AdsState.Failed;
        StringBuilder adTag = new StringBuilder();
        Heyzap.HZShowOptions showOptions = new Heyzap.HZShowOptions();
        // Example: group "G1" with RewardedVideo gives the tag "G1_RewardedVideo". InitFetchAds
        // and IsRewardVideoAvailable build the same form, so the tags match the fetched ads.
        adTag.AppendFormat("{0}_{1}", adGroupID, adsType.ToString());
        pendingAdsTag = adTag.ToString();
        pendingAdsType = adsType;
        if (enableDebug)
        {
            Debug.Log("Show AdsType: " + adsType);
            Debug.Log("Show AdsTag: " + pendingAdsTag);
        }

        switch (adsType)
        {
            case AdsType.VideoAds:
                {
                    showOptions.Tag = adTag.ToString();
                    if (Heyzap.HZVideoAd.IsAvailable(adTag.ToString()))
                    {
                        Heyzap.HZVideoAd.ShowWithOptions(showOptions);
                    }
                    else
                    {
                        // NotReady is raised before fetching, so the caller learns of the miss at
                        // once, and the fetched ad can serve a later Show.
                        CloseEvent(AdsResult.NotReady);
                        FetchAds();
                        if (enableDebug)
                        {
                            Debug.Log("HZVideoAd Is not Available");
                        }
                    }
                }
                break;
            case AdsType.InterstitialAds:
                {
                    showOptions.Tag = adTag.ToString();
                    if (Heyzap.HZInterstitialAd.IsAvailable(adTag.ToString()))
                    {
                        Heyzap.HZInterstitialAd.ShowWithOptions(showOptions);
                    }
                    else
                    {
                        CloseEvent(AdsResult.NotReady);
                        FetchAds();
                        if (enableDebug)
                        {
                            Debug.Log("HZInterstitialAd Is not Available");
                        }
                    }
                }
                break;
            case AdsType.RewardedVideo:
                {
                    // Rewarded ads take the incentivized options type rather than the
                    // HZShowOptions built above.
                    Heyzap.HZIncentivizedShowOptions incentivizedShowOptions = new Heyzap.HZIncentivizedShowOptions();
                    incentivizedShowOptions.Tag = adTag.ToString();
                    if (Heyzap.HZIncentivizedAd.IsAvailable(adTag.ToString()))
                    {
                        Heyzap.HZIncentivizedAd.ShowWithOptions(incentivizedShowOptions);
                    }
                    else
                    {
                        CloseEvent(AdsResult.NotReady);
                        FetchAds();
                        if (enableDebug)
                        {
                            Debug.Log("HZIncentivizedAd Is not Available");
                        }
                    }
                }
                break;
            default:
                {
                    CloseEvent(AdsResult.Failed);
                }
                break;
        }
    }

    public bool IsRewardVideoAvailable(string adGroupID)
    {
        StringBuilder adTag = new StringBuilder();
        Heyzap.HZShowOptions showOptions = new Heyzap.HZShowOptions();
        adTag.AppendFormat("{0}_{1}", adGroupID, AdsType.RewardedVideo.ToString());
        return Heyzap.HZIncentivizedAd.IsAvailable(adTag.ToString());
    }

    private void FetchAds()
    {
        // There is nothing to fetch while offline or before any Show has set a pending tag.
        if (!IsReady)
        {
            return;
        }

        if (string.IsNullOrEmpty(pendingAdsTag))
        {
            return;
        }

        if (enableDebug)
        {
            Debug.Log("Fetch Ads: " + pendingAdsTag + ", AdsType: " + pendingAdsType);
        }

        switch (pendingAdsType)
        {
            case AdsType.InterstitialAds:
                // Skips the fetch when an ad for this tag is already loaded.
                if (!Heyzap.HZInterstitialAd.IsAvailable(pendingAdsTag))
                {
                    Heyzap.HZInterstitialAd.Fetch(pendingAdsTag);
                    if (enableDebug)
                    {
                        Debug.Log("HZInterstitialAd Fetch: " + pendingAdsTag);
                    }
                }

                break;
            case AdsType.RewardedVideo:
                if (!Heyzap.HZIncentivizedAd.IsAvailable(pendingAdsTag))
                {
                    Heyzap.HZIncentivizedAd.Fetch(pendingAdsTag);
                    if (enableDebug)
                    {
                        Debug.Log("HZIncentivizedAd Fetch: " + pendingAdsTag);
                    }
                }

                break;
            case AdsType.VideoAds:
                if (!Heyzap.HZVideoAd.IsAvailable(pendingAdsTag))
                {
                    Heyzap.HZVideoAd.Fetch(pendingAdsTag);
                    if (enableDebug)
                    {
                        Debug.Log("HZVideoAd Fetch: " + pendingAdsTag);
                    }
                }

                break;
            default:
                break;
        }
    }

    private void InitFetchAds()
    {
        if (!IsReady) return;
        // Only VideoAds, InterstitialAds and RewardedVideo entries are fetched; any other type
        // falls to the empty default.
        AdvertisementContainer adsData = DataManager.Instance.Load<AdvertisementContainer>("Common/AdvertisementData");
        foreach (var adsItem in adsData.AdvertisementItems)
        {
            foreach (var typeItem in adsItem.AdItems)
            {
                StringBuilder adTag = new StringBuilder();
                adTag.AppendFormat("{0}_{1}", adsItem.AdGroupItemID, typeItem.Type.ToString());
                switch (typeItem.Type)
                {
                    case AdsType.VideoAds:
                        Heyzap.HZVideoAd.Fetch(adTag.ToString());
                        break;
                    case AdsType.InterstitialAds:
                        Heyzap.HZInterstitialAd.Fetch(adTag.ToString());
                        break;
                    case AdsType.RewardedVideo:
                        Heyzap.HZIncentivizedAd.Fetch(adTag.ToString());
                        break;
                    default:
                        break;
                }
            }
        }
    }

    public void InterstitialAdDisplayListener(string state, string tag)
    {
        if (enableDebug)
        {
            Debug.Log("InterstitialAdDisplayListener: " + state);
        }

        if (state.Equals("show"))
        {
            adsState = AdsState.Show;
        }
        else if (state.Equals("hide"))
        {
            // Interstitial ads count as Finished if they reached show; a failed callback after
            // show sets the state to Failed, so the hide reports Failed.
            if (adsState == AdsState.Show)
            {
                CloseEvent(AdsResult.Finished);
            }
            else
            {
                CloseEvent(AdsResult.Failed);
            }

            FetchAds();
        }
        else if (state.Equals("failed"))
        {
            adsState = AdsState.Failed;
        }
    }

    void VideoAdDisplayListener(string state, string tag)
    {
        if (enableDebug)
        {
            Debug.Log("VideoAdDisplayListener: " + state);
        }

        if (state.Equals("show"))
        {
            adsState = AdsState.Show;
        }
        else if (state.Equals("hide"))
        {
            // Same rule as the interstitial listener: reaching show is enough for Finished.
            if (adsState == AdsState.Show)
            {
                CloseEvent(AdsResult.Finished);
            }
            else
            {
                CloseEvent(AdsResult.Failed);
            }

            FetchAds();
        }
        else if (state.Equals("failed"))
        {
            adsState = AdsState.Failed;
        }
    }

    void RewardVideoAdDisplayListener(string state, string tag)
    {
        if (enableDebug)
        {
            Debug.Log("RewardVideoAdDisplayListener: " + state);
        }

        if (state.Equals("show"))
        {
            adsState = AdsState.Show;
        }
        else if (state.Equals("hide"))
        {
            // Rewarded ads need the complete result, not just show. For example, show,
            // incentivized_result_complete, hide raises Finished, while show followed by hide, or
            // an incomplete result, raises Failed.
            if (adsState == AdsState.Complete)
            {
                CloseEvent(AdsResult.Finished);
            }
            else
            {
                CloseEvent(AdsResult.Failed);
            }

            // Refetches the pending tag after every close, whether or not it succeeded.
            FetchAds();
        }
        else if (state.Equals("failed"))
        {
            adsState = AdsState.Failed;
        }
        else if (state.Equals("incentivized_result_complete"))
        {
            adsState = AdsState.Complete;
        }
        else if (state.Equals("incentivized_result_incomplete"))
        {
            adsState = AdsState.Incomplete;
        }
    }
}
