/*
 * Flies an object from a start position to a target along a cubic Bezier curve over duration
 * seconds. When it arrives, it runs a completion callback and then hands itself back to its
 * container, or destroys itself if it has none. StartFlying sets up each flight and must be called
 * first. Update advances the flight every frame while enableFlying is set.
 */
using DG.Tweening;
using Gravity.DOB;
using System;
using UnityEngine;

public class ViewFlyItem : MonoBehaviour {


    //飞行时长
    public float duration;
    //起点handlein 随机区间
    public Vector2 handleInRange = new Vector2(-1, 1);
    //polar distance
    public float constValue;

    internal Action CompleteAction;

    bool enableFlying = false;

    Timer timer;
    Vector3 startPosition;
    Vector3 targetPosition;
    Vector3 currentHandleIn;

    IInstanceContainer container;

    void Update() {
        UpdateFlyingState();
    }
    public void StartFlying(IInstanceContainer owner,Vector3 srcPosition, Vector3 destPosition, Action action)
    {
        transform.position = srcPosition;
        startPosition = srcPosition;
        targetPosition = destPosition;
        enableFlying = true;
        CompleteAction = action; 
        // The start handle's x is random within handleInRange while its y is fixed at constValue,
        // so each flight curves sideways differently but bows by the same height.
        float in_x = UnityEngine.Random.Range(handleInRange.x, handleInRange.y);
        currentHandleIn = new Vector3(in_x, constValue, 0);
        container = owner;
        timer = new Timer(duration, false);
    }

    void UpdateFlyingState()
    {
        if(!enableFlying)
        {
            return;
        }
        timer.Update();
        float t = timer.NormalizedTime;

        // Bezier takes its arguments as start handle, start, end, end handle. Passing
        // targetPosition as the end handle gives the curve no pull at the arriving end.
        transform.position = BezierCurvy.Bezier(startPosition + currentHandleIn, startPosition, targetPosition, targetPosition, t);

        if( timer.IsEnd)
        {
            // The callback runs before the object is recycled or destroyed.
            if (CompleteAction != null)
                CompleteAction();
            // Clearing the flag before recycling stops a pooled object from moving again until
            // StartFlying is called.
            enableFlying = false;
            if (container != null)
            {
                container.Recycle(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
