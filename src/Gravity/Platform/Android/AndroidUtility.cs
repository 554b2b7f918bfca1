/*
 * Bridges clipboard and channel-ID requests to a Java singleton on Android. Instance creates a
 * persistent GameObject carrying this component on first use. Awake attaches JNI to the thread,
 * fetches the Java object and the current activity, and registers reply handlers. Requests leave
 * through SendToJava, optionally on the Android UI thread. Replies return as JSON to
 * NotifyCallback, which dispatches them by method name, so a clipboard read completes later
 * through a stored callback.
 */
using UnityEngine;

namespace Gravity.Platform.Android
{
    public class AndroidUtility : MonoBehaviour, ISystemUtility
    {
        private AndroidJavaClass javaClass = null;
        private AndroidJavaObject javaObject = null;
        private AndroidJavaObject mainActivity = null;
        private System.Action<string> getClipboardCallback = null;
        private System.Collections.Generic.Dictionary<string, System.Action<string>> messageHandlers = null;

        private const string JavaClassName = "com.welsato.ixvovia.AndroidUtility";
        
        private bool enableDebug = true;

        private static AndroidUtility instance = null;
        public static AndroidUtility Instance
        {
            get
            {
                // Unity's overloaded bool check also treats a destroyed component as missing, so a
                // new GameObject is created in that case.
                if (!instance)
                {
                    instance = CreateInstance();
                }
                return instance;
            }
        }

        private static AndroidUtility CreateInstance()
        {
            GameObject gameObject = new GameObject("AndroidUtility");
            AndroidUtility androidUtility = gameObject.AddComponent<AndroidUtility>();
            return androidUtility;
        }

        void Awake()
        {
            if (enableDebug)
            {
                Debug.Log("Created AndroidUtility");
            }

            // JNI calls from a thread require that thread to be attached to the Java VM first.
            AndroidJNI.AttachCurrentThread();
            javaClass = new AndroidJavaClass(JavaClassName);
            javaObject = javaClass.CallStatic<AndroidJavaObject>("GetInstance");

            // The using block disposes only the local class reference; the activity object
            // obtained from it is kept.
            using (var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                mainActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
            }

            // 初始化消息处理程序
            messageHandlers = new System.Collections.Generic.Dictionary<string, System.Action<string>>();
            messageHandlers.Add("OnGetClipboard", OnGetClipboard);

            // Keeps the component, and any pending clipboard callback, alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        void SendToJava(string methodName, bool runOnUiThread, params object[] args)
        {
            try
            {
                if (runOnUiThread)
                {
                    mainActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        javaObject.Call(methodName, args);
                    }));
                }
                else
                {
                    javaObject.Call(methodName, args);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void NotifyCallback(string json)
        {
            JavaMessage message = JsonExtension.FromJson<JavaMessage>(json);
            // Messages with an unregistered method name are dropped, and logged only when
            // enableDebug is set.
            if (messageHandlers.TryGetValue(message.method, out var handler))
            {
                handler.Invoke(message.args);
            }
            else
            {
                if (enableDebug)
                {
                    Debug.LogWarningFormat("Unhandled message, method={0}, args={1}", message.method, message.args);
                }
            }
        }

        private void OnGetClipboard(string text)
        {
            // One-shot: the callback is cleared after its first reply, and a reply with no pending
            // request is ignored.
            if (getClipboardCallback != null)
            {
                getClipboardCallback.Invoke(text);
                getClipboardCallback = null;
            }
        }

        public void SetClipboard(string text)
        {
            // The Java method receives two arguments: a fixed string first, then the text.
            SendToJava("SetClipboard", true, "IxvoVia", text);
        }

        public void GetClipboard(System.Action<string> callback)
        {
            // Only one request is tracked, so a second call before the reply replaces the earlier
            // callback.
            getClipboardCallback = callback;
            SendToJava("GetClipboard", true);
        }

        public string GetChannelID()
        {
            // Called synchronously on the current thread rather than through SendToJava, so Java
            // exceptions reach the caller.
            var channelID = javaObject.Call<string>("GetChannelID");
            return channelID;
        }
    }
}
