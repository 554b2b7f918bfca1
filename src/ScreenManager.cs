using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One per scene. Menus are entered by name on a stack and only the top one is shown: entering a
/// menu activates its GameObject and runs the enter handlers registered for its name, leaving it
/// deactivates it and runs the exit handlers. Message boxes are opened as panels by GameObject.
/// </summary>
public class ScreenManager : MonoBehaviour
{
    public static ScreenManager Instance { get; private set; }

    /// <summary>
    /// The bottom menu of the stack, entered in Awake. May be empty when another object changes
    /// the state itself (the start scene).
    /// </summary>
    public string startState;

    /// <summary>
    /// Menus and panels, found by their GameObject name. A menu name without a GameObject is a
    /// plain state.
    /// </summary>
    public List<GameObject> panels = new List<GameObject>();

    private List<string> menuStack = new List<string>();
    private Dictionary<string, Action> enterEvents = new Dictionary<string, Action>();
    private Dictionary<string, Action> exitEvents = new Dictionary<string, Action>();

    void Awake()
    {
        Instance = this;
        if (!string.IsNullOrEmpty(startState))
        {
            ChangeState(startState);
        }
    }

    void Start()
    {
        StartCoroutine(EnterSavedMenus());
    }

    /// <summary>
    /// A finished level leaves in GlobalManager.panelNames the menus to come back to (e.g.
    /// MainMenuPanel, LevelNodePanel). They are entered one frame after the scene starts, when
    /// every view model has registered its handlers; the current menu is not entered twice.
    /// </summary>
    private IEnumerator EnterSavedMenus()
    {
        yield return null;
        // Found, not created: in the start scene GlobalManager must not exist yet.
        GlobalManager global = FindObjectOfType<GlobalManager>();
        if (!global || global.panelNames == null)
        {
            yield break;
        }
        foreach (var name in global.panelNames)
        {
            if (name != GetCurrentMenuName())
            {
                EnterMenu(name);
            }
        }
        global.panelNames.Clear();
    }

    public GameObject GetPanel(string name)
    {
        return panels.Find(x => x.name == name);
    }

    public void OpenPanel(GameObject panel)
    {
        panel.SetActive(true);
    }

    public void ClosePanel(GameObject panel)
    {
        panel.SetActive(false);
    }

    /// <summary>
    /// Leaves the current menu and replaces the whole stack with the given one.
    /// </summary>
    public void ChangeState(string name)
    {
        if (menuStack.Count > 0)
        {
            LeaveMenu(GetCurrentMenuName());
        }
        menuStack.Clear();
        menuStack.Add(name);
        ShowMenu(name);
    }

    public void EnterMenu(string name)
    {
        if (menuStack.Count > 0)
        {
            LeaveMenu(GetCurrentMenuName());
        }
        menuStack.Add(name);
        ShowMenu(name);
    }

    /// <summary>
    /// Leaves the top menu and enters the one below it again.
    /// </summary>
    public void ExitCurrentMenu()
    {
        string top = GetCurrentMenuName();
        menuStack.RemoveAt(menuStack.Count - 1);
        LeaveMenu(top);
        if (menuStack.Count > 0)
        {
            ShowMenu(GetCurrentMenuName());
        }
    }

    public string GetCurrentMenuName()
    {
        return menuStack.Count > 0 ? menuStack[menuStack.Count - 1] : null;
    }

    public void RegisterStateEvent(string state, Action enter, Action exit = null)
    {
        Action a;
        enterEvents.TryGetValue(state, out a);
        enterEvents[state] = a + enter;
        exitEvents.TryGetValue(state, out a);
        exitEvents[state] = a + exit;
    }

    public void UnregisterStateEvent(string state, Action enter, Action exit)
    {
        Action a;
        if (enterEvents.TryGetValue(state, out a))
        {
            enterEvents[state] = a - enter;
        }
        if (exitEvents.TryGetValue(state, out a))
        {
            exitEvents[state] = a - exit;
        }
    }

    private void ShowMenu(string name)
    {
        GameObject menu = GetPanel(name);
        if (menu)
        {
            menu.SetActive(true);
        }
        Action enter;
        if (enterEvents.TryGetValue(name, out enter) && enter != null)
        {
            enter();
        }
    }

    private void LeaveMenu(string name)
    {
        GameObject menu = GetPanel(name);
        if (menu)
        {
            menu.SetActive(false);
        }
        Action exit;
        if (exitEvents.TryGetValue(name, out exit) && exit != null)
        {
            exit();
        }
    }
}
