/*
 * Places a tutorial pointer hand for the UI. SetHand projects a world point through uiCamera to
 * screen space and back onto depth planeDistance, then moves this object there.
 * SetHandAcceleratePosition snaps the hand onto a fixed button. Instance searches the scene when
 * the static reference is empty.
 */
using UnityEngine;

public class TutorialClickHandController : MonoBehaviour {
    public GameObject clickHand;
    public Camera uiCamera;
    public float planeDistance;
    public Transform accelerateButton;

    #region Singleton
    private static TutorialClickHandController instance;
    public static TutorialClickHandController Instance {
        get {
            if(!instance) {
                instance = FindObjectOfType<TutorialClickHandController>();
            }
            return instance;
        }
    }
    #endregion

    #region MonoBehaviour
    void Awake() {
        instance = this;
    }

    void OnDisable() {
        instance = null;
    }
    #endregion

    public void SetHand(bool flag, Vector3 worldPosition) {
        clickHand.SetActive(flag);

        // The point passes through screen space so that a target seen by uiCamera is re-expressed
        // as a world point, after which z is forced to planeDistance to keep the hand at a fixed
        // depth.
        var screenPosition = uiCamera.WorldToScreenPoint(worldPosition);
        screenPosition.z = 0;
        var planePosition = uiCamera.ScreenToWorldPoint(screenPosition);
        planePosition.z = planeDistance;
        transform.position = planePosition;
    }

    public void SetHandAcceleratePosition(bool flag)
    {
        clickHand.SetActive(flag);
        clickHand.transform.position = accelerateButton.position;
    }
}
