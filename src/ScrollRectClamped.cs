/*
 * Shows priorTarget and nextTarget only while the nearest ScrollRect on or above this transform is
 * away from the matching end of its vertical or horizontal range. A coroutine refreshes the state
 * every frame, and every scroll change refreshes it as well.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectClamped : MonoBehaviour
{
    public bool isVertical;
    public GameObject priorTarget;
    public GameObject nextTarget;

    private ScrollRect scrollRect;

    private void Start()
    {
        // FindScrollRect must find a ScrollRect, because the listener is added without a check.
        scrollRect = FindScrollRect(transform);
        StartCoroutine(InitTargetActive());
        scrollRect.onValueChanged.AddListener(UpdatePosition);
    }

    private void OnDestroy()
    {
        if (scrollRect != null)
        {
            scrollRect.onValueChanged.RemoveListener(UpdatePosition);
        }
        scrollRect = null;
    }

    private void UpdatePosition(Vector2 delta)
    {
        SetTargetActive();
    }

    private void SetTargetActive()
    {
        if (isVertical)
        {
            // The position is scaled by 1000 and truncated toward zero. Values from 1.0 up to just
            // under 1.001 hide priorTarget, and values strictly between -0.001 and 0.001 hide
            // nextTarget, while 0.9995 still reads 999.
            int verticalPosition = (int)(scrollRect.verticalNormalizedPosition * 1000);
            var priorTargetActive = !verticalPosition.Equals(1000);
            var nextTargetActive = !verticalPosition.Equals(0);
            priorTarget.SetActive(priorTargetActive);
            nextTarget.SetActive(nextTargetActive);
        }
        else
        {
            int horizontalPosition = (int)(scrollRect.horizontalNormalizedPosition * 1000);
            var priorTargetActive = !horizontalPosition.Equals(1000);
            var nextTargetActive = !horizontalPosition.Equals(0);
            priorTarget.SetActive(priorTargetActive);
            nextTarget.SetActive(nextTargetActive);
        }
    }

    private IEnumerator InitTargetActive()
    {
        while (true)
        {
            SetTargetActive();
            yield return null;
        }
    }

    public ScrollRect FindScrollRect(Transform current)
    {
        ScrollRect scrollRect = null;
        for (; current != null; current = current.parent)
        {
            scrollRect = current.GetComponent<ScrollRect>();
            if (scrollRect != null)
            {
                break;
            }
        }
        return scrollRect;
    }
}
