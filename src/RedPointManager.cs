/*
 * Keeps red-dot counts for the UI. Each category node holds a list of distinct tracked objects,
 * and adding or removing one sends a +1 or -1 delta to that category's observer nodes. Each
 * observer adds the delta to its count, updates its bound property and passes the delta once more
 * to its next observers, which update but do not forward it. Awake indexes the nodes from the
 * serialized arrays; the component registers as a binding source and is reached through Instance.
 */
using Gravity.DataBinding;
using System;
using System.Collections.Generic;
using UnityEngine;

public class RedPointManager : BindableMonoBehaviour
{
    const string BindName = "RedPointManager";

    bool avaterIcon;
    public bool AvaterIcon
    {
        set { SetProperty(ref avaterIcon, value); }
        get { return avaterIcon; }
    }
   
    /// <summary>
    /// 红点结点类型
    /// </summary>
    [Serializable]
    public class RedNodeItem
    {
        /// <summary>
        /// 类别
        /// </summary>
        public BaseNodeType category;
        /// <summary>
        /// 观察者
        /// </summary>
        public ObserverType[] observerNodes;

        /// <summary>
        /// 需要实现接口的自己管理的物品列表
        /// </summary>
        internal List<object> ownItemList = new List<object>();

        public void NotifyObserverNode(int delta)
        {
            if(observerNodes == null)
            {
                return;
            }
            if(observerNodes.Length < 1)
            {
                return;
            }

            foreach (var item in observerNodes)
            {
                RedPointManager.Instance.RefreshObserverNodes(item, delta);
            }
           
        }
       
    }

    /// <summary>
    /// 红点观察者类型
    /// </summary>
    [Serializable]
    public class RedNodeObserverItem
    {
        /// <summary>
        /// 类别
        /// </summary>
        public ObserverType observer;
        /// <summary>
        /// 下一个观察者
        /// </summary>
        public ObserverType[] nextNodeItems;
        /// <summary>
        /// 计数
        /// </summary>
        internal int count;

        /// <summary>
        /// This is the second hop of the propagation. Targets are refreshed through
        /// RefreshObserverNodeItem, which does not forward again, so a delta travels at most two
        /// observer levels.
        /// </summary>
        public void NotifyNextNode(int delta)
        {
            if (nextNodeItems == null)
            {
                return;
            }
            if (nextNodeItems.Length < 1)
            {
                return;
            }

            foreach (var item in nextNodeItems)
            {
                RedPointManager.Instance.RefreshObserverNodeItem(item, delta);
            }

        }
    }
    // 显示红点的类型
    public RedNodeItem[] itemArray;
    //监听更新UI的类型
    public RedNodeObserverItem[] observerArray;

    private Dictionary<BaseNodeType, RedNodeItem> redNodeDic;
    private Dictionary<ObserverType, RedNodeObserverItem> observerDic;//用于存储结点中的观察者

    private static RedPointManager instance;
    /// <summary>
    /// Falls back to a scene search when accessed before Awake or after OnDestroy has cleared the
    /// field; returns null when no instance exists.
    /// </summary>
    public static RedPointManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<RedPointManager>();
            }
            return instance;
        }
    }
    void Awake()
    {
        instance = this;
        redNodeDic = new Dictionary<BaseNodeType, RedNodeItem>();
        // Dictionary.Add throws on a repeated key, so each category and each observer type may
        // appear only once in the serialized arrays.
        foreach(var item in itemArray)
        {
            redNodeDic.Add(item.category, item);
        }
        observerDic = new Dictionary<ObserverType, RedNodeObserverItem>();
        foreach(var item in observerArray)
        {
            observerDic.Add(item.observer, item);
        }
    }
    void Start()
    {
        BindUtility.AddSource(this, BindName);
    }
    void OnDestroy()
    {
        redNodeDic.Clear();
        observerDic.Clear();
        redNodeDic = null;
        observerDic = null;
        BindUtility.RemoveSource(this);
        instance = null;
    }

    public void AddItem(BaseNodeType category, object item)
    {
        RedNodeItem redNode = null;
        if(!redNodeDic.TryGetValue(category, out redNode))
        {
            return;
        }
        // An object already in the list is ignored, so each object counts once per category and
        // the delta computed below is always 1.
        if(redNode.ownItemList.Contains(item))
        {
            return;
        }
      
        int oldCount = redNode.ownItemList.Count;
        redNode.ownItemList.Add(item);
     
        // Worked example: if a category lists AvaterIcon as an observer, adding one object takes
        // that observer's count from 0 to 1 and AvaterIcon becomes true. Removing the object
        // brings the count back to 0 and the property back to false.
        int deltaCount = redNode.ownItemList.Count - oldCount;

        redNode.NotifyObserverNode(deltaCount);
       
       
    }

    public void RemoveItem(BaseNodeType category, object item)
    {
        RedNodeItem redNode = null;
        if (!redNodeDic.TryGetValue(category, out redNode))
        {
            return;
        }
        // Only objects that are actually tracked are removed, so the delta is always -1 and counts
        // never drop for unknown objects.
        if (!redNode.ownItemList.Contains(item))
        {
            return;
        }

        int oldCount = redNode.ownItemList.Count;
        redNode.ownItemList.Remove(item);

        int deltaCount = redNode.ownItemList.Count - oldCount;

        redNode.NotifyObserverNode(deltaCount);

    }


    private void RefreshObserverNodes(ObserverType observer, int delta)
    {
        RedNodeObserverItem ob = null;
        if(!observerDic.TryGetValue(observer, out ob))
        {
            return;
        }
        // The count accumulates across every category that lists this observer, so the dot stays
        // on while any of those categories still holds an item.
        ob.count += delta;

        UpdateObserverPropertyChange(observer, ob.count);

        ob.NotifyNextNode(delta);
    }

    private void RefreshObserverNodeItem(ObserverType observer, int delta)
    {
        RedNodeObserverItem ob = null;
        if (!observerDic.TryGetValue(observer, out ob))
        {
            return;
        }
        ob.count += delta;

        UpdateObserverPropertyChange(observer, ob.count);
    }

    /// <summary>
    /// Only AvaterIcon maps to a bound property; other observer types keep their counts with no
    /// visible effect here.
    /// </summary>
    private void UpdateObserverPropertyChange(ObserverType observer, int count)
    {
        switch (observer)
        {
            case ObserverType.None:
                break;
            case ObserverType.AvaterIcon:
                AvaterIcon = count > 0;
                break;
           
            default:
                break;
        }
    }
}
