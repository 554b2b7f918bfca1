/*
 * Mutable value type that adds up elapsed time toward a duration and reports progress; the owner
 * must call one of the Update overloads each frame. Because it is a struct, it has to be kept in a
 * field and updated there, since a copy advances on its own.
 */
using UnityEngine;

public struct Timer {
    float elapsed;
    float duration;
    bool ignoreTimeScale;

    public float Elapsed {
        get {
            return elapsed;
        }
    }

    public float Duration {
        set {
            duration = value;
        }
        get {
            return duration;
        }
    }

    public float RemainTime {
        get {
            return duration - elapsed;
        }
    }

    public float NormalizedTime {
        get {
            // Clamped to the range 0 to 1, so 1.5 elapsed of a 1 duration reports 1, while
            // RemainTime would go negative.
            return Mathf.Clamp01(elapsed/duration);
        }
    }

    public bool IsEnd {
        get {
            return elapsed >= duration;
        }
    }

    public Timer(float duration, bool ignoreScale = false) {
        this.elapsed = 0;
        this.duration = duration;
        this.ignoreTimeScale = ignoreScale;
    }

    public void Update(float deltaTime) {
        elapsed += deltaTime;
    }

    public void Update() {
        // Uses unscaled time when ignoreTimeScale is set, so the timer keeps running while
        // Time.timeScale is 0.
        elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
    }

    public void Reset() {
        elapsed = 0;
    }

    public void IncreaseTimer(float time) {
        elapsed += time;
    }

    public bool Exceed(float time) {
        return elapsed >= time;
    }

    public bool NormalizedExceed(float time) {
        return NormalizedTime > time;
    }
}
