/*
 * Draws a draggable debug window that shows the current language and has one button per Language
 * name; pressing a button sets Localization.Instance.Language, which runs the full language
 * change.
 */
using UnityEngine;

public class LocalizationDebug : MonoBehaviour {
    public int windowID;
    public Rect windowRect = new Rect(10, 10, 500, 100);

    void OnGUI() {
        // The returned rect is stored back so drags persist between frames.
        this.windowRect = GUILayout.Window(this.windowID, this.windowRect,
                                           DebugWindow, "Localization Debug");
    }

    void DebugWindow(int id)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Current Language");
        GUILayout.Label(Localization.Instance.Language.ToString());
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        string[] lanNames = System.Enum.GetNames(typeof(Language));
        foreach (var lanName in lanNames) {
            if (GUILayout.Button(lanName)) {
                var lan = (Language)System.Enum.Parse(typeof(Language), lanName);
                Localization.Instance.Language = lan;
            }
        }
        GUILayout.EndHorizontal();
        // Called last with no area given, so the whole window acts as a drag handle.
        GUI.DragWindow();
    }
}
