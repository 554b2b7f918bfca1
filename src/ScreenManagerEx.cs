/*
 * Shows panels and screen states by their GameObject names. Panels are switched on and off one at
 * a time, while screen states form a stack of which only the top GameObject is active. Each stack
 * change first deactivates the old top through SetTopActive, then edits the stack, then activates
 * the new top. A memento copies the stack so it can be put back later.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Works by name. Panels are shown and hidden on their own; screen states are on a stack of which
/// only the top one is shown.
/// </summary>
public class ScreenManagerEx : MonoBehaviour
{
    /// <summary>
    /// A copy of the state stack, to be put back later.
    /// </summary>
    public class StateMemento
    {
        public List<string> stateStack;
    }

    public static ScreenManagerEx Instance { get; private set; }

    public List<GameObject> panels = new List<GameObject>();
    public List<GameObject> screenStates = new List<GameObject>();

    private List<string> stateStack = new List<string>();

    public int StateStackCount
    {
        get { return stateStack.Count; }
    }

    void Awake()
    {
        Instance = this;
    }

    public void OpenPanel(string name)
    {
        // The name must match a panel in the list; otherwise Find gives null and this call throws.
        panels.Find(x => x.name == name).SetActive(true);
    }

    public void ClosePanel(string name)
    {
        panels.Find(x => x.name == name).SetActive(false);
    }

    public void TogglePanel(string name)
    {
        GameObject panel = panels.Find(x => x.name == name);
        panel.SetActive(!panel.activeSelf);
    }

    /// <summary>
    /// Only the old top is deactivated, because the states below it were already hidden when they
    /// were pushed over.
    /// </summary>
    public void ChangeState(string name)
    {
        SetTopActive(false);
        stateStack.Clear();
        stateStack.Add(name);
        SetTopActive(true);
    }

    public void PushState(string name)
    {
        SetTopActive(false);
        stateStack.Add(name);
        SetTopActive(true);
    }

    /// <summary>
    /// An empty stack is left as it is; popping the last state leaves no state active.
    /// </summary>
    public void PopState()
    {
        if (stateStack.Count == 0)
        {
            return;
        }
        SetTopActive(false);
        stateStack.RemoveAt(stateStack.Count - 1);
        SetTopActive(true);
    }

    public StateMemento GetStateMemento()
    {
        // The list is copied so later pushes and pops do not change the saved memento.
        return new StateMemento { stateStack = new List<string>(stateStack) };
    }

    public void SetStateStackMemento(StateMemento memento)
    {
        SetTopActive(false);
        // The memento's list is copied again, so the same memento can be restored more than once.
        stateStack = new List<string>(memento.stateStack);
        SetTopActive(true);
    }

    private void SetTopActive(bool active)
    {
        if (stateStack.Count > 0)
        {
            string name = stateStack[stateStack.Count - 1];
            screenStates.Find(x => x.name == name).SetActive(active);
        }
    }
}
