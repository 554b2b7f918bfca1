// Stands in for GooglePlayGames.BasicApi.Video.CaptureOverlayStateListener (Google Play Games plugin).
namespace GooglePlayGames.BasicApi.Video
{
    public interface CaptureOverlayStateListener
    {
        void OnCaptureOverlayStateChanged(VideoCaptureOverlayState overlayState);
    }
}
