/*
 * Supplies per-language sprites to Localization, registering itself on Awake and unregistering on
 * destroy. Load clears and refills a name-to-sprite dictionary from SpriteTable resources, one per
 * entry in fileNames. GetSprite checks the merged table first and falls back to that dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalizedSpriteContainer : MonoBehaviour {
    public string[] fileNames;
    public SpriteTable merged;

    Dictionary<string, Sprite> spriteDictionary;

    void Awake()
    {
        this.spriteDictionary = new Dictionary<string, Sprite>();
        Localization.Instance.SpriteContainer = this;
    }

    void OnDestroy()
    {
        Localization.Instance.SpriteContainer = null;
    }

    public void Load(Language language)
    {
        this.spriteDictionary.Clear();

        foreach (var name in this.fileNames) {
            if (language != Language.CHS && language != Language.CHT) {
                // Only CHS and CHT have their own tables; every other language uses ENU, so "ui"
                // with FRA loads "ui.ENU".
                language = Language.ENU;
            }
            string path = string.Format("{0}.{1}", name, language);
            var table = Resources.Load<SpriteTable>(path);
            if (table == null) {
                Debug.LogErrorFormat("Failed to load sprite table {0}", path);
                continue;
            }
            foreach (var pair in table.SpriteDictionary) {
                // Sprite names must be unique across all loaded tables, since Dictionary.Add
                // throws on a duplicate.
                this.spriteDictionary.Add(pair.Key, pair.Value);
            }
        }
    }

    public Sprite GetSprite(string spriteName)
    {
        if (this.merged != null) {
            var res = this.merged.GetSprite(spriteName);
            if (res != null) {
                return res;
            }
        }

        Sprite sprite = null;
        this.spriteDictionary.TryGetValue(spriteName, out sprite);
        return sprite;
    }
}
