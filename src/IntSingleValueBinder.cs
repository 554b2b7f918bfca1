/*
 * Shows exactly one of the target objects, chosen by an int that a data binding writes into
 * IntValue. Start creates the binding from sourcePath to that property and registers it with the
 * data context found from this transform; OnDestroy unregisters it. For an index outside the
 * array, ignoreOutOfRange chooses between hiding every target and logging an error while leaving
 * them as they were.
 */
using UnityEngine;
using Gravity.DataBinding;

public class IntSingleValueBinder : MonoBehaviour
{
    public string sourcePath;
    public GameObject[] targets;
    public bool ignoreOutOfRange;

    IBinding binding;
    IDataContext dataContext;

    public int IntValue
    {
        set
        {
            // With three targets, -1 and 3 are out of range, while 1 hides targets 0 and 2 and
            // shows target 1.
            if (value < 0 || value >= targets.Length)
            {
                if (ignoreOutOfRange)
                {
                    for (int i = 0; i < targets.Length; i++)
                    {
                        if (targets[i] != null)
                        {
                            targets[i].SetActive(false);
                        }
                    }
                }
                else
                {
                    Debug.LogError("value out of range " + value, this);
                }
                return;   
            }


            // Everything is hidden first, so the previously shown target switches off; null slots
            // are skipped.
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i] != null)
                {
                    targets[i].SetActive(false);
                }
            }
            if (targets[value] != null)
            {
                targets[value].SetActive(true);
            }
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

    /// <summary>
    /// Unregisters so the data context stops writing into a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        if (dataContext != null)
        {
            dataContext.RemoveBinding(binding);
        }
    }

    void CreateBinding()
    {
        // The target property is named by a string, so renaming IntValue breaks the binding
        // without any compile error.
        binding = new Binding(sourcePath, this, "IntValue");
    }

}
