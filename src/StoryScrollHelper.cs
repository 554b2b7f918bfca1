/*
 * Slowly scrolls the nearest ancestor ScrollRect downward while auto-scroll is on, until the
 * tracked rect reaches the bottom edge of the scroll view. The on/off switch is data-bound: Start
 * binds the data-context path switchSourcePath to EnableAutoScroll, and LateUpdate compares
 * world-space corners each frame.
 */
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.UI;

public class StoryScrollHelper : MonoBehaviour {
    public RectTransform rectTransform;
    private Vector3[] currentCorner;
    private Vector3[] targetCorner;
    public float autoScrollDistance = 0.001f;
    private ScrollRect scrollRect;
    private RectTransform content;
    public string switchSourcePath;
    private IBinding binding;
    private IDataContext dataContext;
    private bool enableAutoScroll;
    public bool EnableAutoScroll {
        get {
            return enableAutoScroll;
        }
        set {
            enableAutoScroll = value;
        }
    }

    private void Start() {
        FindScrollRect();
        if (scrollRect == null) {
            return;
        }

        // 此矩阵采用世界坐标
        content = scrollRect.GetComponent<RectTransform>();
        currentCorner = new Vector3[4];
        targetCorner = new Vector3[4];
        dataContext = BindingUtility.FindDataContext(transform);
        if (dataContext == null) {
            Debug.LogError("Failed to find DataContext", gameObject);
        } else {
            dataContext.AddBinding(new Binding(switchSourcePath, this, "EnableAutoScroll"));
        }
    }

    private void LateUpdate() {
        if (!enableAutoScroll) {
            return;
        }
        
        content.GetWorldCorners(targetCorner);
        rectTransform.GetWorldCorners(currentCorner);
        // 当前位置高度没有到达目标位置
        if (currentCorner[3].y < targetCorner[3].y) {
            scrollRect.verticalNormalizedPosition -= autoScrollDistance;
        }
    }

    private void FindScrollRect() {
        // The search starts at the parent, so a ScrollRect on this object itself is not picked up;
        // scrollRect stays null when no ancestor has one.
        for (Transform current = transform.parent; current != null; current = current.parent) {
            scrollRect = current.GetComponent<ScrollRect>();
            if (scrollRect != null) {
                break;
            }
        }
    }
}
