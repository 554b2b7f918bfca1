/*
 * A MonoBehaviour whose Awake callback runs on load but does nothing.
 */
using UnityEngine;

public class ResolutionSetter : MonoBehaviour
{
    void Awake()
    {
    }
}
