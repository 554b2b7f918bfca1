using System;
using UnityEngine;

/// <summary>
/// Animation event callback. To get callback from an animator, attach this file 
/// to parent node of the animation and to event registered.
/// </summary>
public class AnimationEventCallback : MonoBehaviour, IAnimationEventCallback
{
    private System.Action startEvent;
    /// <summary>
    /// Gets or sets the start event. Execute when animation start.
    /// </summary>
    /// <value>The start event.</value>
    public System.Action StartEvent 
    { 
        get{
            return startEvent;
        }
        set{
            startEvent = value;
        }
    }

    private System.Action processEvent;
    /// <summary>
    /// Gets or sets the process event. Execute when animation is plying
    /// </summary>
    /// <value>The process event.</value>
    public System.Action ProcessEvent 
    { 
        get{
            return processEvent;
        }
        set{
            processEvent = value;
        }
    }

    private System.Action endEvent;
    /// <summary>
    /// Gets or sets the end event. Execute when animation end
    /// </summary>
    /// <value>The end event.</value>
    public System.Action EndEvent 
    { 
        get{
            return endEvent;
        }
        set{
            endEvent = value;
        }
    }
    

    void AnimationStartEvent()
    {
        if(startEvent!=null)
        {
            startEvent();
        }
    }
    void AnimationProcessEvent()
    {
        if(processEvent!=null)
        {
            processEvent();
        }
    }

    void AnimationEndEvent()
    {
        if(endEvent!=null)
        {
            endEvent();
        }
    }

    /// <summary>
    /// Clears the delegates so the owners of the callbacks are no longer referenced after
    /// destruction.
    /// </summary>
    void OnDestroy()
    {
        startEvent = null;
        processEvent = null;
        endEvent = null;
    }

}
