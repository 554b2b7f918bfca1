/*
 * Scales the children of a horizontal ScrollRect's content by their distance from the scroll
 * view's centre and tracks which child is selected. On each scroll change, UpdateScroll enlarges
 * the items within horizonOffset of the centre, up to 1+maxScale, and records the largest one as
 * ChildIndex. Update raises SelectedValueChange when that index differs from the last one
 * reported, either once horizontal velocity is about zero or as soon as the normalized position
 * moves. Optional page-point objects show one active marker for the part of the list the selection
 * is in. Start waits a frame for layout, then scrolls to ChildIndex and enlarges that child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MiddleSelectedScrollRect : MonoBehaviour
{
    public bool useDelayUpdate;
    /// <summary>
    /// World-space distance from the centre within which UpdateIndex counts an item as centred.
    /// </summary>
    public int itemWidth=5;
    public ScrollRect scrollRect;
    /// <summary>
    /// World-space distance from the centre over which an item's scale ramps from 1 up to
    /// 1+maxScale.
    /// </summary>
    [SerializeField]
    private float horizonOffset = 2;
    [Tooltip("max scale delta")]
    [SerializeField]
    private float maxScale = 0.5f;

    public List<GameObject> pagePoint;
    [SerializeField]
    private bool usePagePoint;
    public int itemCount;
    public int spaceCount;
    internal bool pendingUpdateScaleEvent;
    /// <summary>
    /// Starts at -1 so that the first selection always differs from it and gets reported.
    /// </summary>
    private int m_lastChildIndex = -1;
    [SerializeField]
    private float InitHorizonalOffset = 930f;
    private Vector3 centerPosition;
    private float lastNormalPosition;
    private bool enableInitScroll;
    private int childIndex = 0;

    public int ChildIndex
    {
        get
        {
            return childIndex;
        }
        set
        {
            if (childIndex == value)
                return;
            childIndex = value;
        }
    }

    private IntUnityEvent m_SelectedValueChange = new IntUnityEvent();

    public IntUnityEvent SelectedValueChange
    {
        get
        {
            return m_SelectedValueChange;
        }
        set
        {
            m_SelectedValueChange = value;
        }
    }

    void Awake()
    {
        childIndex = 0;
    }

    IEnumerator Start()
    {
        // The centre is captured once in world space; if the scroll view moves later, this value
        // is not updated.
        centerPosition = scrollRect.transform.position;
        scrollRect.onValueChanged.AddListener(UpdateScroll);
        // Waiting one frame lets layout place the children before their positions are read.
        yield return null;

        if (scrollRect.content.childCount > 0)
        {
            UpdateCurrentPosition();
            UpdateScaleAndPagePoint();
        }
    }

    void Update()
    {
        if (useDelayUpdate)
        {
            // Delayed mode: the change is reported only after the scroll has about come to rest.
            if (m_lastChildIndex != ChildIndex && Mathf.Approximately(0, scrollRect.velocity.x))
            {
                m_lastChildIndex = childIndex;
                m_SelectedValueChange.Invoke(childIndex);
            }
        }
        else
        {
            // Immediate mode: the change is reported on any frame where the normalized position
            // moved since the last frame.
            if (m_lastChildIndex != ChildIndex && (!Mathf.Approximately(lastNormalPosition, scrollRect.horizontalNormalizedPosition)))
            {
                m_lastChildIndex = childIndex;
                m_SelectedValueChange.Invoke(childIndex);
            }
        }
        // Stored every frame so the next frame can tell whether the position moved.
        lastNormalPosition = scrollRect.horizontalNormalizedPosition;
    }
    void OnDestroy()
    {
        if (scrollRect != null)
            scrollRect.onValueChanged.RemoveListener(UpdateScroll);
    }

    void InitStartPosition(int value)
    {
        // Makes the next UpdateScroll call scroll back to ChildIndex before scaling.
        enableInitScroll = true;
        scrollRect.normalizedPosition = Vector2.zero;
        lastNormalPosition = scrollRect.horizontalNormalizedPosition;
    }

    void UpdateScroll(Vector2 offset)
    {
        if (enableInitScroll)
        {
            UpdateCurrentPosition();
            enableInitScroll = false;
        }

        float distance = 0;
        float targetScale = 1;
        //variable to track the currents highest scale and scale 
        float currentScale = targetScale;
        int index = 0;
        foreach (RectTransform item in scrollRect.content)
        {
            distance = centerPosition.x - item.position.x;
            distance = Mathf.Abs(distance);

            if (distance > horizonOffset)
            {
                targetScale = 1;
            }
            else
            {
                // Example: horizonOffset 2 and maxScale 0.5 with an item 0.5 away gives (2-0.5)/2
                // = 0.75, then 0.375, so the scale is 1.375; at the centre the scale is 1.5, and
                // at 2 or more it is 1.
                distance = (horizonOffset - distance) / horizonOffset;
                distance *= maxScale;
                targetScale = distance + 1;
            }

            item.localScale = new Vector3(targetScale, targetScale, 1);

            // Strictly greater, so an item at scale 1 is never selected and ties keep the earlier
            // child; if no item is inside horizonOffset, ChildIndex stays unchanged.
            if (targetScale > currentScale)
            {
                currentScale = targetScale;
                ChildIndex = index;
            }
            index++;
        }
        if(usePagePoint)
        {
            UpdatePagePoint();
        }
    }

    void InitPagePoint()
    {

        scrollRect.normalizedPosition = Vector2.zero;
        for (int i = 0; i < pagePoint.Count; i++)
        {
            pagePoint[i].SetActive(false);
        }
        pagePoint[0].SetActive(true);
    }

    void UpdatePagePoint()
    {
        UpdateIndex();

        
        // Maps the selection onto marker slots with integer division: ChildIndex 7, 4 points and
        // itemCount 20 give 7*4/20 = 1. itemCount and spaceCount must be nonzero, because both are
        // divisors.
        int count = ChildIndex * pagePoint.Count / itemCount;

        if(ChildIndex / spaceCount > pagePoint.Count)
        {
            return;
        }

        if(count > pagePoint.Count)
        {
            return;
        }


        // The first spaceCount+1 items light the first marker; this needs at least two page
        // points, and only the first two are set in this branch.
        if(ChildIndex <= spaceCount )
        {
            pagePoint[0].SetActive(true);
            pagePoint[1].SetActive(false);

        }
        else if(count < pagePoint.Count && count >=0)
        {
            pagePoint[count].SetActive(true);
            // Turns off every marker except the one at count, so exactly that one stays lit.
            SetAnotherPoint(count, false);
        }
        

    }

    /// <summary>
    /// Picks the child nearest the centre among those within itemWidth of it; if none is that
    /// close, ChildIndex keeps its value.
    /// </summary>
    void UpdateIndex()
    {
        float distance = 1;
        int index = 0;

        float minValue = Single.MaxValue;
        foreach (RectTransform item in scrollRect.content)
        {
            distance = centerPosition.x - item.position.x;
            distance = Mathf.Abs(distance);

            if(distance <= itemWidth)
            {
                if(minValue > distance)
                {
                    minValue = distance;
                    ChildIndex = index;
                }
            }

            index++;
        }
    }

    void SetAnotherPoint(int count,bool active)
    {
        for (int i = 0; i < pagePoint.Count; i++)
        {
            if(i!=count)
            {
                pagePoint[i].SetActive(active);
            }
        }
    }

    /// <summary>
    /// Enlarges only the selected child to full scale (other children are not reset here), then
    /// applies the same marker rules as UpdatePagePoint, but without recomputing the index first.
    /// </summary>
    void UpdateScaleAndPagePoint()
    {
        int index = 0;

        foreach (RectTransform item in scrollRect.content)
        {
            if(index == ChildIndex)
            {
                item.transform.localScale = new Vector3(1+maxScale, 1+maxScale, 1);
                break;
            }
            index++;
        }
        if (usePagePoint)
        {


            int count = ChildIndex * pagePoint.Count / itemCount;

            if (ChildIndex / spaceCount > pagePoint.Count)
            {
                return;
            }

            if (count > pagePoint.Count)
            {
                return;
            }


            if (ChildIndex <= spaceCount)
            {
                pagePoint[0].SetActive(true);
                pagePoint[1].SetActive(false);

            }
            else if (count < pagePoint.Count && count >= 0)
            {
                pagePoint[count].SetActive(true);
                SetAnotherPoint(count, false);
            }
        }
    }

    public void UpdateCurrentPosition()
    {
        // An out-of-range index does nothing, which also covers empty content.
        if (ChildIndex >= scrollRect.content.childCount)
            return;
        var child = scrollRect.content.GetChild(childIndex) as RectTransform;
        float width = (scrollRect.transform as RectTransform).rect.width;
        // Example: child x 1430, offset 930, content width 3000 and viewport width 1000 give
        // 500/2000 = 0.25. The content must be wider than the viewport, since their difference is
        // the divisor.
        scrollRect.horizontalNormalizedPosition = (child.anchoredPosition.x - InitHorizonalOffset) / (scrollRect.content.rect.width - width);              
        lastNormalPosition = scrollRect.horizontalNormalizedPosition;
    }

    /// <summary>
    /// Marks the current index as already reported, so Update raises no event for it.
    /// </summary>
    public void SycnIndex()
    {
        m_lastChildIndex = childIndex;
    }
}
