/*
 * Base for UI model animations whose StartUIModelAnimation does nothing unless a subclass
 * overrides it.
 */
using UnityEngine;

public class BaseUIModelAnimation : MonoBehaviour
{
    public virtual void StartUIModelAnimation() { }
}
