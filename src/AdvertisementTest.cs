/*
 * Test screen that exposes three bindable commands, which show a static interstitial, an
 * interstitial video and a rewarded video through AdvertisementManager. Each outcome is reported
 * through the bindable Info text, and the setter also writes that text to the Unity log. Awake
 * touches AdvertisementManager.Instance so the manager exists and has subscribed to its provider
 * before any command runs.
 */
using Gravity.DataBinding;
using UnityEngine;

public class AdvertisementTest : BindableMonoBehaviour
{
    private bool isReady;
    private string info;

    public string Info
    {
        get { return this.info; }
        set
        {
            this.SetProperty(ref this.info, value, "Info");
            Debug.Log(this.info);
        }
    }

    public bool IsReady
    {
        get { return this.isReady; }
        set { this.SetProperty(ref this.isReady, value, "IsReady"); }
    }

    public ICommand ShowStaticInterstitialCommand { get; private set; }
    public ICommand ShowInterstitialVideoCommand { get; private set; }
    public ICommand ShowRewardedVideoCommand { get; private set; }

    private void Awake()
    {
        var instance = AdvertisementManager.Instance;
    }

    void Start()
    {
        this.ShowStaticInterstitialCommand = new RelayCommand(this.ShowStaticInterstitial);
        this.ShowInterstitialVideoCommand = new RelayCommand(this.ShowInterstitialVideo);
        this.ShowRewardedVideoCommand = new RelayCommand(() => this.ShowRewardedVideo("+20 Diamond"));

        // The commands are assigned first, so they are already set when this object is registered
        // as the binding source named AdvertisementTest.
        BindingManager.Instance.AddSource(this, "AdvertisementTest");
    }

    void OnDestroy()
    {
        // Pairs with the AddSource call in Start.
        BindingManager.Instance.RemoveSource(this);
    }

    public void ShowStaticInterstitial()
    {
        AdvertisementManager.Instance.Show("Test", AdsType.InterstitialAds, HandleSimple);
    }

    public void ShowInterstitialVideo()
    {
        AdvertisementManager.Instance.Show("Test", AdsType.VideoAds, HandleSimple);
    }

    public void ShowRewardedVideo(string reward)
    {
        // The lambda captures reward, so the handler can name what was earned, for example "+20
        // Diamond" when the result is Finished.
        AdvertisementManager.Instance.Show("Test", AdsType.RewardedVideo, (x) => this.HandleRewarded(x, reward));
    }

    private void HandleSimple(AdsResult result)
    {
        // Any result other than Finished, such as NotReady or NetworkNotReachable, is shown as a
        // red failure message.
        if(result == AdsResult.Finished)
            this.Info = string.Format("Thank you for watching AD.", result);
        else
            this.Info = string.Format("<color=red>HandleSimple failed: result={0}</color>", result);
    }

    private void HandleRewarded(AdsResult result, string reward)
    {
        if(result == AdsResult.Finished)
            this.Info = string.Format("<color=yellow>You got {0}</color>", reward);
        else
            this.Info = string.Format("<color=red>HandleRewarded failed: result={0}</color>", result);
    }
}
