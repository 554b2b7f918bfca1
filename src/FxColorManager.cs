/*
 * Scene-wide lookup from string keys to pairs of colours. Awake copies the configs array into a
 * dictionary and registers the instance; duplicate keys make Dictionary.Add throw. Instance
 * searches the scene whenever the cached reference is missing or destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class FxColorManager : MonoBehaviour
{
    [System.Serializable]
    public class ColorConfig
    {
        public string key;
        public Color colorA;
        public Color colorB;
    }

    public ColorConfig[] configs;
    private Dictionary<string, ColorConfig> configDictionary;

    static FxColorManager instance;
    public static FxColorManager Instance
    {
        get
        {
            // Unity's bool conversion also treats a destroyed object as missing, which triggers a
            // fresh scene search.
            if (!instance)
            {
                instance = FindObjectOfType<FxColorManager>();
            }

            return instance;
        }
    }

    void Awake()
    {
        configDictionary = new Dictionary<string, ColorConfig>();
        foreach (var item in configs)
        {
            configDictionary.Add(item.key, item);
        }
        instance = this;
    }

    void OnDisable()
    {
        // Clearing on disable makes the next Instance access search the scene again.
        instance = null;
    }

    public ColorConfig GetConfig(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        // Null, empty and unknown keys all return null instead of throwing.
        if (!configDictionary.ContainsKey(key))
        {
            return null;
        }

        return configDictionary[key];
    }

}
