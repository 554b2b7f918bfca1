/*
 * Defines plain row types for translation data. TranslationKey pairs a key with an id,
 * TranslationValue pairs an id with text, and Translation holds one key with a column per
 * language. Translation's attributes set how the ExcelSerializer presents it, and its indexer
 * picks the column for a given language.
 */
using Gravity.ExcelSerializer;

public class TranslationKey
{
    public int id;
    public string key;
} /* TranslationKey */

public class TranslationValue
{
    public int id;
    public string value;
} /* TranslationValue */

public class Translation
{
    [ExcelIgnore]
    public int id;
    [DisplayName("Key")]
    public string key;
    [DisplayName("Chinese (Simplified)")]
    public string chs;
    [DisplayName("English")]
    public string enu;
    [DisplayName("Chinese (Traditional)")]
    public string cht;
    [DisplayName("Japanese")]
    public string jpn;
    [DisplayName("French")]
    public string fra;
    [DisplayName("German")]
    public string deu;
    [DisplayName("Spanish")]
    public string spa;
    [DisplayName("Portuguese")]
    public string por;

    /// <summary>
    /// For example, this[Language.CHT] returns cht. The indexer returns null both for a language
    /// with no case here and for a column left unset, so callers cannot tell the two apart.
    /// </summary>
    public string this[Language lan] {
        get {
            string value = null;
            switch (lan) {
                case Language.ENU:
                    value = this.enu;
                    break;
                case Language.CHS:
                    value = this.chs;
                    break;
                case Language.CHT:
                    value = this.cht;
                    break;
                case Language.FRA:
                    value = this.fra;
                    break;
                case Language.JPN:
                    value = this.jpn;
                    break;
                case Language.DEU:
                    value = this.deu;
                    break;
                case Language.SPA:
                    value = this.spa;
                    break;
                case Language.POR:
                    value = this.por;
                    break;
                default:
                    break;
            }
            return value;
        }
    }
} /* Translation */
