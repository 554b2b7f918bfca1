/*
 * Gives a composite state named children and one active child, and routes every child switch
 * through the machine's Change with the children table and a reference to the active child. Init
 * must run before the state is entered. SetEnterPath may leave a path that the next OnEnter uses
 * once.
 */
using System.Collections.Generic;

/// <summary>
/// A state with child states of its own. Entering it enters its initial child, or the child that
/// a "Parent::Child" change names; Update runs the current child and leaving it exits that child.
/// </summary>
public abstract class CompositeState<T> : State<T>, HierarchicalStateMachine.IComposite
{
    private Dictionary<string, IState> children = new Dictionary<string, IState>();
    private IState current;
    private string initialStateName;
    private string[] enterPath;
    private int enterIndex;

    protected CompositeState(T owner, HierarchicalStateMachine hsm)
        : base(owner, hsm)
    {
    }

    IState HierarchicalStateMachine.IComposite.Current
    {
        get { return current; }
    }

    protected void Init(List<IState> states, string initialStateName)
    {
        foreach (var state in states)
        {
            // Dictionary.Add throws on a repeated name, so sibling names must be unique.
            children.Add(state.Name, state);
            var child = state as State<T>;
            if (child != null)
            {
                // Only State<T> children get this parent link; other IState children are stored
                // without one.
                child.parent = this;
            }
        }
        this.initialStateName = initialStateName;
    }

    public override void OnEnter()
    {
        string[] path = enterPath;
        int index = enterIndex;
        // Cleared at once so that a later plain entry starts from the initial child again.
        enterPath = null;
        // With no path, or a path already used up at this depth (index 2 of {"A","B"}), entry
        // falls back to the initial child.
        if (path == null || index >= path.Length)
        {
            path = new[] { initialStateName };
            index = 0;
        }
        hsm.Change(children, ref current, path, index, string.Join("::", path));
    }

    public override void Update()
    {
        if (current != null)
        {
            current.Update();
        }
    }

    public override void OnExit()
    {
        if (current != null)
        {
            current.OnExit();
            current = null;
        }
    }

    void HierarchicalStateMachine.IComposite.ChangeChild(string[] path, int index, string name)
    {
        hsm.Change(children, ref current, path, index, name);
    }

    void HierarchicalStateMachine.IComposite.SetEnterPath(string[] path, int index)
    {
        enterPath = path;
        enterIndex = index;
    }
}
