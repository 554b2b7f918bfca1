// Stands in for the Unity engine: UnityEngine.Serialization, Analytics and Sprites, and the namespaces that are
// only imported (UnityEngine.Networking, UnityEngine.Audio).
using System;
using System.Collections.Generic;

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    // Events are accepted and dropped.
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        /// <summary>
        /// The UVs and padding here are always zero, whereas Unity works them out from the sprite
        /// and its texture.
        /// </summary>
        public static Vector4 GetInnerUV(Sprite sprite)
        {
            return Vector4.zero;
        }

        public static Vector4 GetOuterUV(Sprite sprite)
        {
            return Vector4.zero;
        }

        public static Vector4 GetPadding(Sprite sprite)
        {
            return Vector4.zero;
        }
    }
}

namespace UnityEngine.Networking
{
}

namespace UnityEngine.Audio
{
}
