// Stands in for the Java class com.unity3d.player.UnityPlayer: the current activity, and UnitySendMessage, through
// which Java code answers a GameObject's method with a text.
using UnityEngine;

namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();

        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            var target = GameObject.Find(gameObjectName);
            if (target != null)
            {
                target.SendMessage(methodName, message);
            }
        }
    }
}
