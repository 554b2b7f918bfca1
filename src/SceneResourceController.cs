/*
 * A scene-wide singleton holding a pitfall sprite and a localization key; GetFailureReason turns
 * the key into localized text via Localization. Instance falls back to a scene search when Awake
 * has not run or OnDisable has cleared it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneResourceController : MonoBehaviour
{
    private static SceneResourceController instance;

    public static SceneResourceController Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<SceneResourceController>();
            }
            return instance;
        }
    }

    public Sprite pitfallResource;

    public string failReasonKey;

    void Awake()
    {
        instance = this;
    }

    void OnDisable()
    {
        instance = null;
    }

    public string GetFailureReason()
    {
        return Localization.Instance.Get(failReasonKey);
    }
}
