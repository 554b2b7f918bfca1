/*
 * Animates a ScrollRect vertically toward a chosen child of its content and raises ScrollChangeEnd
 * when the motion finishes or none is needed. ForceUpdateScrollPosition computes the target
 * normalized position and restarts the timer, then LateUpdate eases toward it each frame until the
 * timer ends. OnEnable resets the view to normalized (1, 1), the top of the content.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryItemScrollController : MonoBehaviour {

    // Using your own callback, don't depend the unity event callback.
    internal event System.Action ScrollChangeEnd;

    public ScrollRect scrollRect;
    public float duration = 2f; // Scroll time
    
    private Rect panelRect;
    private Vector2 targetPosition;
    private Vector2 startPosition;

    private Timer timer;
    private bool needScroll = false;

    void Start ()
    {
        timer = new Timer (duration);
        // The viewport rect is read once here, so later resizing is not reflected in the offset
        // calculation.
        if (scrollRect != null)
            panelRect = scrollRect.GetComponent<RectTransform> ().rect;
    }
    
    void OnEnable ()
    {
        scrollRect.normalizedPosition = Vector2.one;
    }
    //using latupdate to avoid the position is not calculated properly.
    void LateUpdate ()
    {
        if (!needScroll)
        {
            return;
        }

        timer.Update();
        if (timer.IsEnd) {
            needScroll = false;
            
            if (ScrollChangeEnd!=null)
            {
                ScrollChangeEnd ();
            }
        }

        // Each step lerps from the current position rather than startPosition, so every frame
        // closes a growing fraction of the remaining gap; on the frame the timer ends,
        // ScrollChangeEnd fires before this last step.
        scrollRect.normalizedPosition = Vector2.Lerp (scrollRect.normalizedPosition, targetPosition, timer.NormalizedTime);

    }

    public void ForceUpdateScrollPosition (int childIndex)
    {
        if (childIndex < 0 || childIndex >= scrollRect.content.childCount)
            return;
        

        if (scrollRect.content.childCount <= 0)
            return;
        // scrollOffsetY is how far the content can scroll. Example: content 1000 high in a 400
        // panel gives 600, and a child at y = -300 maps to 1 + (-300 / 600) = 0.5; a child above
        // the offset maps to 1, and the result is clamped to 0..1.
        float scrollOffsetY = scrollRect.content.rect.height - panelRect.height;
        RectTransform latAchieveTextRect = scrollRect.content.GetChild (childIndex) as RectTransform;
        float pageNormalizedValue = 0f;
        if (latAchieveTextRect.anchoredPosition.y > scrollOffsetY)
        {
            pageNormalizedValue = 1f;
        }
        else
        {
            pageNormalizedValue =  1f + latAchieveTextRect.anchoredPosition.y / scrollOffsetY;
        }
        targetPosition = new Vector2 (0,Mathf.Clamp01(pageNormalizedValue));
        
        startPosition = scrollRect.normalizedPosition;
        timer.Reset ();
        // When the target already matches within float tolerance, no animation runs and
        // ScrollChangeEnd fires at once.
        needScroll = !Mathf.Approximately(targetPosition.y ,startPosition.y);
        if (!needScroll && ScrollChangeEnd !=null)
        {
            ScrollChangeEnd ();
        }
    }

}
