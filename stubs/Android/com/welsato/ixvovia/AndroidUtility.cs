// Stands in for the Java device utility class com.welsato.ixvovia.AndroidUtility: a clipboard kept in memory, read
// back through AndroidUtility.NotifyCallback, and the channel ID of the build.
using com.unity3d.player;
using Newtonsoft.Json;

namespace com.welsato.ixvovia
{
    public class AndroidUtility
    {
        private static readonly AndroidUtility instance = new AndroidUtility();

        private string clipboard = string.Empty;

        public static AndroidUtility GetInstance()
        {
            return instance;
        }

        public void SetClipboard(string label, string text)
        {
            clipboard = text;
        }

        public void GetClipboard()
        {
            UnityPlayer.UnitySendMessage("AndroidUtility", "NotifyCallback", JsonConvert.SerializeObject(new { method = "OnGetClipboard", args = clipboard }));
        }

        public string GetChannelID()
        {
            return "Local";
        }
    }
}
