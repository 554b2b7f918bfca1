/*
 * Captures a single rendered frame. Awake disables the component, so OnRenderImage is skipped
 * until TakeSnapShot or TakeSnapShotWithReplacement enables it and stores the target. The next
 * OnRenderImage copies the frame into the target, optionally shows a replacement texture on
 * screen, then disables itself and drops both references.
 */
using UnityEngine;

public class SnapShotEffect : MonoBehaviour
{
    public bool enableDebug;

    private RenderTexture targetTexture;
    private RenderTexture replacementTexture;


	// Use this for initialization
	void Awake ()
	{
	    // Starting disabled means no blits happen until a snapshot is requested.
	    enabled = false;
	}

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (enableDebug)
        {
            Debug.Log("OnRenderImage");
        }

        if (replacementTexture != null)
        {
            Graphics.Blit(replacementTexture, destination);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
        // The target always receives the real frame, even when the screen shows the replacement.
        Graphics.Blit(source, targetTexture);

        // Resetting here limits each request to one frame.
        enabled = false;
        targetTexture = null;
        replacementTexture = null;
    }

    public void TakeSnapShot(RenderTexture targetTexture)
    {
        if (enableDebug)
        {
            Debug.Log("TakeSnapShot");
        }

        enabled = true;
        this.targetTexture = targetTexture;
        // Clears any replacement left from an earlier request.
        this.replacementTexture = null;
    }

    public void TakeSnapShotWithReplacement(
        RenderTexture targetTexture, RenderTexture replacementTexture)
    {
        if (enableDebug)
        {
            Debug.Log("TakeSnapShotWithReplacement");
        }

        enabled = true;
        this.targetTexture = targetTexture;
        this.replacementTexture = replacementTexture;
    }
}
