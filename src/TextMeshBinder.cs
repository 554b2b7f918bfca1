/*
 * Shows a value bound from the nearest data context on the TextMesh of the same GameObject. The
 * single binding targets the write-only Text property. It is registered in Start and removed in
 * OnDestroy only if a context was found.
 */
using UnityEngine;
using System.Collections.Generic;
using Gravity.DataBinding;

[RequireComponent(typeof(TextMesh))]
public class TextMeshBinder : MonoBehaviour
{
    public string sourcePath;

    private TextMesh target;

    private List<IBinding> bindingList;


    private IDataContext dataContext;

    public object Text
    {
        set { SetText(value); }
    }

    void Start()
    {
        CreateBinding();

        dataContext = BindingUtility.FindDataContext(transform);

        if (dataContext == null)
        {

            Debug.LogError("Failed to find DataContext", gameObject);
            return;
        }

        dataContext.AddBinding(bindingList);
    }

    /// <summary>
    /// Null clears the text, and any other value is shown through ToString, so numbers or enums
    /// need no conversion in the source.
    /// </summary>
    void SetText(object value)
    {
        if (value == null)
        {
            target.text = null;
        }
        else
        {
            target.text = value.ToString();
        }
    }

    void OnDestroy()
    {
        if (null != dataContext)
        {
            dataContext.RemoveBinding(bindingList);
        }
    }

    void CreateBinding()
    {
        target = GetComponent<TextMesh>();
        bindingList = new List<IBinding>();

        // bindings
        Binding textBinding = new Binding(sourcePath, this, "Text");
        bindingList.Add(textBinding);
    }
}
