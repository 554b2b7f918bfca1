/*
 * FocusPanel and ResizePanel are UI pointer handlers. FocusPanel brings its own panel to the front
 * when pressed. ResizePanel lives on a handle and resizes its parent RectTransform while dragged.
 * It records pointer and size on press, then sets size as the start size plus the pointer offset,
 * clamped to minSize and maxSize.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FocusPanel : MonoBehaviour, IPointerDownHandler
{
    RectTransform panel;

    void Awake()
    {
        panel = GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The last sibling is drawn last, so the panel appears above its siblings.
        panel.SetAsLastSibling();
    }
}

public class ResizePanel : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    public Vector2 minSize;
    public Vector2 maxSize;

    Vector2 sourcePointerPosition;
    Vector2 sourceSize;

    RectTransform rectTransform;

    void Awake()
    {
        // The parent is what gets resized. It is null if the parent has no RectTransform.
        rectTransform = transform.parent as RectTransform;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        rectTransform.SetAsLastSibling();

        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out sourcePointerPosition);
        sourceSize = rectTransform.sizeDelta;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (rectTransform == null)
            return;

        Vector2 currentPointerPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out currentPointerPosition);
        Vector2 resizeValue = currentPointerPosition - sourcePointerPosition;
        // Y is negated so that dragging down grows the height. Size (300,200) with the pointer
        // moving (20,-30) gives (320,230), before clamping.
        Vector2 size = sourceSize + new Vector2(resizeValue.x, -resizeValue.y);

        size.x = Mathf.Clamp(size.x, minSize.x, maxSize.x);
        size.y = Mathf.Clamp(size.y, minSize.y, maxSize.y);

        rectTransform.sizeDelta = size;
    }
}
