/*
 * Debug panel for the book. It shows both BookController render textures in RawImages and draws a
 * draggable IMGUI window whose buttons call Previous, Next, or alternate between the two.
 */
using UnityEngine;
using UnityEngine.UI;

public class BookControllerDebug : MonoBehaviour
{
    public RawImage imageA;
    public RawImage imageB;

    public Rect windowRect = new Rect(10, 10, 300, 100);
    public int windowID;

    private bool flag;

    /// <summary>
    /// Textures are read in Start, after scene Awake calls such as the one that creates them;
    /// unassigned images are skipped.
    /// </summary>
    private void Start()
    {
        if (this.imageA != null)
        {
            this.imageA.texture = BookController.Instance.renderTextureA;
            this.imageA.SetNativeSize();
        }

        if (this.imageB != null)
        {
            this.imageB.texture = BookController.Instance.renderTextureB;
            this.imageB.SetNativeSize();
        }
    }

    void OnGUI()
    {
        // GUILayout.Window returns the dragged rect, which is stored so the window keeps its new
        // position next frame.
        this.windowRect = GUILayout.Window(this.windowID, this.windowRect, this.DebugWindow, "BookController Debug");
    }

    void DebugWindow(int id)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Command");
        if (GUILayout.Button("Previous Page"))
        {
            this.PreviousPage();
        }

        if (GUILayout.Button("Next Page"))
        {
            this.NextPage();
        }

        // The first press turns forward, the next backward, and so on; flag flips even when the
        // controller ignores the call mid-turn.
        if (GUILayout.Button("PingPong Page"))
        {
            if (this.flag)
                this.PreviousPage();
            else
                this.NextPage();

            this.flag = !this.flag;
        }

        GUILayout.EndHorizontal();
        GUI.DragWindow();
    }

    private void NextPage()
    {
        BookController.Instance.Next();
    }

    private void PreviousPage()
    {
        BookController.Instance.Previous();
    }
}
