/*
 * A PropertyAttribute marker with no data, which a property drawer can key on.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute {
    public EnumFlagAttribute() { }
}
