/*
 * Looks up materials by name through a static instance, which falls back to a scene search. Awake
 * turns the Inspector-assigned array into a dictionary keyed by material name, and two materials
 * with the same name make Dictionary.Add throw there. An unknown name logs a message and returns
 * null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModelMaterialManager : MonoBehaviour
{
    public Material[] materialItemArray;
    private Dictionary<string, Material> materialItemDictionary;
    private static ModelMaterialManager instance;

    public static ModelMaterialManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ModelMaterialManager>();
            }

            return instance;
        }
    }

    private void Awake()
    {
        instance = this;

        materialItemDictionary = new Dictionary<string, Material> ();
        foreach (var item in materialItemArray)
        {
            materialItemDictionary.Add(item.name, item);
        }
    }

    private void OnDestroy()
    {
        materialItemDictionary.Clear();
        materialItemDictionary = null;
        instance = null;

    }

    public Material GetMaterialItem(string name)
    {
        Material materialItem = null;
        if(!materialItemDictionary.TryGetValue(name, out materialItem))
        {
            Debug.Log("material item not exit: " + name);
        }
        return materialItem;
    }
}
