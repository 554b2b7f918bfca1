using UnityEngine;

/// <summary>
/// A Timer whose time runs at its owner's MoveScale, so speeding up or pausing the owner (scale 0)
/// speeds up or holds the move it times.
/// </summary>
public class MoveTimer
{
    private IMoveOwner owner;
    private float elapsed;
    private float duration;
    private bool ignoreTimeScale;

    public MoveTimer(IMoveOwner owner, float duration, bool ignoreTimeScale)
    {
        this.owner = owner;
        this.duration = duration;
        this.ignoreTimeScale = ignoreTimeScale;
    }

    public float NormalizedTime
    {
        get { return Mathf.Clamp01(elapsed / duration); }
    }

    public bool IsEnd
    {
        get { return elapsed >= duration; }
    }

    public void Update()
    {
        elapsed += (ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) * owner.MoveScale;
    }

    public void Reset()
    {
        elapsed = 0;
    }

    public bool NormalizedExceed(float time)
    {
        return NormalizedTime > time;
    }
}
