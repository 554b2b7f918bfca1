/*
 * A PropertyAttribute marker carrying no data, for a custom property drawer to recognize.
 */
using UnityEngine;

public class SortingLayerAttribute : PropertyAttribute {
    public SortingLayerAttribute() { }
}
