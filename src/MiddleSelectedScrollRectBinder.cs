/*
 * Binds an integer index on a MiddleSelectedScrollRect to a data source path in both directions.
 * Values from the source go through ChildIndex into the scroll rect. The scroll rect's
 * SelectedValueChange event calls UpdateSource on the same binding, whose ChildIndex getter reads
 * the scroll rect's current index.
 */
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.Events;


public class MiddleSelectedScrollRectBinder : MonoBehaviour
{
    public string sourcePath;
    [SerializeField] MiddleSelectedScrollRect target;
    Binding binding;
    IDataContext dataContext;


    public int ChildIndex
    {
        get { return target.ChildIndex; }
        set
        {

            target.ChildIndex = value;
            target.SycnIndex();
            target.pendingUpdateScaleEvent = true;
        }
    }

    void Start()
    {
        CreateBinding();
        dataContext = BindingUtility.FindDataContext(transform);
        if (dataContext == null)
        {
            Debug.LogError("Failed to find DataContext");
        }
        else
        {
            dataContext.AddBinding(binding);
        }
    }

    void OnDestroy()
    {
        // The listener added in CreateBinding is removed here, so the scroll rect does not call
        // back into a destroyed binder.
        target.SelectedValueChange.RemoveListener(HandleEditEnd);
        if (dataContext != null)
        {
            dataContext.RemoveBinding(binding);
        }
    }

    /// <summary>
    /// 创建绑定
    /// </summary>
    private void CreateBinding()
    {
        // When no scroll rect was assigned in the inspector, the one on this object is used.
        if (target == null)
        {
            target = GetComponent<MiddleSelectedScrollRect>();
        }
        target.SelectedValueChange.AddListener(HandleEditEnd);

        binding = new Binding(sourcePath, this, "ChildIndex");
    }


    void HandleEditEnd(int value)
    {
        binding.UpdateSource();
    }
}
