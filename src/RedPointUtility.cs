/*
 * Static entry points that forward red-point changes to RedPointManager and do nothing when no
 * manager can be found.
 */
using UnityEngine;

public class RedPointUtility
{
    public static void AddItem(BaseNodeType category, object item)
    {
        if(RedPointManager.Instance == null)
        {
            return;
        }
        RedPointManager.Instance.AddItem(category, item);
    }


    public static void RemoveItem(BaseNodeType category, object item)
    {
        if (RedPointManager.Instance == null)
        {
            return;
        }
        RedPointManager.Instance.RemoveItem(category, item);
    }
}
