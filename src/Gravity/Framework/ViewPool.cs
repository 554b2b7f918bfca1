using System.Collections.Generic;
using UnityEngine;

namespace Gravity.Framework
{
    /// <summary>
    /// Reuses the views of one prefab: a released view is deactivated and kept under the pool's
    /// holder until GetViewItem hands it out again, active.
    /// </summary>
    public class ViewPool
    {
        private GameObject prefab;
        private Transform holder;
        private Stack<GameObject> freeItems = new Stack<GameObject>();

        public ViewPool(GameObject prefab, Transform holder)
        {
            this.prefab = prefab;
            this.holder = holder;
        }

        public GameObject GetViewItem()
        {
            GameObject item = freeItems.Count > 0 ? freeItems.Pop() : Object.Instantiate(prefab);
            item.SetActive(true);
            return item;
        }

        public void ReleaseViewItem(GameObject item)
        {
            item.SetActive(false);
            item.transform.SetParent(holder, false);
            freeItems.Push(item);
        }
    }
}
