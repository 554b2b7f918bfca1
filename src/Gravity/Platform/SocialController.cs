/*
 * Wraps Google Play Games: sign-in, leaderboards and achievements go through Unity's Social API,
 * sign-out and video capture through PlayGamesPlatform. Results come back through callbacks:
 * sign-in raises AuthenticateComplete, score and progress failures are only logged, and capture
 * overlay state changes are raised as CaptureOverlayOperate. The single instance is created on
 * first access and kept across scene loads.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Video;
using UnityEngine;

namespace Gravity.Platform
{
    /// <summary>
    /// Sign-in, leaderboards, achievements and video capture of Google Play Games.
    /// </summary>
    public class SocialController : MonoBehaviour, CaptureOverlayStateListener
    {
        private static SocialController instance;

        public event Action<bool> AuthenticateComplete;

        public event Action<VideoCaptureOverlayState> CaptureOverlayOperate;

        public static SocialController Instance
        {
            get
            {
                if (!instance)
                {
                    instance = new GameObject("SocialController").AddComponent<SocialController>();
                }
                return instance;
            }
        }

        public bool IsAuthenticate
        {
            // Read from Social.localUser on each access; nothing is cached here.
            get { return Social.localUser.authenticated; }
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void Authenticate()
        {
            Social.localUser.Authenticate(success =>
            {
                if (AuthenticateComplete != null)
                {
                    AuthenticateComplete(success);
                }
            });
        }

        public void Logout()
        {
            PlayGamesPlatform.Instance.SignOut();
        }

        public void ShowAchievementsUI()
        {
            Social.ShowAchievementsUI();
        }

        public void ShowLeaderboardUI()
        {
            Social.ShowLeaderboardUI();
        }

        public void ReportScore(string leaderboardID, long score)
        {
            // Social.ReportScore takes the score before the board ID; the callback only logs a
            // failure.
            Social.ReportScore(score, leaderboardID, success => LogFailure(success, leaderboardID));
        }

        /// <summary>
        /// Progress is a percent, 100 for done.
        /// </summary>
        public void ReportProgress(string achievementID, float progress)
        {
            Social.ReportProgress(achievementID, progress, success => LogFailure(success, achievementID));
        }

        public void LaunchVideoCapture()
        {
            // Registers this object first so OnCaptureOverlayStateChanged receives the overlay's
            // states once it is shown.
            PlayGamesPlatform.Instance.Video.RegisterCaptureOverlayStateChangedListener(this);
            PlayGamesPlatform.Instance.Video.ShowCaptureOverlay();
        }

        public void OnCaptureOverlayStateChanged(VideoCaptureOverlayState overlayState)
        {
            if (CaptureOverlayOperate != null)
            {
                CaptureOverlayOperate(overlayState);
            }
        }

        /// <summary>
        /// Success is silent; a failure only warns with the ID, and no event tells the caller.
        /// </summary>
        private static void LogFailure(bool success, string id)
        {
            if (!success)
            {
                Debug.LogWarningFormat("Report to {0} failed", id);
            }
        }
    }
}
