/*
 * Holds the game's current language and the text looked up for it, as a lazily created single
 * instance. Construction picks the language from saved preferences or the system language, loads a
 * key-to-id table and the current language's id-to-text table, and sets the matching culture. Text
 * is found in two steps, key to id and then id to text. Sprites come from whichever
 * LocalizedSpriteContainer has registered itself and are loaded on first use. Setting Language
 * saves it, refreshes the culture and text table, marks sprites for reload and raises
 * LanguageChanged.
 */
using UnityEngine;
using System.Collections.Generic;
using Gravity.DOB;
using System.Globalization;

public class Localization
{
    /// <summary>
    /// Number of flag bits ConvertLanguageFlag scans; bit i stands for the Language whose value is
    /// i.
    /// </summary>
    public const int LanguageNumber = 8;
    public const string LanguagePrefsKey = "Gravity.DOB.Language";

    public event System.Action LanguageChanged;

    public Language Language {
        get { return this.language; }
        set { SetLanguage(value); }
    }

    public CultureInfo CurrentCulture { get { return this.currentCulture; } }

    Dictionary<string, int> keyDictionary;
    Dictionary<int, string> valueDictionary;
    Language language;
    CultureInfo currentCulture;
    /// <summary>
    /// Cleared whenever the container is replaced or the language changes, so the next GetSprite
    /// loads the container for the current language.
    /// </summary>
    bool spriteContainerLoaded;
    LocalizedSpriteContainer spriteContainer;
    public LocalizedSpriteContainer SpriteContainer {
        get { return this.spriteContainer; }
        set { this.spriteContainer = value; this.spriteContainerLoaded = false; }
    }

    public Localization()
    {
        // The language is settled first because the value file path and the culture both depend on
        // it.
        InitLanguage();
        LoadKeyFile();
        LoadValueFile();
        UpdateCulture();
    }

    class Nested {
        /// <summary>
        /// The instance is built by type initialization of this nested class, which the runtime
        /// performs once.
        /// </summary>
        internal static readonly Localization instance = new Localization();
    }

    public static Localization Instance
    {
        get { return Nested.instance; }
    }

    void InitLanguage()
    {
        if (PlayerPrefs.HasKey(LanguagePrefsKey)) {
            this.language = (Language)PlayerPrefs.GetInt(LanguagePrefsKey);
        } else {
            var sysLanguage = Application.systemLanguage;
            // Plain Chinese maps to Simplified; Japanese and every unlisted system language fall
            // to ENU.
            if (sysLanguage == SystemLanguage.ChineseSimplified) {
                language = Language.CHS;
            } else if (sysLanguage == SystemLanguage.ChineseTraditional) {
                language = Language.CHT;
            } else if (sysLanguage == SystemLanguage.Chinese) {
                language = Language.CHS;
            } else if (sysLanguage == SystemLanguage.French) {
                language = Language.FRA;
            } else if (sysLanguage == SystemLanguage.German) {
                language = Language.DEU;
            } else if (sysLanguage == SystemLanguage.Spanish) {
                language = Language.SPA;
            } else if (sysLanguage == SystemLanguage.Portuguese) {
                language = Language.POR;
            } else {
                language = Language.ENU;
            }
            // Saving the detected language makes later runs skip detection.
            PlayerPrefs.SetInt(LanguagePrefsKey, (int)this.language);
        }
    }

    void LoadKeyFile()
    {
        var file = DataManager.Instance.Load<TranslationKeyContainer>("Client/Languages_Key");
        this.keyDictionary = new Dictionary<string, int>();
        foreach (var value in file.Keys) {
            this.keyDictionary.Add(value.key, value.id);
        }
    }

    void LoadValueFile()
    {
        // The enum name forms the file name, so CHS loads "Client/Languages_CHS".
        string path = string.Format("Client/Languages_{0}", this.language);
        var file = DataManager.Instance.Load<TranslationValueContainer>(path);
        this.valueDictionary = new Dictionary<int, string>();
        foreach (var value in file.Values) {
            this.valueDictionary.Add(value.id, value.value);
        }
    }

    /// <summary>
    /// Returns null for a null key, for an unknown key, or for a key whose id has no text in the
    /// current language.
    /// </summary>
    public string Get(string key)
    {
        if (key == null) {
            return null;
        }
        int value = 0;
        if (this.keyDictionary.TryGetValue(key, out value)) {
            return Get(value);
        } else {
            return null;
        }
    }

    public string Get(int id) {
        string value;
        if (this.valueDictionary.TryGetValue(id, out value)) {
            return value;
        } else {
            return null;
        }
    }

    public string GetLocalizedImageName(string spriteName) {
        // For example, "icon" with FRA gives "icon-FRA".
        var res = string.Format("{0}-{1}", spriteName, this.Language);
        return res;
    }

    public Sprite GetSprite(string spriteName)
    {
        if (!this.spriteContainerLoaded) {
            LoadSpriteContainer();
        }
        string localizedSpriteName = GetLocalizedImageName(spriteName);
        if (SpriteContainer == null) {
            return null;
        }
        return SpriteContainer.GetSprite(localizedSpriteName);
    }

    void UpdateCulture()
    {
        CultureInfo culture = null;
        switch (language) {
            case Language.CHS:
                culture = CultureInfo.GetCultureInfo("zh-CN");
                break;
            case Language.CHT:
                culture = CultureInfo.GetCultureInfo("zh-TW");
                break;
            case Language.ENU:
                culture = CultureInfo.GetCultureInfo("en-US");
                break;
            case Language.FRA:
                culture = CultureInfo.GetCultureInfo("fr-FR");
                break;
            case Language.JPN:
                culture = CultureInfo.GetCultureInfo("ja-JP");
                break;
            case Language.DEU:
                culture = CultureInfo.GetCultureInfo("de-DE");
                break;
            case Language.SPA:
                culture = CultureInfo.GetCultureInfo("es-ES");
                break;
            case Language.POR:
                culture = CultureInfo.GetCultureInfo("pt-PT");
                break;
            default:
                // Any value outside the eight handled languages, such as an out-of-range saved
                // integer, makes construction or the language change fail with this exception.
                throw new System.ApplicationException("Unhandled language");
        }
        this.currentCulture = culture;
    }

    void SetLanguage(Language value)
    {
        this.language = value;
        PlayerPrefs.SetInt(LanguagePrefsKey, (int)value);
        // The culture and text table are refreshed before LanguageChanged fires, so handlers read
        // the new language's data.
        UpdateCulture();
        LoadValueFile();
        this.spriteContainerLoaded = false;
        if (LanguageChanged != null) {
            LanguageChanged();
        }

        Resources.UnloadUnusedAssets();
    }

    void LoadSpriteContainer()
    {
        // The container is marked loaded before the null check, so a missing container is not
        // retried on every call; it is tried again only after the container is assigned again or
        // the language changes.
        this.spriteContainerLoaded = true;
        if (this.SpriteContainer == null) {
            Debug.LogError("Sprite container is null");
            return;
        }
        this.SpriteContainer.Load(this.language);
    }

    public static List<Language> ConvertLanguageFlag(LanguageFlag flag)
    {
        int value = (int)flag;
        var res = new List<Language>();

        for (int i = 0; i < Localization.LanguageNumber; ++i) {
            // For example, flag value 5 sets bits 0 and 2, which gives the Languages whose values
            // are 0 and 2.
            int mask = 1 << i;
            if ((value & mask) != 0) {
                var lan = (Language)i;
                res.Add(lan);
            }
        }

        return res;
    }

    public static string GetEnumKey(System.Enum value)
    {
        // For example, Language.FRA gives "Language.FRA".
        string res = string.Format("{0}.{1}", value.GetType().Name, value);
        return res;
    }
} /* Localization */ 
