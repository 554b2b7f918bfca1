/*
 * Mirrors each Unity log message into a UI Text, wrapped in a rich-text color tag. Awake registers
 * the component as the static instance, subscribes to Application.logMessageReceived, and empties
 * the text. The Instance property falls back to searching the scene when the cached field is
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLogger : MonoBehaviour {

    public Text target;

    static TextLogger instance;
    void OnDisable()
    {
        // Disabling the component clears the cache, so the next Instance read searches the scene
        // again. The log subscription stays active until OnDestroy.
        instance = null;
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= OnLogMessageReceived;
    }

    public static TextLogger Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(TextLogger)) as TextLogger;
                if (!instance)
                {
                    Debug.Log("Can not find TextLogger instance");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        TextLogger.instance = this;
        // The subscription is removed in OnDestroy.
        Application.logMessageReceived += OnLogMessageReceived;
        Clear();
    }

    public void Clear()
    {
        target.text = null;
    }

    void OnLogMessageReceived (string logString, string stackTrace, LogType logType)
    {
        string typeMsg = null;
        if (logType == LogType.Log)
        {
            typeMsg = "<color=white>";

        }
        else if (logType == LogType.Warning)
        {
            typeMsg = "<color=yellow>";
        }
        else
        {
            // Error, Assert and Exception all take red.
            typeMsg = "<color=red>";
        }

        string message = string.Format("{0}{1}{2}\n", typeMsg, logString, "</color>");

        // Messages are only appended and never trimmed, so the text grows with every log line
        // until Clear is called.
        target.text += message;
    }
}
