using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Provides 2d Clipping over particles and other Renderer based objects with Unity UI
/// </summary>
public class ParticleClipper : MonoBehaviour, IClippable
{
    public Transform overridePivot;
    private RectMask2D mask;
    private Material defaultMaterial;
    private ParticleClipperManager pcm;

    /// <summary>
    /// Walks up from overridePivot (or this transform) to the nearest RectMask2D. Without one, mask
    /// is null and AddClippable throws.
    /// </summary>
    void Start()
    {
        //find the mask component and register
        RectMask2D tempMask = null;
        Transform current = overridePivot ? overridePivot : transform;
        while (current != null)
        {
            tempMask = current.GetComponent<RectMask2D>();
            if (tempMask != null)
                break;
            current = current.parent;
        }
        mask = tempMask;
        mask.AddClippable(this);
        var render = GetComponent<Renderer>();
        defaultMaterial = render.sharedMaterial;
        pcm = ParticleClipperManager.Instance;
        // Registration may swap the renderer's material for a per-mask copy, so the original is
        // saved first to unregister with.
        pcm.RegisterClipper(mask, render);

        // Pushes the clip rectangle once right away, without waiting for a mask callback.
        Cull(new Rect(), false);
    }

    void OnDestroy()
    {
        if (mask == null)
            return;
        mask.RemoveClippable(this);

        if (pcm != null)
        {
            pcm.UnRegisterClipper(mask, defaultMaterial);
        }
    }

    //Culling provides screenspace clipping positions
    public void Cull(Rect clipRect, bool validRect)
    {
        if (mask)
        {
            //We find what region we clip to
            var corners = new Vector3[4];
            var rect = mask.GetComponent<RectTransform>();
            rect.GetWorldCorners(corners);

            //Then for reasons I know not translate this to an axis aligned box which we can pass into the shader
            float x = corners[0].x;
            float z = corners[2].x;
            float y = corners[3].y;
            float w = corners[1].y;
            var value = new Vector4(x, y, z, w);
            var render = GetComponent<Renderer>();
            // Writes to sharedMaterial, so every renderer using this material instance gets the
            // same clip rectangle.
            render.sharedMaterial.SetVector("_ClipRect", value);
        }
    }

    public void RecalculateClipping()
    {

    }

    public void SetClipRect(Rect value, bool validRect)
    {
        
    }

    //Get access to the rect transform for this object's mask
    public RectTransform rectTransform
    {
        get { return null; }
    }
    GameObject IClippable.gameObject
    {
        get { return base.gameObject; }
    }
}
