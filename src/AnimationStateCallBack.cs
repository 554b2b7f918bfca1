/*
 * Polls layer 0 of the Animator on the same GameObject every frame and invokes StartEvent on the
 * first frame whose current state carries the tag stateTag; ProcessEvent and EndEvent are only
 * stored and read back.
 */
using UnityEngine;

public class AnimationStateCallBack : MonoBehaviour, IAnimationEventCallback
{
    public string stateTag;
    
    private System.Action startEvent;
    private System.Action processEvent;
    private System.Action endEvent;

    private Animator anim;
    private bool enterState;
    
    public System.Action StartEvent
    {
        get { return startEvent; }
        set { startEvent = value; }
    }

    public System.Action ProcessEvent
    {
        get { return processEvent; }
        set { processEvent = value; }
    }

    public System.Action EndEvent
    {
        get { return endEvent; }
        set { endEvent = value; }
    }

    private void Start()
    {
        anim = GetComponent<Animator>();
        enterState = false;
    }

    private void Update()
    {
        // Nothing in this class clears enterState, so StartEvent fires at most once per component.
        if (enterState)
        {
            return;
        }

        if (anim.GetCurrentAnimatorStateInfo(0).IsTag(stateTag))
        {
            // StartEvent must be assigned before the tagged state is reached, because it is
            // invoked without a null check.
            startEvent();
            enterState = true;
        }
    }
}
