using UnityEngine.Events;

/// <summary>
/// Serializable subclass so a UnityEvent carrying a bool can be set in the inspector.
/// </summary>
public class BooleanEvent : UnityEvent<bool>
{
}
