/*
 * After each enable, waits 0.3 seconds and then asks the shared EffectManager to place the effect
 * named effectItemName at this transform and show it. On disable it hides that effect and drops
 * the manager reference, which the next OnEnable fetches again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LevelNodePlayFx : MonoBehaviour
{
    public CanvasRenderer canvasRenderer;
    
    [SerializeField]
    private string effectItemName;
    
    private EffectManager effectManager;
    private ScrollRect scrollRect;
    
    public string EffectItemName
    {
        get
        {
            return effectItemName;
        }
        set
        {
            effectItemName = value;
        }
    }
    
    void OnEnable()
    {
        if (effectManager == null)
        {
            effectManager = EffectManager.Instance;
        }
        StartCoroutine(InitNodePlayFx());
    }

    private void OnDisable()
    {
        if (effectManager != null)
        {
            effectManager.SetEffectActive(effectItemName, false);
        }
        // Once the reference is cleared, a PlayFx still pending after disable finds no manager and
        // does nothing.
        effectManager = null;
    }

    private void OnDestroy()
    {
        scrollRect = null;
        effectManager = null;
    }

    private void PlayFx()
    {
        if (effectManager == null)
        {
            return;
        }
        effectManager.SetEffectPosition(effectItemName, transform);
        effectManager.SetEffectActive(effectItemName, true);
    }

    private IEnumerator InitNodePlayFx()
    {
        yield return new WaitForSeconds(0.3f);
        PlayFx();
    }
}
