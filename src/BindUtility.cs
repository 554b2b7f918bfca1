/*
 * Wraps binding-source registration with guards. A null source or a missing manager is ignored,
 * and AddSource keeps whichever source was registered first under a name.
 */
using UnityEngine;

using Gravity.DataBinding;

public class BindUtility
{
    public static void AddSource(object source, string name)
    {
        if (source == null)
        {
            return;
        }

        var bindingManager = BindingManager.Instance;
        if(bindingManager != null)
        {
            if(bindingManager.GetSource(name) != null)
            {
                return;
            }

            bindingManager.AddSource(source, name);
        }
    }

    public static void RemoveSource(object source)
    {
        if (source == null)
        {
            return;
        }
        var bindingManager = BindingManager.Instance;
        if (bindingManager != null)
        {
            bindingManager.RemoveSource(source);
        }
    }
}
