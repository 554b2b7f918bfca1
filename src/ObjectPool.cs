using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive copies of registered prefabs under this object and hands them out again instead
/// of instantiating new ones.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    private class Pool
    {
        public bool allowGrow;
        public int maxCount;
        public List<GameObject> objects = new List<GameObject>();
    }

    private Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();

    /// <summary>
    /// Makes count copies at once; when all are in use, more are made only if allowGrow is set,
    /// up to maxCount.
    /// </summary>
    public void RegisterPrefab(GameObject prefab, int count, bool allowGrow, int maxCount)
    {
        Pool pool = new Pool { allowGrow = allowGrow, maxCount = maxCount };
        pools[prefab] = pool;
        for (int i = 0; i < count; i++)
        {
            AddObject(prefab, pool);
        }
    }

    public bool CheckPrefabInPool(GameObject prefab)
    {
        return pools.ContainsKey(prefab);
    }

    /// <summary>
    /// Returns an inactive copy, which the caller activates, or null when none is free.
    /// </summary>
    public GameObject GetFreeObject(GameObject prefab)
    {
        Pool pool = pools[prefab];
        GameObject free = pool.objects.Find(x => !x.activeSelf);
        if (free == null && pool.allowGrow && pool.objects.Count < pool.maxCount)
        {
            free = AddObject(prefab, pool);
        }
        return free;
    }

    public void SetFreeObject(GameObject obj)
    {
        obj.SetActive(false);
    }

    private GameObject AddObject(GameObject prefab, Pool pool)
    {
        GameObject obj = Instantiate(prefab);
        obj.transform.SetParent(transform);
        obj.SetActive(false);
        pool.objects.Add(obj);
        return obj;
    }
}
