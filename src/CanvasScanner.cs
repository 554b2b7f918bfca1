/*
 * Component that only stores a CanvasData reference and one section's width and height.
 */
using UnityEngine;

public class CanvasScanner : MonoBehaviour
{
    public CanvasData data;
    public float sectionWidth;
    public float sectionHeight;
}
