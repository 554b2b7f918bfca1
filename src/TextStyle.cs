/*
 * Stores per-language text styles as an asset and applies the current language's style to a UI
 * Text. OnEnable expands each group's language flag into a language-to-style dictionary, and
 * ApplyStyle looks up the current Localization language there. Font and size are always copied;
 * best-fit sizing, color and font style are copied only when their switches are on.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewTextStyle", menuName = "Gravity/Text Style")]
public class TextStyle : ScriptableObject
{
    [System.Serializable]
    public class Style
    {
        public Font font;
        public int fontSize;
        public int resizeMinSize;
        public int resizeMaxSize;
        public Color color = Color.white;
        public FontStyle fontStyle;
    }

    [System.Serializable]
    public class Group
    {
        [EnumFlag]
        public LanguageFlag languageFlag;
        public Style style;
    }

    public bool enableColor;
    public bool enableFontStyle;
    public bool enableResize;
    public List<Group> groups;

    private Dictionary<Language, Style> styleDictionary;

    void OnEnable()
    {
        if (this.groups == null) {
            return;
        }

        this.styleDictionary = new Dictionary<Language, Style>();
        foreach (var group in groups) {
            var list = Localization.ConvertLanguageFlag(group.languageFlag);
            foreach (var lan in list) {
                // A language covered by two groups makes Add throw, so each language must belong
                // to only one group.
                this.styleDictionary.Add(lan, group.style);
            }
        }
    }

    public void ApplyStyle(UnityEngine.UI.Text text)
    {
        var lan = Localization.Instance.Language;
        Style style;
        // A language with no group only logs a warning and leaves the text unchanged.
        if (!this.styleDictionary.TryGetValue(lan, out style)) {
            Debug.LogWarningFormat("Invalid language {0}", lan);
            return;
        }
        text.fontSize = style.fontSize;
        text.font = style.font;
        // With resizing disabled, the Text's existing best-fit setting is left as it is.
        if (enableResize) {
            text.resizeTextForBestFit = true;
            text.resizeTextMinSize = style.resizeMinSize;
            text.resizeTextMaxSize = style.resizeMaxSize;
        }
        if (enableColor) {
            text.color = style.color;
        }
        if (enableFontStyle) {
            text.fontStyle = style.fontStyle;
        }
    }
}
