/*
 * A marker PropertyAttribute with no data, meant for a custom inspector drawer.
 */
using UnityEngine;

public class TagAttribute : PropertyAttribute {
    public TagAttribute() { }
}
