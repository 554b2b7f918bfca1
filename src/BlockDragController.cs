/*
 * Tracks a single pointer swipe tied to one target object: CreateSwipeData records the start
 * position and time, UpdateCurrentSwipe records the latest position and time and returns the
 * direction from InputUtility.AnalyzeSwipe, and ReleaseCurrentSwipeData clears the record. Update
 * and release calls that name any other target are ignored, so only the object that began a swipe
 * can drive or end it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BlockDragController : MonoBehaviour {
    public static BlockDragController Instance
    {
        get
        {
            // The scene is searched when the cached reference is missing or destroyed, for example
            // after OnDisable has cleared it.
            if (!instance)
                instance = GameObject.FindObjectOfType<BlockDragController>();
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDisable() {
        instance = null;
    }

    static BlockDragController instance;
    internal InputUtility.Swipe currentSwipe;

    public void ReleaseCurrentSwipeData(GameObject target)
    {
        if (currentSwipe != null && currentSwipe.target == target)
        {
            currentSwipe.target = null;
            currentSwipe = null;
        }
    }

    public void CreateSwipeData(PointerEventData eventData, GameObject target) {
        currentSwipe = new InputUtility.Swipe();
        currentSwipe.start = eventData.position;
        currentSwipe.startTime = Time.realtimeSinceStartup;

        currentSwipe.target = target;
    }

    public InputUtility.SwipeDirection UpdateCurrentSwipe(PointerEventData eventData, GameObject target) {
        if (currentSwipe == null) {
            return InputUtility.SwipeDirection.None;
        }

        if (currentSwipe.target != target) return InputUtility.SwipeDirection.None;

        currentSwipe.end = eventData.position;
        currentSwipe.endTime = Time.realtimeSinceStartup;

        var direction =  InputUtility.AnalyzeSwipe(currentSwipe);

        return direction;
    }
}
