using System.Collections.Generic;
using UnityEngine;

namespace Gravity.Framework
{
    /// <summary>
    /// One ViewPool per prefab. Created on first access; its pools, and the views they keep, go
    /// with it when it is destroyed.
    /// </summary>
    public class ViewPoolManager : MonoBehaviour
    {
        private static ViewPoolManager instance;
        public static ViewPoolManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = new GameObject("ViewPoolManager").AddComponent<ViewPoolManager>();
                }
                return instance;
            }
        }

        private Dictionary<GameObject, ViewPool> pools = new Dictionary<GameObject, ViewPool>();

        public ViewPool GetPool(GameObject prefab)
        {
            ViewPool pool;
            if (!pools.TryGetValue(prefab, out pool))
            {
                pool = new ViewPool(prefab, transform);
                pools.Add(prefab, pool);
            }
            return pool;
        }
    }
}
