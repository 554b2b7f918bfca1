/*
 * A ScriptableObject asset holding serializable entries, each with a folder path, a list of sprite
 * paths and a recursive flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteTableConfig : ScriptableObject
{
    [System.Serializable]
    public class Item
    {
        public string folderPath;
        public List<string> spritePathList = new List<string>();
        public bool recursive;
    }
    public List<Item> itemList = new List<Item>();
}
