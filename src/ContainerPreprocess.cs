/*
 * Keeps a fixed list of pre-placed child nodes that act as a pool of views: GetViewItem hands them
 * out in list order and ResetViewItems refills the pool. Two editor context-menu commands maintain
 * that list. One collects every child of content that carries a DataContext. The other replaces
 * each listed node with a copy of replacePrefab at the same layout and then collects again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Gravity.DataBinding;

public class ContainerPreprocess : MonoBehaviour {
    public GameObject replacePrefab;
    public Transform content;
    public List<GameObject> items;

    /// <summary>
    /// Free pool, created from items on the first GetViewItem call; while it is still null,
    /// ResetViewItems does nothing.
    /// </summary>
    private List<GameObject> itemContainer;
    private List<GameObject> bindingItems = new List<GameObject>();
    public Vector3 itemLoclPosition = new Vector3(-7f, 0f, 0f);
    public void ResetViewItems()
    {
        if (itemContainer == null)
        {
            return;
        }

        itemContainer.Clear();
        itemContainer.AddRange(items);
    }

    public GameObject GetViewItem()
    {
        if(itemContainer == null)
        {
            itemContainer = new List<GameObject>();
            itemContainer.AddRange(items);
        }
        GameObject temp = null;
        if(itemContainer.Count > 0)
        {
            // Takes the first free item, so items come out in the order of the items list; with
            // three items, the fourth call logs an error and returns null.
            temp = itemContainer[0];
            itemContainer.Remove(temp);
            bindingItems.Add(temp);
        }
        else
        {
            Debug.LogError("Items count is empty.");
        }
        
        return temp;
    }
    
    [ContextMenu("Save Level Node")]
    public void SaveLevelNode()
    {
        items.Clear();
        // Enumerating a Transform yields only its direct children, and the explicit cast throws
        // for any child that is not a RectTransform.
        foreach(RectTransform transform in content)
        {
            if(transform.GetComponent<DataContext>() != null)
            {
                items.Add(transform.gameObject);
            }
        }
    }

    [ContextMenu("Replace Level Node")]
    public void ReplaceLevelNode()
    {
        var tempList = new List<GameObject>();
        tempList.AddRange(items);
        
        int index = 0;
        foreach(var node in tempList)
        {
            RectTransform rect = node.transform as RectTransform;
            GameObject newNode = GameObject.Instantiate(replacePrefab);
            newNode.name = replacePrefab.name + index;
            RectTransform newRect = newNode.transform as RectTransform;
            newNode.transform.SetParent(content);
            // Both the world transform and the RectTransform anchors, offsets, pivot and size are
            // copied, so the replacement takes the old node's place exactly.
            newNode.transform.position = node.transform.position;
            newNode.transform.localScale = node.transform.localScale;
            newNode.transform.localRotation = node.transform.localRotation;
            newRect.anchoredPosition = rect.anchoredPosition;
            newRect.anchoredPosition3D = rect.anchoredPosition3D;
            newRect.anchorMax = rect.anchorMax;
            newRect.anchorMin = rect.anchorMin;
            newRect.offsetMax = rect.offsetMax;
            newRect.offsetMin = rect.offsetMin;
            newRect.pivot = rect.pivot;
            newRect.sizeDelta = rect.sizeDelta;
            
            index++;
        }
        // DestroyImmediate removes the old nodes at once, so the SaveLevelNode call after it sees
        // only the new children; only replacements that carry a DataContext are listed again.
        while(items.Count > 0)
        {
            var node = items.First();
            items.Remove(node);
            DestroyImmediate(node);
        }

        SaveLevelNode();
    }

    
}
