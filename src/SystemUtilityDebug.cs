/*
 * A debug IMGUI window where a tester can type text, copy it to the system clipboard, and paste
 * the clipboard back into the field through SystemUtility.
 */
using Gravity.Platform;
using UnityEngine;

public class SystemUtilityDebug : MonoBehaviour
{
    public int windowID;
    public string content;
    public Rect windowRect = new Rect(10, 10, 500, 500);
    
    void OnGUI()
    {
        GUILayout.Window(windowID, windowRect, DebugWindow, "System Utility Debug");
    }

    private void DebugWindow(int id)
    {
        GUILayout.BeginHorizontal();
        {
            GUILayout.Label("Content", GUILayout.Width(100));
            // The field keeps its text across frames only because it is stored back into content.
            content = GUILayout.TextField(content);
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        {
            GUILayout.Label("Clipboard", GUILayout.Width(100));
            if (GUILayout.Button("Copy"))
            {
                SystemUtility.Instance.SetClipboard(content);
            }
            if (GUILayout.Button("Paste"))
            {
                // The pasted text arrives through the callback, on Android only after the Java
                // side replies, and appears on a later GUI pass.
                SystemUtility.Instance.GetClipboard(x =>
                {
                    content = x;
                });
            }
        }
        GUILayout.EndHorizontal();

        GUI.DragWindow();
    }
}
