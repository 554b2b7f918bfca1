using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds named effects that are moved onto whichever object should show them (e.g. the current
/// level node).
/// </summary>
public class EffectManager : MonoBehaviour
{
    public static EffectManager Instance { get; private set; }

    /// <summary>
    /// Found by GameObject name.
    /// </summary>
    public List<GameObject> effects = new List<GameObject>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Puts the effect on the anchor, or back under the manager when the anchor is null, so it is
    /// not destroyed with an anchor that goes away.
    /// </summary>
    public void SetEffectPosition(string effectName, Transform anchor)
    {
        Transform effect = effects.Find(x => x.name == effectName).transform;
        effect.SetParent(anchor != null ? anchor : transform);
        effect.localPosition = Vector3.zero;
    }

    public void SetEffectActive(string effectName, bool active)
    {
        effects.Find(x => x.name == effectName).SetActive(active);
    }
}
