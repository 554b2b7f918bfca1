using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a set of IState by name for its owner, which calls Update every frame. ChangeState is
/// synchronous: the old state's OnStateChange and OnExit and the new state's OnEnter all run before
/// it returns. "Parent::Child" names a child of a CompositeState; changing between children of the
/// current parent leaves the parent entered. Changing to the state already current exits and
/// re-enters it, forced or not: MainCharacter moves block after block by re-entering MoveState.
/// </summary>
public class HierarchicalStateMachine
{
    internal interface IComposite
    {
        IState Current { get; }
        void ChangeChild(string[] path, int index, string name);
        void SetEnterPath(string[] path, int index);
    }

    private bool enableDebug;
    private GameObject context;
    private Dictionary<string, IState> states = new Dictionary<string, IState>();
    private IState current;

    public HierarchicalStateMachine(bool enableDebug, GameObject context)
    {
        this.enableDebug = enableDebug;
        this.context = context;
    }

    /// <summary>
    /// The full name of the innermost current state, e.g. "Parent::Child".
    /// </summary>
    public string CurrentStateName
    {
        get
        {
            IState state = current;
            while (state is IComposite && ((IComposite)state).Current != null)
            {
                state = ((IComposite)state).Current;
            }
            return state == null ? null : state.HierachicalName;
        }
    }

    public void Init(List<IState> states, string initialStateName)
    {
        foreach (var state in states)
        {
            this.states.Add(state.Name, state);
        }
        ChangeState(initialStateName, true);
    }

    public void Update()
    {
        if (current != null)
        {
            current.Update();
        }
    }

    public void ChangeState(string name, bool forceChange = false)
    {
        Change(states, ref current, name.Split(new[] { "::" }, StringSplitOptions.None), 0, name);
    }

    public void ForceChangeState(string name)
    {
        ChangeState(name, true);
    }

    /// <summary>
    /// True when the current state, or one of the composites it is inside, has one of the names.
    /// </summary>
    public bool In(params string[] names)
    {
        for (IState state = current; state != null; state = state is IComposite ? ((IComposite)state).Current : null)
        {
            if (Array.IndexOf(names, state.Name) >= 0)
            {
                return true;
            }
        }
        return false;
    }

    // Changes current among the states of one level to path[index], going one level deeper
    // instead while path[index] is the current composite and the path goes on.
    internal void Change(Dictionary<string, IState> states, ref IState current, string[] path, int index, string name)
    {
        IState next = states[path[index]];
        var composite = next as IComposite;
        if (next == current && composite != null && index + 1 < path.Length)
        {
            composite.ChangeChild(path, index + 1, name);
            return;
        }

        if (enableDebug)
        {
            Debug.Log(string.Format("{0} -> {1}", current == null ? "(none)" : current.HierachicalName, name), context);
        }
        if (current != null)
        {
            current.OnStateChange(name);
            current.OnExit();
        }
        current = next;
        if (composite != null)
        {
            composite.SetEnterPath(path, index + 1);
        }
        next.OnEnter();
    }
}
