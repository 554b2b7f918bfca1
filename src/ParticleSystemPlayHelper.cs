/*
 * Starts a particle system according to playTrigger: at once on enable, after delayTime on enable,
 * or only when PlayFx is called. AutoDisable plays on enable and deactivates its object after
 * delayTime. Both countdowns share the timer field and use unscaled time when ignoreTimeScale is
 * set. The static PlayFx overloads restart an effect from empty, or stop it, clear it and hide its
 * object.
 */
using UnityEngine;

public class ParticleSystemPlayHelper : MonoBehaviour
{
    public enum PlayTrigger
    {
        Enable = 0,
        EnableDelay = 1,
        Event = 2,
        AutoDisable = 3 //淡出 禁用
    }

    public PlayTrigger playTrigger;
    public float delayTime;

    public bool ignoreTimeScale;

    public ParticleSystem fx;

    private float timer;
    private bool fxEnabled;

    public ParticleSystem Fx
    {
        get
        {
            // Fetches and caches the component on first use when fx was not assigned.
            return fx ? fx : fx = GetComponent<ParticleSystem>();
        }
    }


    void OnEnable()
    {
        if (playTrigger == PlayTrigger.Enable || playTrigger == PlayTrigger.AutoDisable)
            Fx.Play();
        else if (playTrigger == PlayTrigger.EnableDelay)
        {
            fxEnabled = false;
            timer = delayTime;
        }
        if (playTrigger == PlayTrigger.AutoDisable)
        {
            timer = delayTime;
        }
    }

    void Update()
    {
        UpdateDelayTimer();
        UpdateAutoDisable();
    }

    void UpdateAutoDisable()
    {
        if (playTrigger != PlayTrigger.AutoDisable)
            return;
        if (ignoreTimeScale)
            timer -= Time.unscaledDeltaTime;
        else
            timer -= Time.deltaTime;
        // The test is strictly below zero, so a delayTime of 0 fires on the first Update with a
        // positive delta.
        if (timer < 0)
        {
            gameObject.SetActive(false);
        }
    }

    void UpdateDelayTimer()
    {
        if ((playTrigger != PlayTrigger.EnableDelay) || fxEnabled)
        {
            return;
        }
        if (ignoreTimeScale)
            timer -= Time.unscaledDeltaTime;
        else
            timer -= Time.deltaTime;
        if (timer < 0)
        {
            // fxEnabled stops the delayed play from repeating until OnEnable resets it.
            fxEnabled = true;
            Fx.Play();
        }
    }

    public void PlayFx()
    {
        if (playTrigger != PlayTrigger.Event)
            return;
        PlayFx(Fx, true);
    }

    public static void PlayFx(ParticleSystem fx, bool play)
    {
        if (fx == null)
            return;
        if (play)
        {
            fx.gameObject.SetActive(true);
            // Clear before Play drops leftover particles so the effect restarts from empty.
            fx.Clear();
            fx.Play();
        }
        else
        {
            fx.Stop();
            fx.Clear();
            fx.gameObject.SetActive(false);
        }
    }

    public static void PlayFx(GameObject fx, bool play)
    {
        if (fx == null)
            return;
        var particle = fx.GetComponent<ParticleSystem>();
        // Only the given object is searched; without a ParticleSystem on it nothing happens.
        if (particle == null)
            return;
        if (play)
        {
            fx.SetActive(true);
            particle.Clear();
            particle.Play();
        }
        else
        {
            particle.Stop();
            particle.Clear();
            fx.SetActive(false);
        }
    }
}
