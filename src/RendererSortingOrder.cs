/*
 * Sets a renderer's sorting layer and order at Start, using this object's own Renderer when none
 * is assigned; nothing happens if neither exists.
 */
using UnityEngine;

public class RendererSortingOrder : MonoBehaviour
{
    public Renderer trailRenderer;
    [SortingLayer]
    public int sortinglayer;
    public int sortingOrder;

    void Start()
    {
        if(trailRenderer == null)
        {
            trailRenderer = GetComponent<Renderer>();
        }
        if(trailRenderer != null)
        {
            trailRenderer.sortingLayerID = sortinglayer;
            trailRenderer.sortingOrder = sortingOrder;
        }
    }
}
