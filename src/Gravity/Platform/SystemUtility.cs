/*
 * Gives one entry point for clipboard access, channel ID and version code. The first three are
 * forwarded to the platform implementation held in systemUtility. The singleton is built on the
 * first read of Instance, and building it also creates the AndroidUtility GameObject.
 */
using System;
using Gravity.Platform.Android;
using UnityEngine;

namespace Gravity.Platform
{
    public class SystemUtility
    {
        private SystemUtility()
        {
            systemUtility = AndroidUtility.Instance;
        }

        public static SystemUtility Instance
        {
            get { return Nested.instance; }
        }

        private class Nested
        {
            /// <summary>
            /// The empty static constructor delays creation until Instance is first read.
            /// </summary>
            static Nested()
            {
            }

            internal static readonly SystemUtility instance = new SystemUtility();
        }

        private bool enableDebug = false;

        private ISystemUtility systemUtility;

        /// <summary>
        /// 复制文本
        /// </summary>
        public void SetClipboard(string text)
        {
            if (enableDebug)
            {
                Debug.LogFormat("SetClipboard, text={0}", text);
            }

            systemUtility.SetClipboard(text);
        }
        
        /// <summary>
        /// 粘贴文本
        /// </summary>
        public void GetClipboard(Action<string> callback)
        {
            if (enableDebug)
            {
                Debug.LogFormat("GetClipboard, callback={0}", callback);
            }

            systemUtility.GetClipboard(callback);
        }

        /// <summary>
        /// 获取渠道id
        /// </summary>
        public string GetChannelID()
        {
            var channelID = systemUtility.GetChannelID();
            if (enableDebug)
            {
                Debug.LogFormat("GetChannelID: {0}", channelID);
            }

            return channelID;
        }

        public int GetVersionCode()
        {
            string version = Application.version;
            if (string.IsNullOrEmpty(version))
            {
                return 0;
            }

            string[] arr = version.Split('.');
            if (arr.Length != 3)
            {
                return 0;
            }

            // int.Parse throws on a non-numeric part, for example "1.2.3b".
            int main = int.Parse(arr[0]);
            int sub = int.Parse(arr[1]);
            int amend = int.Parse(arr[2]);
            // "1.2.3" gives 1*10000 + 2*100 + 3 = 10203; sub and amend must stay below 100 for
            // different versions to map to different codes.
            int versionCode = main * 10000 + sub * 100 + amend;
            return versionCode;
        }
    }
}
