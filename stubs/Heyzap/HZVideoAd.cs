// Stands in for Heyzap.HZVideoAd (Heyzap ads SDK): an ad is always available, and showing one reports "show" and
// then "hide" to the display listener, as the SDK does for an ad watched and closed.
namespace Heyzap
{
    public static class HZVideoAd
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

        public static void ShowWithOptions(HZShowOptions showOptions)
        {
            listener?.Invoke("show", showOptions.Tag);
            listener?.Invoke("hide", showOptions.Tag);
        }
    }
}
