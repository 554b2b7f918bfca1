/*
 * Drives a book open and close UI through two Animators and reports completion through events.
 * PlayShowingAnimation fires the Show trigger and polls the state controller every frame until the
 * Shown tag check passes, then raises TurnShowFinish. PlayFadeOutAnimation fires Close, clears
 * OpenBook on the book animator and polls until the Idle check passes or closeMaxWaitTime runs
 * out, then raises BookClosed. Instance is a scene singleton that Awake sets and OnDestroy clears.
 */
using System;
using System.Collections;
using UnityEngine;

public class OpenBookController : MonoBehaviour
{
    public Animator anim;
    public Animator bookAnimator;
    public AnimatorStateController stateController;
    public float closeMaxWaitTime;

    private Timer timer;

    private static int ShowingTagHash = Animator.StringToHash("Showing");
    private static int ShownTagHash = Animator.StringToHash("Shown");
    private static int CloseTagHash = Animator.StringToHash("Close");
    private static int IdleTagHash = Animator.StringToHash("Idle");

    private static OpenBookController instance;
    public static OpenBookController Instance
    {
        // Falls back to a scene search when read before any Awake has run or after the instance
        // was destroyed.
        get
        {
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType<OpenBookController>();
            }
            return instance;
        }
    }
    
    internal event Action TurnShowFinish;
    internal event Action BookClosed;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // The tag checks in both coroutines rely on these four tags being bound to layer 0 first.
        stateController.BindTagLayer(ShowingTagHash, 0);
        stateController.BindTagLayer(ShownTagHash, 0);
        stateController.BindTagLayer(CloseTagHash, 0);
        stateController.BindTagLayer(IdleTagHash, 0);
    }

    private void OnDestroy()
    {
        instance = null;
    }

    public void PlayShowingAnimation()
    {
        anim.SetTrigger("Show");
        StartCoroutine(TurningShowAsync());
    }

    public void PlayFadeOutAnimation()
    {
        anim.SetTrigger("Close");
        bookAnimator.SetBool("OpenBook", false);
        
        // A fresh timer on each close bounds the wait, so BookClosed fires even if Idle is never
        // reached.
        timer = new Timer(closeMaxWaitTime, false);
        StartCoroutine(CloseBookAsync());
    }
    
    private IEnumerator CloseBookAsync()
    {
        while (true)
        {
            if (stateController.CheckAnimatorStateTime(IdleTagHash, 0.1f))
            {
                break;
            }
            timer.Update();
            if (timer.IsEnd)
            {
                break;
            }
            yield return null;
        }

        if (BookClosed != null)
        {
            BookClosed();
        }
    }

    private IEnumerator TurningShowAsync()
    {
        // Unlike the closing loop, this one has no timeout.
        while (true)
        {
            if (stateController.CheckAnimatorStateTime(ShownTagHash, 0.1f))
            {
                break;
            }
            yield return null;
        }
        if (TurnShowFinish != null)
        {
            TurnShowFinish();
        }
    }
}
