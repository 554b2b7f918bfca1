/*
 * Bridges ad requests to an Android Java ad object through JNI and reports outcomes through
 * CloseEvent. Instance lazily creates a persistent GameObject, and its Awake attaches the thread,
 * fetches the Java singleton and the current activity, and registers two message handlers. Show
 * resolves an advertisement group ID to a numeric ad ID from game data and asks Java to load the
 * ad on the UI thread. Java replies with a JSON message naming a method and an argument string.
 * NotifyCallback routes that message to a handler, which parses the argument as a boolean and
 * raises Finished or Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gravity.DOB;
using UnityEngine;

namespace Gravity.Platform.Belverio
{
    public class BelverioProvider : MonoBehaviour, IAdProvider
    {
        private enum AdsState
        {
            Failed,
            Show,
            Complete,
            Incomplete,
            Hide,
        }

        public event Action<AdsResult> CloseEvent;

        public bool IsReady
        {
            // Checks network reachability only, not whether an ad is loaded;
            // IsRewardVideoAvailable returns this same value for any group.
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        public const string JavaClassName = "com.welsato.dob.belverio.BelverioAdProvider";

        private AndroidJavaClass javaClass = null;

        private AndroidJavaObject javaObject = null;

        private AndroidJavaObject mainActivity = null;

        private Dictionary<string, Action<string>> messageHandlers;

        private bool enableDebug = false;

        private static BelverioProvider instance;

        private AdsState adsState = AdsState.Failed;

        private string pendingAdsTag;

        private AdsType pendingAdsType;

        public static BelverioProvider Instance
        {
            get
            {
                // Unity's bool conversion treats a destroyed provider object as missing too, so it
                // is recreated.
                if (!instance)
                {
                    instance = CreateInstance();
                }

                return instance;
            }
        }

        private static BelverioProvider CreateInstance()
        {
            GameObject go = new GameObject("BelverioProvider");
            BelverioProvider provider = go.AddComponent<BelverioProvider>();
            return provider;
        }

        private void Awake()
        {
            if (enableDebug)
            {
                Debug.LogFormat("Created {0}", GetType().Name);
            }

            // Keeps the provider alive across scene loads so the static instance stays valid.
            DontDestroyOnLoad(gameObject);

            // Attaches the current thread to the Java VM before the Java class and object calls
            // that follow.
            AndroidJNI.AttachCurrentThread();

            javaClass = new AndroidJavaClass(JavaClassName);
            javaObject = javaClass.CallStatic<AndroidJavaObject>("GetInstance");
            using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                // The activity is kept for posting calls to the Android UI thread in SendToJava.
                mainActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }

            messageHandlers = new Dictionary<string, Action<string>>();
            RegisterHandlers();
        }

        public void Show(string adGroupID, AdsType adsType)
        {
            var enumerator = GameDataSet.Instance.advertisementItemDictionary.Values;
            // item is null when no advertisement entry has this group id, and reading belverioAdId
            // then throws.
            var item = enumerator.FirstOrDefault(x => x.AdGroupItemID == adGroupID);
            // Offline, an interstitial request is dropped silently, while a rewarded video reports
            // NotReady; native ads load without the network check.
            switch (adsType)
            {
                case AdsType.InterstitialAds:
                    if (IsReady)
                    {
                        LoadInterstitialAd(item.belverioAdId);
                    }

                    break;
                case AdsType.RewardedVideo:
                    if (IsReady)
                    {
                        LoadVideoAd(item.belverioAdId);
                    }
                    else if (CloseEvent != null)
                    {
                        CloseEvent(AdsResult.NotReady);
                    }

                    break;
                case AdsType.NativeAd:
                    LoadNativeAd(item.belverioAdId);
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
            return IsReady;
        }

        private void RegisterHandlers()
        {
            messageHandlers.Add("OnResumeGame", OnResumeGame);
            messageHandlers.Add("OnRewardedVideoComplete", OnRewardedVideoComplete);
        }

        /// <summary>
        /// The argument must be "true" or "false", case-insensitive; bool.Parse throws on anything
        /// else.
        /// </summary>
        private void OnResumeGame(string json)
        {
            bool result = bool.Parse(json);
            if (enableDebug)
            {
                Debug.Log("===>OnResumeGame result: " + json);
            }

            if (result)
            {
                CloseEvent(AdsResult.Finished);
            }
            else
            {
                CloseEvent(AdsResult.Failed);
            }
        }

        private void OnRewardedVideoComplete(string json)
        {
            bool result = bool.Parse(json);
            if (enableDebug)
            {
                Debug.Log("====> OnRewardedVideoComplete: " + json);
            }

            if (result)
            {
                CloseEvent(AdsResult.Finished);
            }
            else
            {
                CloseEvent(AdsResult.Failed);
            }
        }

        //Check Ad state
        //if return true if ready to show ad
        //If no return false 
        private bool IsInterstitialAdsPlayable()
        {
            //Return when no network status
            if (!IsReady)
            {
                CloseEvent(AdsResult.NetworkNotReachable);
                return false;
            }

            // Queries the Java object directly on the calling thread rather than through
            // runOnUiThread.
            bool playable = javaObject.Call<bool>("IsInterstitialAdPlayable");
            if (enableDebug)
            {
                Debug.LogFormat("IsInterstitialAdsPlayable: {0}", playable);
            }

            // Unlike IsRewardedVideoPlayable, a false result here also raises NotReady.
            if (!playable)
            {
                CloseEvent(AdsResult.NotReady);
            }

            return playable;
        }

        //Check Ad state
        //if return true if ready to show ad
        //If no return false 
        private bool IsRewardedVideoPlayable()
        {
            //Return when no network status
            if (!IsReady)
            {
                CloseEvent(AdsResult.NetworkNotReachable);
                return false;
            }

            bool playable = javaObject.Call<bool>("IsVideoAdPlayable");
            if (enableDebug)
            {
                Debug.LogFormat("IsRewardedVideoPlayable: {0}", playable);
            }

            return playable;
        }

        private void LoadInterstitialAd(int adId)
        {
            SendToJava("LoadInterstitialAd", adId);
        }

        private void LoadVideoAd(int adId)
        {
            SendToJava("LoadVideoAd", adId);
        }

        private void LoadNativeAd(int adId)
        {
            SendToJava("LoadNativeAd", adId);
        }

        protected void SendToJava(string methodName, params object[] args)
        {
            try
            {
                // The Java call is posted to the activity's UI thread and runs later, so this try
                // only covers the posting, not exceptions thrown by the call itself.
                mainActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => javaObject.Call(methodName, args)));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Takes a JSON object with method and args fields; for example, method
        /// OnRewardedVideoComplete with args "true" raises Finished. Unknown methods are ignored,
        /// with a warning only in debug mode.
        /// </summary>
        protected void NotifyCallback(string json)
        {
            JavaMessage message = JsonExtension.FromJson<JavaMessage>(json);
            Action<string> action;
            if (messageHandlers.TryGetValue(message.method, out action))
            {
                action(message.args);
            }
            else if (enableDebug)
            {
                Debug.LogWarningFormat("Unhandled message, method={0}, args={1}", message.method, message.args);
            }
        }
    }
}
