/*
 * An asset that indexes its sprite list by sprite name when Unity enables it, so GetSprite is a
 * single dictionary lookup. When names repeat, the first sprite is kept and each later duplicate
 * is logged as an error. Changes to spriteList made after enabling are not indexed until OnEnable
 * runs again.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewSpriteTable", menuName = "Gravity/Sprite Table")]
public class SpriteTable : ScriptableObject {

    public Dictionary<string, Sprite> SpriteDictionary
    {
        get
        {
            return spriteDictionary;
        }
    }

    public List<Sprite> spriteList;

    Dictionary<string, Sprite> spriteDictionary;
    void OnEnable()
    {
        // Without a list, the dictionary is not built and remains null.
        if (spriteList == null)
        {
            return;
        }
        spriteDictionary = new Dictionary<string, Sprite>();
        foreach (var item in spriteList)
        {
            if (spriteDictionary.ContainsKey(item.name))
            {
                Debug.LogError("Same name already exist. :  " + item.name);
            }
            else
            { 
                spriteDictionary.Add(item.name, item);
            }
        }
    }

    /// <summary>
    /// Returns null for a name that is not in the table.
    /// </summary>
    public Sprite GetSprite(string spriteName )
    {
        Sprite sprite = null;
        spriteDictionary.TryGetValue(spriteName, out sprite);
        return sprite;
    }
}
