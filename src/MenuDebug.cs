/*
 * Draws a draggable IMGUI debug window that drives ScreenManagerEx by hand. Each frame OnGUI hands
 * the window to DebugWindow, which builds one row of buttons per panel and per screen state,
 * reading the name lists live from ScreenManagerEx.Instance. Buttons toggle panels, change state,
 * push or pop the state stack, and save or load state mementos. Saved mementos live only in this
 * component's list, so they are lost when it is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuDebug : MonoBehaviour
{
    public int windowID;
    public Rect windowRect = new Rect(10f, 10f, 500f, 500f);
    /// <summary>
    /// Mementos saved with the Save button, in save order. Load buttons are numbered by their
    /// position here.
    /// </summary>
    List<ScreenManagerEx.StateMemento> stateMementoList;

    private void Awake()
    {
        stateMementoList = new List<ScreenManagerEx.StateMemento>();
    }

    void OnGUI()
    {
        // Storing the returned Rect keeps the position the user dragged the window to. Without it
        // the window snaps back every frame.
        windowRect = GUILayout.Window(windowID, windowRect, DebugWindow, "Menu Debug");
    }

    /// <summary>
    /// Rebuilt on every GUI event. A button returns true only on the event where it was clicked, so
    /// each action runs once per click.
    /// </summary>
    private void DebugWindow(int id)
    {
        GUILayout.BeginHorizontal ();
        GUILayout.Label ("Toggle Panel");
        GUILayout.EndHorizontal ();
        GUILayout.BeginHorizontal ();
        foreach (var it in ScreenManagerEx.Instance.panels) {
            if (GUILayout.Button(it.name)) {
                ScreenManagerEx.Instance.TogglePanel (it.name);
            }
        }
        GUILayout.EndHorizontal ();

        GUILayout.BeginHorizontal ();
        GUILayout.Label ("Change State");
        GUILayout.EndHorizontal ();
        GUILayout.BeginHorizontal ();
        foreach (var it in ScreenManagerEx.Instance.screenStates) {
            if (GUILayout.Button(it.name)) {
                ScreenManagerEx.Instance.ChangeState (it.name);
            }
        }
        GUILayout.EndHorizontal ();

        GUILayout.BeginHorizontal ();
        GUILayout.Label ("State Stack");
        GUILayout.Label (string.Format("Count = {0}", ScreenManagerEx.Instance.StateStackCount));
        GUILayout.EndHorizontal ();
        GUILayout.BeginHorizontal ();
        // Adds one Push button per screen state. Pop sits after them in the same row.
        foreach (var it in ScreenManagerEx.Instance.screenStates) {
            var text = string.Format ("Push {0}", it.name);
            if (GUILayout.Button(text)) {
                ScreenManagerEx.Instance.PushState (it.name);
            }
        }
        if (GUILayout.Button("Pop")) {
            ScreenManagerEx.Instance.PopState ();
        }
        GUILayout.EndHorizontal ();

        GUILayout.BeginHorizontal ();
        GUILayout.Label ("State Memento");
        GUILayout.Label (string.Format("Count = {0}", stateMementoList.Count));
        GUILayout.EndHorizontal ();
        GUILayout.BeginHorizontal ();
        int i = 0;
        // i runs 0, 1, 2… in list order. With three saved mementos the buttons read Load 0, Load 1
        // and Load 2.
        foreach (var it in stateMementoList) {
            var text = string.Format("Load {0}", i++);
            if (GUILayout.Button(text)) {
                ScreenManagerEx.Instance.SetStateStackMemento (it);
            }
        }
        if (GUILayout.Button("Save")) {
            var m = ScreenManagerEx.Instance.GetStateMemento ();
            stateMementoList.Add (m);
        }
        if (GUILayout.Button("Clear")) {
            // Drops only the locally kept mementos. The manager's current state stack is
            // unchanged.
            stateMementoList.Clear ();
        }
        GUILayout.EndHorizontal ();

        // Called last with no rect, so any part of the window not taken by a control can start a
        // drag.
        GUI.DragWindow ();
    }

}
