/*
 * Tracks animator state tags per layer so callers can ask whether a tagged state is current, was
 * just entered or just exited, or has played past a normalized time. A tag must first be
 * registered with BindTagLayer, which maps it to a layer and starts sampling that layer. Each
 * Update copies the current tag hash into the previous slot and reads fresh state info, so enter
 * and exit are edges between the last two samples. Queries for tags that were never bound return
 * false.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatorStateController : MonoBehaviour
{
    /// <summary>
    /// Per-layer samples holding this frame's tag hash, the previous frame's tag hash, and the
    /// current state's normalized time.
    /// </summary>
    public class LayerData
    {
        public int layer;
        public int stateTagHash;
        public int previousStateTagHash;
        public float stateTime;
    }

    private Animator animator;
    private Dictionary<int, LayerData> layerDataDictionary;
    /// <summary>
    /// Each tag maps to one layer; several tags may share a layer and so share one LayerData.
    /// </summary>
    private Dictionary<int, int> tagToLayerDictionary;

    private void Awake()
    {
        animator = GetComponentInChildren<Animator>();
        layerDataDictionary = new Dictionary<int, LayerData>();
        tagToLayerDictionary = new Dictionary<int, int>();
    }

    private void Update()
    {
        foreach (var kv in layerDataDictionary)
        {
            LayerData data = kv.Value;
            data.previousStateTagHash = data.stateTagHash;
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(data.layer);
            data.stateTagHash = info.tagHash;
            data.stateTime = info.normalizedTime;
        }
    }

    public void BindTagLayer(int tagHash, int layer)
    {
        // A tag that is already bound keeps its first layer, and rebinding it to another layer is
        // ignored.
        if (tagToLayerDictionary.ContainsKey(tagHash))
        {
            return;
        }

        tagToLayerDictionary.Add(tagHash, layer);
        if (!layerDataDictionary.ContainsKey(layer))
        {
            LayerData data = new LayerData();
            data.layer = layer;
            data.stateTagHash = animator.GetCurrentAnimatorStateInfo(layer).tagHash;
            // Seeding previous equal to current stops IsEnter and IsExit from reporting a
            // transition on the first frame after binding.
            data.previousStateTagHash = data.stateTagHash;
            layerDataDictionary.Add(layer, data);
        }
    }

    private LayerData GetLayerData(int tagHash)
    {
        int layer;
        if (!tagToLayerDictionary.TryGetValue(tagHash, out layer))
        {
            return null;
        }

        LayerData data;
        if (!layerDataDictionary.TryGetValue(layer, out data))
        {
            Debug.LogWarning("Invalid layer " + layer, gameObject);
            return null;
        }

        return data;
    }

    public bool IsIn(int tagHash)
    {
        LayerData layerData = GetLayerData(tagHash);
        if (layerData == null)
        {
            return false;
        }

        if (layerData.stateTagHash == tagHash)
        {
            return true;
        }

        return false;
    }

    public bool IsEnter(int tagHash)
    {
        LayerData layerData = GetLayerData(tagHash);
        if (layerData == null)
        {
            return false;
        }

        // Example: if the previous sample was tag X and the current one is T, IsEnter(T) is true
        // for that frame only; the next Update copies T into previous, and it turns false.
        if (layerData.stateTagHash == tagHash && layerData.previousStateTagHash != tagHash)
        {
            return true;
        }

        return false;
    }

    public bool IsExit(int tagHash)
    {
        LayerData layerData = GetLayerData(tagHash);
        if (layerData == null)
        {
            return false;
        }

        // True only on the frame after T has been replaced on its layer by a different tag.
        if (layerData.stateTagHash != tagHash && layerData.previousStateTagHash == tagHash)
        {
            return true;
        }

        return false;
    }

    public bool CheckAnimatorStateTime(int tagHash, float time)
    {
        LayerData layerData = GetLayerData(tagHash);
        if (layerData == null)
        {
            return false;
        }

        // stateTime is normalized, so 1 means one full play of the state, and in a looping state
        // it keeps growing, reaching 2.5 halfway through the third loop.
        if (layerData.stateTagHash == tagHash && layerData.stateTime >= time)
        {
            return true;
        }

        return false;
    }
}
