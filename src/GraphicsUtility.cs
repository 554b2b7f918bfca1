/*
 * Converts world positions into canvas coordinates measured from the canvas's bottom-left corner,
 * or into 0–1 fractions of the canvas size.
 */
using UnityEngine;

public static class GraphicsUtility
{
	static public Vector2 GetScreenPosition(Canvas canvas, Vector3 position)
	{
		RectTransform canvasRT = canvas.GetComponent<RectTransform>();
		Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, position);
		Vector2 uiPosition;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRT, screenPosition, canvas.worldCamera, out uiPosition);

		// The local point is relative to the canvas pivot. Adding half the size moves the origin
		// to the corner, so (0,0) on a 1920×1080 canvas becomes (960,540).
		var point = uiPosition + canvasRT.sizeDelta / 2;
		return point;
	}

	static public Vector2 GetViewportPosition(Canvas canvas, Vector3 position)
	{
		var pos = GetScreenPosition(canvas, position);
		RectTransform canvasRT = canvas.GetComponent<RectTransform>();

		// Dividing by the size normalizes the point: (960,540) on 1920×1080 gives (0.5,0.5).
		Vector2 p = new Vector2(pos.x/canvasRT.sizeDelta.x, pos.y/canvasRT.sizeDelta.y);
		return p;
	}
}
