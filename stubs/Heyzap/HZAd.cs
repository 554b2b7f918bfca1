// Stands in for the ad classes of the Heyzap ads SDK (HZVideoAd, HZInterstitialAd, HZIncentivizedAd): an ad is
// always available, and showing one reports "show" and then "hide" to the display listener of its kind (a rewarded
// video also "incentivized_result_complete" in between), as the SDK does for an ad watched to the end and closed.
namespace Heyzap
{
    public abstract class HZAd<TKind>
    {
        protected static AdDisplayListener listener;

        public static void SetDisplayListener(AdDisplayListener displayListener)
        {
            listener = displayListener;
        }

        public static bool IsAvailable(string tag)
        {
            return true;
        }

        public static void Fetch(string tag)
        {
        }

        protected static void Show(string tag, bool incentivized)
        {
            listener?.Invoke("show", tag);
            if (incentivized)
            {
                listener?.Invoke("incentivized_result_complete", tag);
            }
            listener?.Invoke("hide", tag);
        }
    }

    public class HZVideoAd : HZAd<HZVideoAd>
    {
        public static void ShowWithOptions(HZShowOptions showOptions)
        {
            Show(showOptions.Tag, false);
        }
    }

    public class HZInterstitialAd : HZAd<HZInterstitialAd>
    {
        public static void ShowWithOptions(HZShowOptions showOptions)
        {
            Show(showOptions.Tag, false);
        }
    }

    public class HZIncentivizedAd : HZAd<HZIncentivizedAd>
    {
        public static void ShowWithOptions(HZIncentivizedShowOptions showOptions)
        {
            Show(showOptions.Tag, true);
        }
    }
}
