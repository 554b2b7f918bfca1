/*
 * Each time the object is enabled, turns target about its local up axis by the angle
 * animationCurve gives at the timer's normalized time and keeps content transparent; when the
 * timer ends, content becomes opaque and the object deactivates itself.
 */
using UnityEngine;

public class FlipRewardItem : MonoBehaviour
{
    public float duration;
    public AnimationCurve animationCurve;
    public Transform target;
    public CanvasGroup content;

    private Timer timer;

    void Awake()
    {
        timer = new Timer(duration, true);
    }

    void OnEnable()
    {
        timer.Reset();
        content.alpha = 0;
    }

    void Update()
    {
        timer.Update();
        if (timer.IsEnd)
        {
            content.alpha = 1;
            gameObject.SetActive(false);
        }
        target.localRotation = Quaternion.AngleAxis(animationCurve.Evaluate(timer.NormalizedTime), Vector3.up);
    }
}
