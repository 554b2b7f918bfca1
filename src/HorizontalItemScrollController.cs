/*
 * Scrolls a horizontal snap list to a given child. ForceUpdateScrollPosition rejects negative
 * indices, indices past the child count and empty content, then passes the index to the snap
 * component.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class HorizontalItemScrollController : MonoBehaviour 
{
    public HorizontalScrollSnap scrollSnap;

    public UnityEngine.UI.ScrollRect scrollRect;

    private Rect panelRect;

    public float duration = 0.2f;
    private Vector2 targetPosition;
    private Vector2 startPosition;
    private Timer timer;
    private bool needScroll;

	// Use this for initialization
	void Start ()
    {
        // Builds a non-repeating timer from duration and caches the viewport rect only when a
        // scroll rect is assigned.
        timer = new Timer(duration, false);
        if (scrollRect != null)
        {
            panelRect = scrollRect.viewport.rect;
        }
    }
	
	// Update is called once per frame
	void LateUpdate ()
    {
    }

    public void ForceUpdateScrollPosition(int childIndex)
    {
        if (childIndex < 0 || childIndex > scrollRect.content.childCount)
        {
            return;
        }
        if(scrollRect.content.childCount <= 0)
        {
            return;
        }
        scrollSnap.GoToScreen(childIndex);
    }

}
