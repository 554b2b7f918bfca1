// Stands in for the Java SDK class com.welsato.dob.belverio.BelverioServiceProvider (Facebook and support pages):
// Facebook sign-in succeeds at once for a local user, who stays signed in across starts (kept in the data folder), an
// invite or a share is reported done, the pages open nothing. Answers go to BelverioServiceProvider.NotifyCallback.
using System.IO;
using com.unity3d.player;
using Newtonsoft.Json;
using UnityEngine;

namespace com.welsato.dob.belverio
{
    public class BelverioServiceProvider
    {
        private static readonly BelverioServiceProvider instance = new BelverioServiceProvider();

        public static BelverioServiceProvider GetInstance()
        {
            return instance;
        }

        public void FacebookLogin()
        {
            string user = JsonConvert.SerializeObject(new { name = "Local User", avaterUrl = "local-user-avatar.png" });
            File.WriteAllText(UserPath(), user);
            Notify("OnFacebookLogin", user);
        }

        // The signed-in user as FacebookLogin answered it, or null before the first sign-in.
        public string GetLoginUser()
        {
            return File.Exists(UserPath()) ? File.ReadAllText(UserPath()) : null;
        }

        public void FacebookInvite(string imageUrl)
        {
            Notify("OnFacebookInvite", "true");
        }

        public void FacebookShare(string title, string desc, string imageUrl)
        {
            Notify("OnFacebookShare", "true");
        }

        public void OpenFAQ()
        {
        }

        public void OpenFeedback()
        {
        }

        public void OpenFacebookPage()
        {
        }

        private static string UserPath()
        {
            return Path.Combine(Application.persistentDataPath, "SignedInUser.json");
        }

        private static void Notify(string method, string args)
        {
            UnityPlayer.UnitySendMessage("BelverioServiceProvider", "NotifyCallback", JsonConvert.SerializeObject(new { method, args }));
        }
    }
}
