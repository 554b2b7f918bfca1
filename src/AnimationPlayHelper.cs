/*
 * Plays a named Animator state from its beginning each time the object is enabled, either at once
 * or after delayTime seconds in a coroutine; ResetAnimation restarts the same state on demand. If
 * no Animator was assigned, the one on this GameObject is used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animation play helper. This class help developer to play animation.
/// </summary>
public class AnimationPlayHelper : MonoBehaviour
{
    public string animationStateName;
    public int layerIndex;
    public Animator animator;

    [Header("Delay")]
    public bool enableDelay;
    public float delayTime = 0.3f;

    void OnEnable()
    {
        if (animator == null)
            animator = GetComponent<Animator>();
        if (enableDelay)
            StartCoroutine(DelayExe());
        else
        {
            animator.logWarnings = false;
            animator.Play(animationStateName, layerIndex, 0f);
        }
    }

    public void ResetAnimation()
    {
        if (animator == null)
            animator = GetComponent<Animator>();
        animator.Play(animationStateName, layerIndex, 0f);
    }

    IEnumerator DelayExe()
    {
        yield return new WaitForSeconds(delayTime);
        animator.Play(animationStateName, layerIndex, 0f);
        // Evaluates the animator with zero elapsed time so the restarted state's first frame is
        // applied right away instead of at the next animator update.
        animator.Update(0f);
    }
}
