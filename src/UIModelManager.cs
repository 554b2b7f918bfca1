/*
 * Manages named 3D model slots for the UI. Awake indexes the inspector-set items by name and hides
 * their roots, and ActiveUIModelItem shows or hides a slot. LoadPetModel fills the pet slot with a
 * prefab loaded asynchronously from Resources. Only the latest pet request is applied, so earlier
 * loads that finish later are discarded.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class UIModelManager : MonoBehaviour
{
    /// <summary>
    /// Slot keys; they must match the name fields in modelItemArray, and PetModel is the slot
    /// LoadPetSuccess fills.
    /// </summary>
    public const string BookItems = "BookItems";
    public const string OpenBook = "OpenBook";
    public const string CharacterModel = "CharacterModel";
    public const string PetModel = "PetModel";

    [Serializable]
    public class ModelItem
    {
        public string name;
        public GameObject root;
        public GameObject model;
    }

    public ModelItem[] modelItemArray;

    private string currentPetAssetName;

    private Dictionary<string, ModelItem> modelItemDic;

    private Dictionary<string, BaseUIModelAnimation> modelItemAnimDic;

    static UIModelManager instance;

    public static UIModelManager Instance
    {
        get
        {
            if(instance == null) {
                instance = GameObject.FindObjectOfType<UIModelManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
        modelItemDic = new Dictionary<string, ModelItem>();
        modelItemAnimDic = new Dictionary<string, BaseUIModelAnimation>();
        // Dictionary.Add throws on a duplicate name, so every item needs a distinct name.
        foreach (var item in modelItemArray) {
            item.root.SetActive (false);
            modelItemDic.Add (item.name, item);
        }
    }

    void OnDisable()
    {
        instance = null;
    }

    public void ActiveUIModelItem(string name, bool isActive)
    {
        ModelItem item;
        // Unknown names and slots without a root are ignored.
        if(!modelItemDic.TryGetValue(name, out item)) {
            return;
        }
        if(item.root == null) {
            return;
        }
        item.root.SetActive(isActive);
    }

    public void LoadPetModel(string assetName)
    {
        if(string.IsNullOrEmpty(assetName)) {
            return;
        }
        // Repeating the current name does nothing. Example: LoadPetModel("A") then
        // LoadPetModel("B") before A loads sets the name to B, so A's callback fails its check and
        // only B is instantiated.
        if(currentPetAssetName == assetName) {
            return;
        }
        currentPetAssetName = assetName;
        StartCoroutine(LoadModelPrefabAsync(assetName, prefab => {
            if(currentPetAssetName == assetName) {
                LoadPetSuccess(prefab);
            }
        }));
    }

    void LoadPetSuccess(GameObject prefab)
    {
        ModelItem item = null;
        if(!modelItemDic.TryGetValue(PetModel, out item)) { 
            return;
        }
        // A failed load clears the remembered name so the same asset can be requested again.
        if (prefab == null) {
            currentPetAssetName = null;
            return;
        }
        if (item.model != null) {
            GameObject.Destroy (item.model);
            item.model = null;
        }
        GameObject petObj = GameObject.Instantiate (prefab) as GameObject;
        item.model = petObj;

        // Setting parent keeps the world transform. The local values are therefore reassigned
        // afterwards to put the pet at the root's origin with the prefab's own rotation and scale.
        petObj.transform.parent = item.root.transform;
        petObj.transform.localPosition = Vector3.zero;
        petObj.transform.localRotation = prefab.transform.localRotation;
        petObj.transform.localScale = prefab.transform.localScale;	
    }
		
    IEnumerator LoadModelPrefabAsync(string path, Action<GameObject> callBack)
    {
        ResourceRequest request = Resources.LoadAsync(path, typeof(GameObject));
        yield return request;

        // The callback gets null when nothing is found at the path or the asset is not a
        // GameObject.
        GameObject modelPrefab = request.asset as GameObject;
        if (callBack != null) {
            callBack(modelPrefab);
        }	
    }

}
