/*
 * Implements the analytics provider on Unity Analytics. An enum or string event is sent as a bare
 * custom event named by its text. Any other object is named after its type and carries its public
 * instance fields as parameters, read by reflection. Gameplay calls wrap their arguments in small
 * event objects and send them the same way, and Pay records a transaction. Init and the pause and
 * quit hooks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Gravity;
using Gravity.DOB;
using UnityEngine;
using UnityEngine.Analytics;

public class UnityAnalyticsProvider : IAnalyticsProvider
{
    private bool enableDebug;
    public bool EnableDebug
    {
        get { return enableDebug; }
        set
        {
            enableDebug = value;
        }
    }

    public void Init(string appKey, string channelId)
    {
    }

    public void SendEvent(object obj)
    {
        if (EnableDebug)
        {
            Debug.LogFormat("SendEvent. event={0}", obj.ToJson());
        }

        Type type = obj.GetType();
        Dictionary<string, object> eventDictionary = null;
        string eventName = null;
        // Example: an enum value becomes an event named by its member name, with no parameters.
        if (type.IsEnum || type == typeof(string))
        {
            eventName = obj.ToString();
            Analytics.CustomEvent(eventName);
        }
        else
        {
            // Example: a LevelFailEvent with levelName "Level3" becomes the event "LevelFailEvent"
            // with levelName = "Level3". The Instance flag leaves out static fields, such as
            // BuyItemEvent's strings, and properties are not read.
            eventName = type.Name;
            eventDictionary = new Dictionary<string, object>();
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                var fieldType = field.FieldType;
                var fieldName = field.Name;
                var fieldValue = field.GetValue(obj);
                eventDictionary.Add(fieldName, fieldValue);
            }

            Analytics.CustomEvent(eventName, eventDictionary);
        }
    }

    public void SendEvent(string eventName, Dictionary<string, string> dictionary)
    {
        // Copies the string values into an object-valued dictionary, which is the parameter type
        // CustomEvent takes.
        Dictionary<string, object> eventDictionary = new Dictionary<string, object>();
        foreach (var kvPair in dictionary)
        {
            eventDictionary.Add(kvPair.Key, kvPair.Value);
        }

        Analytics.CustomEvent(eventName, eventDictionary);
    }

    public void Pay(string currency, decimal cash, string itemType, string itemID, double sourceAmount)
    {
        // Only the item ID, local price and currency are recorded; a non-Ok result is logged in
        // debug mode only.
        var result = Analytics.Transaction(itemID, cash, currency);
        if (EnableDebug && result != AnalyticsResult.Ok)
        {
            Debug.Log(result);
        }
    }

    public void Buy(string item, int amount, double price)
    {
        // Only the item name reaches the event; amount and price are not sent, here or in Use.
        var evt = new BuyItemEvent();
        evt.productName = item;
        SendEvent(evt);
    }

    public void Use(string item, int amount, double price)
    {
        var evt = new UsePowerUpItemEvent();
        evt.powerUpName = item;
        SendEvent(evt);
    }

    public void StartLevel(string level)
    {
        var evt = new LevelStartEvent();
        // The level is prefixed, so "3" is sent as "Level3".
        evt.levelName = "Level" + level;
        SendEvent(evt);
    }

    public void CompleteLevel(string level, int starNumber)
    {
        LevelSuccessEvent evt = new LevelSuccessEvent();
        evt.levelName = "Level" + level;
        evt.levelStar = starNumber;
        SendEvent(evt);
        // Sends a second event per story page: "3" parses to 3, and that level's page ID forms the
        // event name "StoryPage_" plus the ID, carrying LevelStar. A non-numeric level makes
        // int.Parse throw, the catch swallows it, and only the first event goes out.
        try
        {
            var levelID = int.Parse(level);
            var levelData = GameDataSet.Instance.GetLeveData(levelID);
            if (levelData != null)
            {
                var pageString = "StoryPage_" + levelData.PageID.ToString();
                Dictionary<string, object> customEvent = new Dictionary<string, object>();
                customEvent.Add("LevelStar", starNumber);
                Analytics.CustomEvent(pageString, customEvent);
            }
        }
        catch (Exception)
        {
        }
    }

    public void FailLevel(string level)
    {
        LevelFailEvent evt = new LevelFailEvent();
        evt.levelName = "Level" + level;
        SendEvent(evt);
    }

    public void OnApplicationPause(bool isPause)
    {
    }

    public void OnApplicationQuit()
    {
    }
}
