// Stands in for GooglePlayGames.BasicApi.LeaderboardScoreData (Google Play Games plugin): one page of a leaderboard.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class LeaderboardScoreData
    {
        internal LeaderboardScoreData(IScore[] scores, IScore playerScore, uint approximateCount)
        {
            Scores = scores;
            PlayerScore = playerScore;
            ApproximateCount = approximateCount;
        }

        public bool Valid
        {
            // This stub always returns true; the plugin's Valid depends on the response status.
            get { return true; }
        }

        public IScore[] Scores { get; private set; }

        public IScore PlayerScore { get; private set; }

        public uint ApproximateCount { get; private set; }
    }
}
