// Stands in for the Google Play Games plugin's leaderboard request enums and VideoCaptureOverlayState
// (GooglePlayGames.BasicApi), members as called.
namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2,
    }

    public enum LeaderboardCollection
    {
        Public = 1,
    }

    public enum LeaderboardTimeSpan
    {
        Weekly = 2,
        AllTime = 3,
    }

    public enum VideoCaptureOverlayState
    {
        Shown = 1,
        Dismissed = 4,
    }
}
