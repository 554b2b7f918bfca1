// Stands in for GooglePlayGames.PlayGamesLeaderboard (Google Play Games plugin): an ILeaderboard filled from a loaded
// page or by LoadScores, which reads the scores of its range (from rank range.from, range.count rows; all when
// the range is not set).
using System;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;
using Range = UnityEngine.SocialPlatforms.Range;

namespace GooglePlayGames
{
    public class PlayGamesLeaderboard : ILeaderboard
    {
        public PlayGamesLeaderboard(string id)
        {
            this.id = id;
            scores = new IScore[0];
        }

        public string id { get; set; }

        public UserScope userScope { get; set; }

        public Range range { get; set; }

        public TimeScope timeScope { get; set; }

        public IScore localUserScore { get; private set; }

        public uint maxRange { get; private set; }

        public IScore[] scores { get; private set; }

        public bool SetFromData(LeaderboardScoreData data)
        {
            if (data.Valid)
            {
                maxRange = data.ApproximateCount;
                localUserScore = data.PlayerScore;
                scores = data.Scores;
            }
            return data.Valid;
        }

        public void LoadScores(Action<bool> callback)
        {
            PlayGamesPlatform.LoadRanked(id, (ranked, player) =>
            {
                maxRange = (uint)ranked.Length;
                localUserScore = player;
                scores = ranked.Skip(Math.Max(range.from - 1, 0)).Take(range.count > 0 ? range.count : ranked.Length).ToArray();
                callback(true);
            });
        }
    }
}
