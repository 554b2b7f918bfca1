/*
 * Collects gameplay analytics in a scene-level singleton and forwards them to a provider created
 * in Awake, which is currently the Unity Analytics one. Events can go out at once through
 * SendEvent, or be queued with PostEvent, which keeps only the newest object per runtime type
 * until SendAll runs. SendAll serializes each queued object to JSON and sends it only when that
 * JSON differs from the last one recorded for its type, so repeated identical state is reported
 * once. Pay looks up the local currency code and price through the current service provider before
 * passing them on.
 */
using System;
using System.Collections.Generic;
using Gravity;
using Gravity.DOB;
using Gravity.Platform;
using UnityEngine;
using IServiceProvider = Gravity.Platform.IServiceProvider;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Copied to the provider only in CreateProvider, so changing it after Awake has no effect.
    /// </summary>
    public bool enableDebug;

    /// <summary>
    /// Passed with channelId to the provider's Init during Awake; the Unity provider's Init ignores
    /// both.
    /// </summary>
    public string appKey;
    public string channelId;

    /// <summary>
    /// Set once in Awake; the forwarding methods and the pause and quit hooks call it without a
    /// null check, so they rely on Awake having run.
    /// </summary>
    IAnalyticsProvider currentProvider;
    /// <summary>
    /// Pending events keyed by runtime type, so a second PostEvent of the same type replaces the
    /// first before SendAll.
    /// </summary>
    private Dictionary<Type, object> eventDictionary;
    /// <summary>
    /// Last JSON recorded per type; it is kept across SendAll calls and never cleared, so unchanged
    /// events stay suppressed for the object's lifetime.
    /// </summary>
    private Dictionary<Type, string> cachedDictionary;

    /// <summary>
    /// Assigned in Awake and cleared in OnDisable, so Instance is null before Awake and while the
    /// component is disabled.
    /// </summary>
    private static AnalyticsManager instance;
    public static AnalyticsManager Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
        CreateProvider();
        eventDictionary = new Dictionary<Type, object>();
        cachedDictionary = new Dictionary<Type, string>();
    }

    void OnDisable()
    {
        instance = null;
    }

    void OnApplicationPause(bool isPause)
    {
        currentProvider.OnApplicationPause(isPause);
    }

    void OnApplicationQuit()
    {
        currentProvider.OnApplicationQuit();
    }

    void CreateProvider()
    {
        currentProvider = new UnityAnalyticsProvider();
        currentProvider.EnableDebug = enableDebug;
        currentProvider.Init(appKey, channelId);
    }

    bool CheckEventType(Type type)
    {
        if (type.IsPrimitive)
        {
            return false;
        }

        if (type.IsEnum || type == typeof(string))
        {
            return true;
        }

        if (type.IsValueType || type.IsClass)
        {
            return true;
        }

        return false;
    }

    string GetLocalizedCurrencyCode(string productID)
    {
        ServiceProviderManager manager = ServiceProviderManager.Instance;
        IServiceProvider provider = manager.CurrentSP;
        return provider.GetLocalizedCurrencyCode(productID);
    }

    decimal GetLocalizePrice(string productID)
    {
        ServiceProviderManager manager = ServiceProviderManager.Instance;
        IServiceProvider provider = manager.CurrentSP;
        return provider.GetLocalizedPrice(productID);
    }

    public void PostEvent(object e)
    {
        if (e == null)
        {
            Debug.LogWarning("event is null");
            return;
        }

        Type type = e.GetType();
        // Indexer assignment overwrites an earlier event of the same type, where Add would throw.
        eventDictionary[type] = e;
    }

    public void SendEvent(object e)
    {
        if (e == null)
        {
            Debug.LogWarning("event is null");
            return;
        }

        Type type = e.GetType();
        // Boxed primitives such as an int are logged as errors and dropped; enums, strings,
        // structs and classes pass CheckEventType.
        if (!CheckEventType(type))
        {
            Debug.LogErrorFormat("Invalid event type {0}", type);
            return;
        }

        currentProvider.SendEvent(e);
    }

    /// <summary>
    /// Skips the null and type checks and hands the name and string pairs straight to the provider.
    /// </summary>
    public void SendEvent(string eventName, Dictionary<string, string> dictionary)
    {
        currentProvider.SendEvent(eventName, dictionary);
    }

    /// <summary>
    /// The currency code and price come from the store lookup for productID, not from the caller;
    /// sourceAmount passes through unchanged.
    /// </summary>
    public void Pay(string productID, string itemType, string itemID, double sourceAmount)
    {
        string currencyCode = GetLocalizedCurrencyCode(productID);
        decimal localPrice = GetLocalizePrice(productID);
        currentProvider.Pay(currencyCode, localPrice, itemType, itemID, sourceAmount);
    }

    public void Use(string item, int amount, double price)
    {
        currentProvider.Use(item, amount, price);
    }

    public void Buy(string item, int amount, double price)
    {
        currentProvider.Buy(item, amount, price);
    }

    public void StartLevel(string level)
    {
        currentProvider.StartLevel(level);
    }

    public void CompleteLevel(string level, int starNumber)
    {
        currentProvider.CompleteLevel(level, starNumber);
    }

    public void FailLevel(string level)
    {
        currentProvider.FailLevel(level);
    }

    /// <summary>
    /// Example: post a LevelStartEvent whose JSON is A and call SendAll, and it is sent because
    /// there is no cache entry; post an equal one and call again, and it is skipped because the
    /// JSON still equals A; change a field so the JSON becomes B, and it is sent again.
    /// </summary>
    public void SendAll()
    {
        foreach (KeyValuePair<Type, object> kv in eventDictionary)
        {
            var type = kv.Key;
            var obj = kv.Value;
            string newStr = obj.ToJson();
            bool change = false;
            string cachedStr;
            if (!cachedDictionary.TryGetValue(type, out cachedStr))
            {
                change = true;
            }
            else
            {
                if (newStr != cachedStr)
                {
                    change = true;
                }
            }

            // The cache is updated whether or not the event is sent, so it always holds the latest
            // JSON for the type.
            cachedDictionary[type] = newStr;
            if (change)
            {
                SendEvent(obj);
            }
        }

        // Clearing after the loop, not inside it, avoids modifying the dictionary while it is
        // being enumerated.
        eventDictionary.Clear();
    }
}

public static class EventNameID
{
    public const string StartEndlessLevel = "StartEndlessLevel";
    /// <summary>
    /// Only StartEndlessLevel is a const; the other names are static fields that can be reassigned
    /// at runtime.
    /// </summary>
    public static string LevelStarState = "LevelStarState";
    public static string LevelStepState = "LevelStepState";
    public static string ReplayLevel = "ReplayLevel";
    public static string UseHintItem = "UseHintItem";
    public static string UseStepItem = "UseStepItem";
    public static string UseTimeItem = "UseTimeItem";
    public static string UnlockWithDiamond = "UnlockWithDiamond";
    public static string UnlockWithCNY = "UnlockWithCNY";
}
