/*
 * Contract for a social service covering authentication, achievements, leaderboards, score and
 * progress reports, capture overlay and logout. It has no access modifier, so it is internal.
 */
namespace Gravity.Platform
{
    interface ISocialProvider
    {
        bool Authenticated { get; }

        void Authenticate();

        void ShowDefaultAchievementCompletionBanner(bool value);

        void ShowAchievementsUI();

        void ShowLeaderboardUI();

        void LoadScores(string leaderboardID);

        void ReportScore(string leaderboardID, long score);

        void ReportProgress(string achievementID, float progress);

        void StartCaptureOverlay();

        void Logout();
    }
}
