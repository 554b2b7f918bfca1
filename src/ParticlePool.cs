/*
 * Wraps an ObjectPool of particle effect objects behind a scene-wide singleton. RegisterPrefab
 * preloads copies of a prefab. CreateFx takes a free copy, places and activates it and sends it
 * Init, and RecycleFx hands it back to the pool. The static instance is set in Awake and cleared
 * in OnDisable, and it is looked up in the scene when empty. ParticleDestroyer calls RecycleFx
 * through it.
 */
using UnityEngine;

public class ParticlePool : MonoBehaviour
{
    private static ParticlePool instance;
    
    public ObjectPool fxPool;

    public bool enableDebug = false;

    public static ParticlePool Instance
    {
        get
        {
            // Unity's overloaded bool check also treats a destroyed pool as missing, so a stale
            // reference triggers a fresh search.
            if (!instance)
            {
                instance = FindObjectOfType(typeof(ParticlePool)) as ParticlePool;

                if (!instance)
                {
                    Debug.Log("Can not find ParticlePool instance");
                }
            }
            return instance;
        }
    }
    
    void Awake()
    {
        instance = this;
    }

    void OnDisable()
    {
        instance = null;
    }
    
    public void RegisterPrefab(GameObject prefab, int number)
    {
        fxPool.RegisterPrefab(prefab, number, false, number);
    }

    public bool CheckHasPrefab(GameObject prefab)
    {
        return fxPool.CheckPrefabInPool(prefab);
    }

    public GameObject CreateFx(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if(enableDebug)
        {
            Debug.Log("CreateFx " + prefab.name, prefab);
        }

        GameObject ret = fxPool.GetFreeObject(prefab);

        if (ret == null)
        {
            return null;
        }

        ret.transform.position = position;
        ret.transform.rotation = rotation;

        ret.SetActive(true);
        ret.SendMessage("Init");

        return ret;
    }

    public void RecycleFx(GameObject instance)
    {
        if (enableDebug)
        {
            Debug.Log("RecycleFx " + instance.name, instance);
        }

        fxPool.SetFreeObject(instance);
    }
}
