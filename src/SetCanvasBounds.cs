/*
 * Converts a rectangle in screen pixels to normalized anchors and applies them to every panel, so
 * each panel spans that part of the screen. GetSafeArea returns the full screen.
 */
using UnityEngine;

public class SetCanvasBounds : MonoBehaviour {
    public RectTransform[] panels;  // Reference to the panel that the safe area is applied to

    Rect lastSafeArea = new Rect(0, 0, 0, 0);


    Rect GetSafeArea()
    {

        float xPos = 0;

        float yPos = 0;

        float w = Screen.width;

        float h = Screen.height;

        return new Rect(xPos, yPos, w, h);
    }

    void Start () {
	}

    /// <summary>
    /// Example: area (0,100,1080,1820) on a 1080x1920 screen gives anchors from (0, 0.052) to (1,
    /// 1).
    /// </summary>
    void ApplySafeArea(Rect area)
    {
        Vector2 anchorMin = area.position;

        Vector2 anchorMax = area.position + area.size;

        anchorMin.x /= Screen.width;

        anchorMin.y /= Screen.height;

        anchorMax.x /= Screen.width;

        anchorMax.y /= Screen.height;
        foreach (RectTransform panel in panels)
        {

            panel.anchorMin = anchorMin;

            panel.anchorMax = anchorMax;
        }
        lastSafeArea = area;

    }
}
