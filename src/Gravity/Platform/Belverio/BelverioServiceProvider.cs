/*
 * Bridges the game to an Android Java plugin: calls are posted by method name to the plugin's
 * singleton on the activity's UI thread, and replies come back to NotifyCallback as JSON naming a
 * handler and its argument. Awake must run before any call, since it fetches the Java object and
 * the activity, registers the three handlers and loads any signed-in user the plugin kept.
 * Handlers update UserInfo or turn the reply into an event. The single instance is made on first
 * access and kept across scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gravity.Platform.Belverio
{
    /// <summary>
    /// Facebook sign-in, invite and share, FAQ, feedback and the Facebook page through an Android
    /// Java plugin, whose answers come back to NotifyCallback.
    /// </summary>
    public class BelverioServiceProvider : MonoBehaviour
    {
        /// <summary>
        /// The Java class whose static GetInstance gives the object that every call goes to.
        /// </summary>
        public const string JavaClassName = "com.welsato.dob.belverio.BelverioServiceProvider";

        private static BelverioServiceProvider instance;

        /// <summary>
        /// Null until Awake; both SendToJava and Awake's user lookup need it.
        /// </summary>
        private AndroidJavaObject javaObject = null;

        private AndroidJavaObject mainActivity = null;

        /// <summary>
        /// Maps the method name in a Java reply to its handler; NotifyCallback ignores names not in
        /// it.
        /// </summary>
        private Dictionary<string, Action<string>> messageHandlers;

        /// <summary>
        /// Raised with the avatar URL and the name once Facebook sign-in succeeds.
        /// </summary>
        public event Action<string, string> BindFacebookEvent;

        /// <summary>
        /// Raised with the parsed success flag and a string that is always empty.
        /// </summary>
        public event Action<bool, string> FacebookInviteEvent;

        public event Action<bool, string> FacebookShareEvent;

        private LoginInfo userInfo = new LoginInfo();

        /// <summary>
        /// The signed-in user, kept by the plugin across starts; empty before the first sign-in.
        /// </summary>
        public LoginInfo UserInfo
        {
            get { return userInfo; }
        }

        public static BelverioServiceProvider Instance
        {
            get
            {
                if (!instance)
                {
                    instance = new GameObject("BelverioServiceProvider").AddComponent<BelverioServiceProvider>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);

            // Attaches the calling thread to the JVM before the JNI calls that follow.
            AndroidJNI.AttachCurrentThread();
            using (AndroidJavaClass javaClass = new AndroidJavaClass(JavaClassName))
            {
                javaObject = javaClass.CallStatic<AndroidJavaObject>("GetInstance");
            }
            using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                mainActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }

            messageHandlers = new Dictionary<string, Action<string>>();
            messageHandlers.Add("OnFacebookLogin", OnFacebookLogin);
            messageHandlers.Add("OnFacebookInvite", OnFacebookInvite);
            messageHandlers.Add("OnFacebookShare", OnFacebookShare);

            // A null or empty answer keeps the empty LoginInfo made at the field.
            string user = javaObject.Call<string>("GetLoginUser");
            if (!string.IsNullOrEmpty(user))
            {
                userInfo = JsonExtension.FromJson<LoginInfo>(user);
            }
        }

        public void FacebookLogin()
        {
            SendToJava("FacebookLogin");
        }

        public void FacebookInvite(string imageUrl)
        {
            SendToJava("FacebookInvite", imageUrl);
        }

        public void FacebookShare(string title, string desc, string imageUrl)
        {
            SendToJava("FacebookShare", title, desc, imageUrl);
        }

        public void OpenFAQ()
        {
            SendToJava("OpenFAQ");
        }

        public void OpenFeedback()
        {
            SendToJava("OpenFeedback");
        }

        public void OpenFacebookPage()
        {
            SendToJava("OpenFacebookPage");
        }

        /// <summary>
        /// The argument is the user as JSON.
        /// </summary>
        private void OnFacebookLogin(string json)
        {
            userInfo = JsonExtension.FromJson<LoginInfo>(json);
            if (BindFacebookEvent != null)
            {
                BindFacebookEvent(userInfo.avaterUrl, userInfo.name);
            }
        }

        /// <summary>
        /// The argument is "true" or "false".
        /// </summary>
        private void OnFacebookInvite(string json)
        {
            if (FacebookInviteEvent != null)
            {
                // bool.Parse throws on any text other than true or false (case and surrounding
                // spaces are ignored), so the plugin must send exactly one of them.
                FacebookInviteEvent(bool.Parse(json), string.Empty);
            }
        }

        private void OnFacebookShare(string json)
        {
            if (FacebookShareEvent != null)
            {
                FacebookShareEvent(bool.Parse(json), string.Empty);
            }
        }

        private void SendToJava(string methodName, params object[] args)
        {
            try
            {
                // The Java method runs later on the Android UI thread, so this catch covers only
                // posting the runnable, not failures of the method itself.
                mainActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => javaObject.Call(methodName, args)));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Entry point for messages from Java: JSON with a method name and args.
        /// </summary>
        private void NotifyCallback(string json)
        {
            JavaMessage message = JsonExtension.FromJson<JavaMessage>(json);
            Action<string> action;
            // Arguments stay as text; each handler parses its own.
            if (messageHandlers.TryGetValue(message.method, out action))
            {
                action(message.args);
            }
        }
    }
}
