/*
 * Moves the nearest ancestor ScrollRect toward a vertical position worked out from where
 * rectTransform sits in the list, whenever the data value bound at isInitPath turns
 * EnableInitScroll on. Start finds the ScrollRect and registers the binding. LateUpdate then
 * computes the target once per activation and lerps toward it for snapDuration, after which it
 * switches itself off.
 */
using UnityEngine;
using UnityEngine.UI;
using Gravity.DataBinding;

public class InitPageScrollPosition : MonoBehaviour
{
    private const float half = 0.5f;

    public string isInitPath;
    public RectTransform rectTransform;
    public float snapDuration = 0.75f;
    public float actualCellSize = 233f;
    public int screenContainsCells = 4;

    private ScrollRect scrollRect;
    private RectTransform content;
    private IDataContext dataContext;
    private Timer timer;
    private bool enableInitScroll;
    private float targetPosition;
    private bool positionInit;

    public bool EnableInitScroll
    {
        get
        {
            return enableInitScroll;
        }
        set
        {
            enableInitScroll = value;
            // Only a true value restarts the timer; false just stops the movement.
            if (!value) return;
            timer.Reset();
            Debug.Log(enableInitScroll, gameObject);
        }
    }

    private void Start()
    {
        FindScrollRect();
        if (scrollRect == null)
        {
            return;
        }
        timer = new Timer(snapDuration, false);
        content = scrollRect.content.GetComponent<RectTransform>();
        dataContext = BindingUtility.FindDataContext(transform);
        if (dataContext == null)
        {
            Debug.LogError("Failed to find DataContext", gameObject);
            return;
        }
        dataContext.AddBinding(new Binding(isInitPath, this, "EnableInitScroll"));
    }


    private void LateUpdate()
    {
        if (enableInitScroll)
        {
            if (!positionInit)
            {
                // Example: a content height of 2330 with cell size 233 gives 10 cells, and an
                // anchored y of -700 gives floor(700 / 233) + 1 = 4. That is neither under 4 / 2 =
                // 2 nor within reach of the end (10 - 4 - 1 = 5 is not under 4), so the target is
                // 1 - 4 / 10 = 0.6.
                var totalCells = Mathf.RoundToInt(content.sizeDelta.y / actualCellSize);
                var cells = Mathf.FloorToInt(-rectTransform.anchoredPosition.y / actualCellSize) + 1;
                // Items in the first half screen pin the list to the top (1), and items within a
                // screenful of the end pin it to the bottom (0).
                if (cells < screenContainsCells / 2)
                {
                    targetPosition = 1f;
                }
                else if (totalCells - cells - 1 < screenContainsCells)
                {
                    targetPosition = 0f;
                }
                else
                {
                    targetPosition = 1f - Mathf.Clamp01((float)cells / totalCells);
                }
                positionInit = true;
            }
            timer.Update();
            // Each frame lerps from the current position rather than from a fixed start, so the
            // move eases in and lands on the target once the timer's factor reaches 1.
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, targetPosition, timer.NormalizedTime);
            if (timer.IsEnd)
            {
                enableInitScroll = false;
                positionInit = false;
            }
        }
    }

    private void OnDisable()
    {
        // Forces a fresh target computation if the movement runs again after the object is
        // re-enabled.
        positionInit = false;
    }

    private void OnDestroy()
    {
        scrollRect = null;
    }

    private void FindScrollRect()
    {
        for (Transform current = transform.parent; current != null; current = current.parent)
        {
            scrollRect = current.GetComponent<ScrollRect>();
            if (scrollRect != null)
            {
                break;
            }
        }
    }
}
