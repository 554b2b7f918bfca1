// Stands in for the Google Play Games plugin's video client (IVideoClient): nothing is recorded here, so the capture
// overlay reports itself shown and then dismissed at once.
namespace GooglePlayGames.BasicApi.Video
{
    public class VideoClient
    {
        private CaptureOverlayStateListener listener;

        public void RegisterCaptureOverlayStateChangedListener(CaptureOverlayStateListener listener)
        {
            this.listener = listener;
        }

        public void ShowCaptureOverlay()
        {
            if (listener != null)
            {
                listener.OnCaptureOverlayStateChanged(VideoCaptureOverlayState.Shown);
                listener.OnCaptureOverlayStateChanged(VideoCaptureOverlayState.Dismissed);
            }
        }
    }
}
