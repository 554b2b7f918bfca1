// Stands in for the Java ad SDK class com.welsato.dob.belverio.BelverioAdProvider: every ad is ready, and each
// rewarded video or interstitial shown is reported to BelverioProvider.NotifyCallback as watched to the end.
using com.unity3d.player;
using Newtonsoft.Json;

namespace com.welsato.dob.belverio
{
    public class BelverioAdProvider
    {
        private static readonly BelverioAdProvider instance = new BelverioAdProvider();

        public static BelverioAdProvider GetInstance()
        {
            return instance;
        }

        public bool IsInterstitialAdPlayable()
        {
            return true;
        }

        public bool IsVideoAdPlayable()
        {
            return true;
        }

        public void LoadVideoAd(int adId)
        {
            Notify("OnRewardedVideoComplete", "true");
        }

        public void LoadInterstitialAd(int adId)
        {
            Notify("OnResumeGame", "true");
        }

        public void LoadNativeAd(int adId)
        {
        }

        private static void Notify(string method, string args)
        {
            UnityPlayer.UnitySendMessage("BelverioProvider", "NotifyCallback", JsonConvert.SerializeObject(new { method, args }));
        }
    }
}
