/*
 * Serializable UnityEvent with one bool argument, so it can be set up in the inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class BooleanEvent : UnityEvent<bool>
{
}
