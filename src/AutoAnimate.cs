/*
 * Fires Animator triggers on a timer, but only while layer 0 is in a state tagged "Idle". Time
 * builds up only in that state. Once it passes the current interval, a trigger is picked in order
 * or at random, and the interval is rolled again as rate plus a random offset from randomRate.
 * CancelInvokeAutoAnimate pauses this, and ResetAutoAnimate resumes it with new triggers and a new
 * rate.
 */
using UnityEngine;

/// <summary>
/// Auto animate. Depend on attached animator component to make artist
/// feel free to animate visual object regularly without programmer help.
/// </summary>
public class AutoAnimate : MonoBehaviour
{
    public string[] triggerNames;
    public Animator anim;

    public bool randomTrigger;
    public Vector2 randomRate;
    public float startTime=12;
    public float rate=15;

    private float duration;
    private bool cancelRepeat;
	// Use this for initialization
	void OnEnable ()
    {

        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }

        duration = 0;
        cancelRepeat = false;

        runningTimeRate = rate + Random.Range(randomRate.x, randomRate.y);
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (cancelRepeat)
            return;

        if (anim)
        {
            // The timer is frozen, not reset, while the current state lacks the Idle tag, so time
            // spent in other animations does not count.
            if (anim.GetCurrentAnimatorStateInfo(0).tagHash != IdleTag)
            {
                return;
            }
        }

        duration += Time.deltaTime;

        if (duration > runningTimeRate)
        {
            AnimateAction();
            duration = 0;
        }
    }

    public void ResetAutoAnimate(string[] triggerNames, float startTime, float repeatRate)
    {
        this.startTime = startTime;
        this.triggerNames = triggerNames;
        rate = repeatRate;
        // runningTimeRate is kept here, so the new repeatRate only takes effect when the next
        // trigger rolls the interval again.
        duration=0;
        triggerIndex = 0;
        cancelRepeat = false;
    }

    public void CancelInvokeAutoAnimate()
    {
        cancelRepeat = true;
    }

    int triggerIndex;
    float runningTimeRate;

    static readonly int IdleTag = Animator.StringToHash("Idle");

    public void AnimateAction()
    {
        string triggerName = string.Empty;
        // Example: rate 15 with randomRate (0,5) gives a next interval between 15 and 20 seconds.
        runningTimeRate = rate + Random.Range(randomRate.x, randomRate.y);

        if(randomTrigger)
        {
            triggerName = triggerNames[Random.Range(0, triggerNames.Length)];
        }
        else
        {
            triggerName = triggerNames[triggerIndex];

            triggerIndex++;
            // Wraps around so triggers cycle in order: with three names the indices go 0, 1, 2, 0.
            if (triggerIndex >= triggerNames.Length)
            {
                triggerIndex = 0;
            }
        }

        // A null or empty entry skips this turn without firing, but Update still resets the timer.
        if (string.IsNullOrEmpty(triggerName))
            return;

        anim.SetTrigger(triggerName);
    }
}
