using UnityEngine;

/// <summary>
/// Camera image effect: a ripple that spreads from a point of the screen for a while. Nothing is
/// drawn here; it only keeps where and how long it runs.
/// </summary>
public class RippleEffect : MonoBehaviour
{
    public static RippleEffect Instance { get; private set; }

    public float duration = 1f;

    /// <summary>
    /// Viewport position measured from the top-left corner.
    /// </summary>
    private Vector2 center;
    private float elapsed;

    void Awake()
    {
        Instance = this;
        enabled = false;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed >= duration)
        {
            Stop();
        }
    }

    public void Play()
    {
        Play(new Vector2(0.5f, 0.5f));
    }

    public void Play(Vector2 center)
    {
        this.center = center;
        elapsed = 0f;
        enabled = true;
    }

    public void Stop()
    {
        enabled = false;
    }
}
