/*
 * Connects an animation event callback component to commands supplied by data binding. At Start it
 * points the callback's three events at private handlers. It also builds a binding for each
 * non-empty source path, which writes into the matching write-only command property. These
 * bindings are registered with the nearest data context and removed again on destroy. When an
 * animation event fires, its handler runs the command only if one has been bound and it reports
 * that it can execute.
 */
using System.Collections.Generic;
using Gravity.DataBinding;
using UnityEngine;

public class AnimatorCallBackBinder : MonoBehaviour
{
    public string startEventSourcePath;
    public string processEventSourcePath;
    public string endEventSourcePath;

    /// <summary>
    /// May be set in the inspector; when left empty, CreateBinding takes a component implementing
    /// the interface from this GameObject.
    /// </summary>
    [SerializeField]
    private IAnimationEventCallback animatorCallBack;
    private IDataContext dataContext;
    private List<IBinding> bindings;
    private ICommand startEventCommand;
    private ICommand processEventCommand;
    private ICommand endEventCommand;

    /// <summary>
    /// Write-only targets that bindings reach by the property name strings used in CreateBinding,
    /// so renaming a property breaks its binding.
    /// </summary>
    public ICommand StartEventCommand
    {
        set { startEventCommand = value; }
    }

    public ICommand ProcessEventCommand
    {
        set { processEventCommand = value; }
    }

    public ICommand EndEventCommand
    {
        set { endEventCommand = value; }
    }

    void Start()
    {
        // Bindings are built before the context lookup, so the handlers are hooked even when no
        // data context exists; the commands then stay null and the handlers do nothing.
        CreateBinding();
        dataContext = BindingUtility.FindDataContext(transform);
        if (dataContext == null)
        {
            Debug.LogError("Failed to find data context");
        }
        else
        {
            dataContext.AddBinding(bindings);
        }
    }

    void OnDestroy()
    {
        if (dataContext != null)
        {
            dataContext.RemoveBinding(bindings);
        }
    }

    private void CreateBinding()
    {
        if (animatorCallBack == null) animatorCallBack = GetComponent<IAnimationEventCallback>();
        bindings = new List<IBinding>();

        // Plain assignment replaces whatever handler the callback held before.
        animatorCallBack.StartEvent = StartEventAction;
        animatorCallBack.ProcessEvent = ProcessEventAction;
        animatorCallBack.EndEvent = EndEventAction;

        // An empty path leaves that command unbound, so the matching handler stays a no-op.
        if (!string.IsNullOrEmpty(startEventSourcePath))
        {
            bindings.Add(new Binding(startEventSourcePath, this, "StartEventCommand"));
        }

        if (!string.IsNullOrEmpty(processEventSourcePath))
        {
            bindings.Add(new Binding(processEventSourcePath, this, "ProcessEventCommand"));
        }

        if (!string.IsNullOrEmpty(endEventSourcePath))
        {
            bindings.Add(new Binding(endEventSourcePath, this, "EndEventCommand"));
        }
    }

    private void StartEventAction()
    {
        // A missing binding leaves the command null, and CanExecute lets the command refuse to
        // run.
        if (startEventCommand != null && startEventCommand.CanExecute())
        {
            startEventCommand.Execute();
        }
    }

    private void ProcessEventAction()
    {
        if (processEventCommand != null && processEventCommand.CanExecute())
        {
            processEventCommand.Execute();
        }
    }

    private void EndEventAction()
    {
        if (endEventCommand != null && endEventCommand.CanExecute())
        {
            endEventCommand.Execute();
        }
    }
}
