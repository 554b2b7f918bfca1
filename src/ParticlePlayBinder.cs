/*
 * Plays a particle effect, and optionally restarts an animator state, whenever a bound bool event
 * fires. At Start it binds sourcePath to its TriggerEvent property and fxColorPath to its ColorKey
 * property, using the data context found for its transform. It removes those bindings in
 * OnDestroy. With isUseDelayTime, the effect object stays hidden until triggered and is hidden
 * again delayTime seconds after each trigger.
 */
using System.Collections;
using System.Collections.Generic;
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.Events;

public class ParticlePlayBinder : MonoBehaviour
{
    public string sourcePath;
    public ParticleSystem fx;
    public bool isUseDelayTime = false;
    public float delayTime = 0f;
    public Animator animator;
    public string stateName;
    private UnityEvent<bool> triggerEvent;
    public UnityEvent<bool> TriggerEvent
    {
        set
        {
            if (triggerEvent != null)
            {
                // Unsubscribing first stops a replaced event from still calling SetTrigger;
                // OnDestroy passes null here to detach.
                triggerEvent.RemoveListener(SetTrigger);
            }
            if (value != null)
            {
                value.AddListener(SetTrigger);
            }
            triggerEvent = value;
        }
    }
    public string fxColorPath;
    public ParticleSystem[] fxColorTargets;

    private List<IBinding> binding;
    private IDataContext dataContext;

    public string ColorKey
    {
        set
        {
            var colorConfig = FxColorManager.Instance.GetConfig(value);
            if (colorConfig == null)
                return;
            foreach (var target in fxColorTargets)
            {
                // An unknown key leaves colors unchanged; otherwise every target gets colorA as
                // its start color.
                target.startColor = colorConfig.colorA;
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        CreateBinding();
        dataContext = BindingUtility.FindDataContext(this.transform);
        if (dataContext == null)
        {
            Debug.LogError("Failed to find DataContext");
        }
        else
        {
            dataContext.AddBinding(binding);
        }
        if (isUseDelayTime)
        {
            fx.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if(dataContext != null)
            dataContext.RemoveBinding(binding);
        TriggerEvent = null;
    }

    private void CreateBinding()
    {
        binding = new List<IBinding>();
        // An empty path adds no binding, so that property is never driven.
        if (!string.IsNullOrEmpty(sourcePath))
            binding.Add(new Binding(sourcePath, this, "TriggerEvent"));
        if (!string.IsNullOrEmpty(fxColorPath))
            binding.Add(new Binding(fxColorPath , this , "ColorKey"));
    }

    private void SetTrigger(bool value)
    {
        if (isUseDelayTime && !fx.gameObject.activeInHierarchy)
            fx.gameObject.SetActive(true);
        ParticleSystemPlayHelper.PlayFx(fx, value);
        if (value)
        {
            if (animator)
            {
                // Restarts the state at normalized time 0 on layer 0, and Update(0) applies that
                // pose at once rather than on the next frame.
                animator.Play(stateName, 0, 0);
                animator.Update(0);
            }
        }
        if (isUseDelayTime)
            if(this.gameObject.activeInHierarchy)
                this.StartCoroutine(DelayExe());
    }

    private IEnumerator DelayExe()
    {
        yield return new WaitForSeconds(this.delayTime);
        this.fx.gameObject.SetActive(false);
    }
}
