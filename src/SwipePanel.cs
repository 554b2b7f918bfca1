/*
 * Turns horizontal drags, or clicks on optional left and right buttons, into LeftSwipeDone and
 * RightSwipeDone callbacks. The drag direction is measured from the press or drag-start position
 * to the release position. Mostly vertical drags fire nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Gravity.DataBinding;

/// <summary>
/// The Image gives the object a graphic, so pointer raycasts can hit it and drag events reach it.
/// </summary>
[RequireComponent(typeof(Image))]
public class SwipePanel : MonoBehaviour, IEndDragHandler, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler
{
    public Button leftButton;
    public Button rightButton;

    public System.Action LeftSwipeDone;
    public System.Action RightSwipeDone;

    Vector2 startPosition;

    void Start()
    {
        if (leftButton)
            leftButton.onClick.AddListener(OnClickLeftButton);
        if (rightButton)
            rightButton.onClick.AddListener(OnClickRightButton);
    }

    void OnDestroy()
    {
        if (leftButton)
            leftButton.onClick.RemoveListener(OnClickLeftButton);
        if (rightButton)
            rightButton.onClick.RemoveListener(OnClickRightButton);
    }

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        startPosition = eventData.position;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        startPosition = eventData.position;
    }

    /// <summary>
    /// Vector2.Angle gives 0–180 against right. A leftward drag of (-100,20) gives about 169°, so
    /// RightSwipeDone fires. A rightward drag under 45° fires LeftSwipeDone. Anything from 45° to
    /// 135° is ignored.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        Vector2 dragVector = eventData.position - startPosition;
        float angle = Vector2.Angle(dragVector, Vector2.right);

        if(angle <= 180 && angle > 135)
        {
            if(RightSwipeDone != null)
                RightSwipeDone();
        }else if(angle < 45 && angle >= 0)
        {
            if(LeftSwipeDone != null)
                LeftSwipeDone();
        }
    }

    /// <summary>
    /// Empty, but implementing IDragHandler is what lets the event system send begin-drag and
    /// end-drag events to this object.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {

    }

    /// <summary>
    /// SetActive is called only when the button's visible state differs from flag.
    /// </summary>
    public void UpdateLeftButtonState(bool flag)
    {
        if(leftButton && leftButton.gameObject.activeInHierarchy != flag)
            leftButton.gameObject.SetActive(flag);
    }

    public void UpdateRightButtonState(bool flag)
    {
        if(rightButton && rightButton.gameObject.activeInHierarchy != flag)
            rightButton.gameObject.SetActive(flag);
    }
        
    void OnClickLeftButton()
    {
        if(LeftSwipeDone != null)
            LeftSwipeDone();
    }

    void OnClickRightButton()
    {
        if(RightSwipeDone != null)
            RightSwipeDone();
    }
}
