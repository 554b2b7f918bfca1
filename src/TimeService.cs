using System;
using System.Collections;
using Gravity.DOB;
using UnityEngine;

/// <summary>
/// Runs delayed actions as coroutines on one object kept across scene loads. The delay is counted
/// in real time, so a paused game (timeScale 0) still times out.
/// </summary>
public class TimeService : MonoBehaviour
{
    private static TimeService instance;

    public static TimeService Instance
    {
        get
        {
            // Created on first use.
            if (!instance)
            {
                GameObject go = new GameObject("TimeService");
                instance = go.AddComponent<TimeService>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The returned task does nothing until it is given to StartTask.
    /// </summary>
    public IEnumerator CreateScheduledAction(Action action, TimeSpan delay)
    {
        yield return new WaitForRealSeconds((float)delay.TotalSeconds);
        action();
    }

    public void StartTask(IEnumerator task)
    {
        StartCoroutine(task);
    }

    /// <summary>
    /// A task that has already finished or never started is ignored.
    /// </summary>
    public void StopTask(IEnumerator task)
    {
        StopCoroutine(task);
    }
}
