/// <summary>
/// Base of the states of a HierarchicalStateMachine. Name is the class name, which is how states
/// are looked up.
/// </summary>
public abstract class State<T> : IState
{
    protected T owner;
    protected HierarchicalStateMachine hsm;

    internal IState parent;

    protected State(T owner, HierarchicalStateMachine hsm)
    {
        this.owner = owner;
        this.hsm = hsm;
    }

    public string Name
    {
        get { return GetType().Name; }
    }

    public string HierachicalName
    {
        get { return parent == null ? Name : parent.HierachicalName + "::" + Name; }
    }

    public virtual void OnEnter()
    {
    }

    public virtual void OnExit()
    {
    }

    public virtual void OnStateChange(string newState)
    {
    }

    public virtual void Update()
    {
    }

    public virtual void FixedUpdate()
    {
    }
}
