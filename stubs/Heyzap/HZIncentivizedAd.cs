// Stands in for Heyzap.HZIncentivizedAd (Heyzap ads SDK): a rewarded video is always available, and showing one
// reports "show", "incentivized_result_complete" and "hide" to the display listener, as the SDK does for a video
// watched to the end.
namespace Heyzap
{
    public static class HZIncentivizedAd
    {
        private static AdDisplayListener listener;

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

        public static void ShowWithOptions(HZIncentivizedShowOptions showOptions)
        {
            listener?.Invoke("show", showOptions.Tag);
            listener?.Invoke("incentivized_result_complete", showOptions.Tag);
            listener?.Invoke("hide", showOptions.Tag);
        }
    }
}
