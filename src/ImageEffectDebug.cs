/*
 * Draws a draggable IMGUI window with buttons that play the ripple effect at its default spot or
 * at a random 0–1 position, or stop it.
 */
using UnityEngine;

public class ImageEffectDebug : MonoBehaviour
{
    public int windowID;
    public Rect windowRect = new Rect(10, 10, 500, 100);

    void OnGUI()
    {
        // GUILayout.Window returns the moved rectangle; storing it keeps the window where the user
        // dragged it.
        windowRect = GUILayout.Window(windowID, windowRect, DebugWindow, "ImageEffect Debug");
    }

    void DebugWindow(int id)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("RippleEffect");
        if (GUILayout.Button("Play"))
        {
            RippleEffect.Instance.Play();
        }

        if (GUILayout.Button("Play Random"))
        {
            var pos = new Vector2(Random.value, Random.value);
            RippleEffect.Instance.Play(pos);
        }

        if (GUILayout.Button("Stop"))
        {
            RippleEffect.Instance.Stop();
        }
        GUILayout.EndHorizontal();

        // Called last so the buttons above still receive their clicks, while the rest of the
        // window acts as a drag handle.
        GUI.DragWindow();
    }
}
