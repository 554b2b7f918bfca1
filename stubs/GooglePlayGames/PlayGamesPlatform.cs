// Stands in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin): leaderboards read from the scores
// reported to UnityEngine.Social (it keeps each player's best), ranked higher first. There is one collection and
// no week, so every time span reads the same scores.
using System;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Video;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        private readonly VideoClient video = new VideoClient();

        public static PlayGamesPlatform Instance
        {
            get { return instance; }
        }

        public VideoClient Video
        {
            get { return video; }
        }

        /// <summary>
        /// Signs Social.localUser out, as the plugin does for the user it signed in.
        /// </summary>
        public void SignOut()
        {
            Social.SignOut();
        }

        /// <summary>
        /// PlayerCentered puts the local user in the middle of the rows, or starts at the top if the user has no score.
        /// </summary>
        public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection,
            LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
        {
            LoadRanked(leaderboardId, (ranked, player) =>
            {
                int first = start == LeaderboardStart.PlayerCentered && player != null ? Math.Max(player.rank - rowCount / 2, 1) : 1;
                callback(new LeaderboardScoreData(ranked.Skip(first - 1).Take(rowCount).ToArray(), player, (uint)ranked.Length));
            });
        }

        internal static void LoadRanked(string leaderboardId, Action<IScore[], IScore> callback)
        {
            Social.LoadScores(leaderboardId, reported =>
            {
                IScore[] ranked = reported.OrderByDescending(s => s.value)
                    .Select((s, i) => new PlayGamesScore(s.userID, s.value, i + 1))
                    .ToArray();
                callback(ranked, ranked.FirstOrDefault(s => s.userID == Social.localUser.id));
            });
        }
    }
}
