/*
 * A data-less PropertyAttribute marker that a custom drawer can key on.
 */
using UnityEngine;

public class RotationAttribute : PropertyAttribute {
    public RotationAttribute() { }
}
