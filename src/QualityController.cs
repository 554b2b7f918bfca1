/*
 * Caps the frame rate at 60 on mobile platforms when the object wakes.
 */
using UnityEngine;

public class QualityController : MonoBehaviour
{
    void Awake()
    {
        if( Application.isMobilePlatform )
        {
            Application.targetFrameRate = 60;
        }
    }
    
}
