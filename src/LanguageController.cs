using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LanguageController : MonoBehaviour
{
    public Language[] iosLanguages;
    public Language[] belverioLanguages;

    Dictionary<Language, int> indexDictionary = null;
    Language[] languages;

    private static LanguageController instance;

    public static LanguageController Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(LanguageController)) as LanguageController;
                if (!instance)
                {
                    Debug.Log("Can not find LanguageController instance");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;

#if UNITY_IOS
        languages = iosLanguages;
#else
        languages = belverioLanguages;
#endif

        indexDictionary = new Dictionary<Language, int>();
        for (int i = 0; i < languages.Length; i++)
        {
            indexDictionary.Add(languages[i], i);
        }

        Localization local = Localization.Instance;
    }

    void OnDisable()
    {
        instance = null;
    }

    public Language GetNextLanguage(int indexOffset)
    {
        int index = 0;
        indexDictionary.TryGetValue(Localization.Instance.Language, out index);
        int nextIndex = index + indexOffset;
        if (nextIndex < 0)
        {
            nextIndex += languages.Length;
        }

        nextIndex %= languages.Length;

        return languages[nextIndex];
    }
}
