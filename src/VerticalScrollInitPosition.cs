/*
 * Scrolls a vertical ScrollRect once so that the content child for the selected level comes into
 * view. Start applies the serialized normalizedPosition and caches the panel rect. LateUpdate
 * waits until the content has children, positions the scroll once, and sets init so it never runs
 * again. ForceUpdateScrollPosition repeats the same calculation on demand, but only after that
 * first positioning. The panel height comes from the rect cached in Start, so it is not refreshed
 * if the panel resizes.
 */
using UnityEngine;
using UnityEngine.UI;

public class VerticalScrollInitPosition : MonoBehaviour {

    [SerializeField]
    private Vector2 normalPosition = Vector2.zero;

    public int rowChildCount = 3;

    public AnimationCurve lerpCurve;

    private ScrollRect scrollRect;

    private Vector2 startLocalPosition;

    private Vector2 targetPosition;

    private Rect panelRect;

    private bool init;

    // Use this for initialization
    private void Start () {
        if (scrollRect == null) {
            scrollRect = GetComponent<ScrollRect> ();
            panelRect = scrollRect.GetComponent<RectTransform> ().rect;
        }
        scrollRect.normalizedPosition = normalPosition;

        startLocalPosition = scrollRect.normalizedPosition;
    }

    private void LateUpdate () {
        if (init) {
            return;
        }

        if (scrollRect.content.childCount <= 0) {
            return;
        }

        // Resetting to the bottom and forcing a canvas update makes the content size and child
        // positions current before they are read.
        scrollRect.verticalNormalizedPosition = 0f;
        Canvas.ForceUpdateCanvases ();

        var gm = GameStateManager.Instance;

        // LevelName is 1-based, so level 1 maps to child 0; it must lie between 1 and the
        // content's child count.
        int index = gm.SelectedPageItem.FxPlayNodeItem.LevelName - 1;
        // The scrollable distance is the content height minus the visible panel height.
        var maxHeight = scrollRect.content.rect.height - panelRect.height;
        var contentChild = scrollRect.content.GetChild (index) as RectTransform;

        float height = 0f;

        // Children with an index below rowChildCount, or with a y above maxHeight, go to the top
        // (1). Otherwise the child's vertical centre is mapped into the range. With maxHeight
        // 1000, y -400 and height 200, the result is 1 + (-300 / 1000) = 0.7.
        if (contentChild.anchoredPosition.y > maxHeight || index < rowChildCount) {
            height = 1f;
        } else {
            height = 1f + (contentChild.anchoredPosition.y + contentChild.rect.height / 2f) / maxHeight;
        }

        // The clamp keeps the value in 0..1. For example, y -1200 gives -0.1, which becomes 0 (the
        // bottom).
        targetPosition = new Vector2 (0f, Mathf.Clamp01 (height));

        scrollRect.normalizedPosition = targetPosition;

        init = true;
    }

    public void ForceUpdateScrollPosition () {
        // This does nothing until LateUpdate has completed the first positioning.
        if (!init || scrollRect.content.childCount <= 0) {
            return;
        }

        scrollRect.verticalNormalizedPosition = 0f;
        Canvas.ForceUpdateCanvases ();

        var gm = GameStateManager.Instance;

        int index = gm.SelectedPageItem.FxPlayNodeItem.LevelName - 1;
        var maxHeight = scrollRect.content.rect.height - panelRect.height;
        var contentChild = scrollRect.content.GetChild (index) as RectTransform;

        float height = 0f;

        if (contentChild.anchoredPosition.y > maxHeight || index < rowChildCount) {
            height = 1f;
        } else {
            height = 1f + (contentChild.anchoredPosition.y + contentChild.rect.height / 2f) / maxHeight;
        }

        targetPosition = new Vector2 (0f, Mathf.Clamp01 (height));

        scrollRect.normalizedPosition = targetPosition;
    }
}
