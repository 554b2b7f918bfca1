/*
 * Keeps the chosen UI language in PlayerPrefs and applies it to the Localization singleton,
 * toggling between CHS and ENU. Start reads the saved choice, CHS when none exists, and applies it
 * without writing it back; SetLanguage and the Next and Last helpers apply and save a new choice
 * and refresh currentName with the localized display name of that language. currentType holds the
 * current enum value for callers to pass back into NextLanguage or LastLanguage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 语言管理器
/// </summary>
public class GameLanguageManager : MonoBehaviour
{

    /// <summary>
    /// Filled lazily by the Instance getter; nothing in this class assigns it otherwise.
    /// </summary>
    private static GameLanguageManager instance;

    private static readonly string LanguageKey = "Language";

    Dictionary<string, List<Language>> languageUnitDictionary;
    public string currentName;

    /// <summary>
    /// The nested Language class hides the global enum inside this class, hence the global:: prefix
    /// on every enum use.
    /// </summary>
    public global::Language currentType;

    public static GameLanguageManager Instance
    { 

        get
        {
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType<GameLanguageManager>();
            }

            return instance;
        }
    }

    public class Language
    {
        public string languageName;
        public global::Language languageType;
    }

    void Awake()
    {
        // Only one key is added, the localized text for entry 959, and its list is left empty.
        languageUnitDictionary = new Dictionary<string, List<Language>>();
        Language languageJiantiChs = new Language {
            languageName = Localization.Instance.Get(959),
            languageType = global::Language.CHS
        };
        if (!this.languageUnitDictionary.ContainsKey(languageJiantiChs.languageName))
        {
            this.languageUnitDictionary.Add(languageJiantiChs.languageName, new List<Language> { });
        }
    }

    void Start()
    {
        global::Language local_language = GetLanguagePrefs();
        // Applies the stored language without saving it again, then records it as the current
        // type.
        SetLocalizationIgnoreSave(local_language);
        currentType = local_language;
    }

    void SetLocalizationIgnoreSave(global::Language type)
    {
        Localization.Instance.Language = type;
        ConvertLanguageEnum(type);
    }

    void ConvertLanguageEnum(global::Language type)
    {
        switch (type)
        {
            case global::Language.CHS:
                currentName = Localization.Instance.Get("Language_Name_CHS");
                break;

            case global::Language.ENU:
                currentName = Localization.Instance.Get("Language_Name_ENU");
                break;

            default:
                // Any language other than CHS gets the ENU display name.
                currentName = Localization.Instance.Get("Language_Name_ENU");
                break;
        }
    }

    global::Language GetLanguagePrefs()
    {
        if (PlayerPrefs.HasKey(LanguageKey))
        {
            // The stored int is cast straight back to the enum, so the literals SetLocalization
            // saves must equal the enum's numeric values.
            return (global::Language)PlayerPrefs.GetInt(LanguageKey);
        }
        else
        {
            return global::Language.CHS;
        }
    }

    public void SetLocalization(global::Language type)
    {
        switch (type)
        {
            case global::Language.CHS:
                Localization.Instance.Language = global::Language.CHS;
                // Save writes the choice out at once rather than waiting for the application to
                // quit.
                PlayerPrefs.SetInt(LanguageKey, 0);
                PlayerPrefs.Save();
                break;

            case global::Language.ENU:
                Localization.Instance.Language = global::Language.ENU;
                PlayerPrefs.SetInt(LanguageKey, 3);
                PlayerPrefs.Save();
                break;

            // Other languages are neither applied nor saved.
            default:
                break;
        }
    }

    public void SetLanguage(global::Language type)
    {

        switch (type)
        {
            case global::Language.CHS:
                // Switching Localization first makes the display name below come from the new
                // language's table.
                SetLocalization(type);
                currentName = Localization.Instance.Get("Language_Name_CHS");
                break;

            case global::Language.ENU:
                SetLocalization(type);
                currentName = Localization.Instance.Get("Language_Name_ENU");
                break;
            default:
                break;
        }


    }


    /// <summary>
    /// Flips CHS and ENU; any other value passes through, becomes currentType, and is then ignored
    /// by SetLanguage, so currentName keeps its old text.
    /// </summary>
    public void NextLanguage(global::Language type)
    {
        switch (type)
        {
            case global::Language.CHS:
                type = global::Language.ENU;
                break;
            case global::Language.ENU:
                type = global::Language.CHS;
                break;

        }
        currentType = type;
        SetLanguage(currentType);
    }

    /// <summary>
    /// Same toggle as NextLanguage, since only two languages take part.
    /// </summary>
    public void LastLanguage(global::Language type)
    {
        switch (type)
        {
            case global::Language.CHS:
                type = global::Language.ENU;
                break;
            case global::Language.ENU:
                type = global::Language.CHS;
                break;
        }
        currentType = type;
        SetLanguage(currentType);
    }

    /// <summary>
    /// With the lists as Awake builds them, all empty, the loop assigns nothing and the argument
    /// comes back unchanged; currentType is returned only when the dictionary is null, which is
    /// before Awake.
    /// </summary>
    public global::Language GetCurrenttype(global::Language type)
    {
        if (this.languageUnitDictionary != null)
        {
            foreach (var v in this.languageUnitDictionary)
            {
                foreach (var j in v.Value)
                {
                    type = j.languageType;
                }
            }
        }
        else
        {
            type = currentType;
        }
        return type;
    }

}
