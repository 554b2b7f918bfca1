// Stands in for the Unity engine: UnityEngine.SocialPlatforms (the interfaces the leaderboard code reads) and the
// Social API: a local user whose sign-in succeeds on the next frame (SignOut, internal, is the Google Play
// plugin's part), scores and achievement progress kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Shows nothing in this stub; in Unity these open the active platform's own achievements or
    /// leaderboard view.
    /// </summary>
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface IScore
    {
        string userID { get; }
        long value { get; }
        int rank { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        UserScope userScope { get; set; }
        Range range { get; set; }
        TimeScope timeScope { get; set; }
        IScore localUserScore { get; }
        uint maxRange { get; }
        IScore[] scores { get; }
        void LoadScores(Action<bool> callback);
    }

    public struct Range
    {
        public int from;
        public int count;

        public Range(int fromValue, int valueCount)
        {
            from = fromValue;
            count = valueCount;
        }
    }

    public enum TimeScope { Today, Week, AllTime }

    public enum UserScope { Global, FriendsOnly }
}

namespace UnityEngine
{
    public static class Social
    {
        class UserProfile : ILocalUser
        {
            public string userName { get; set; }
            public string id { get; set; }
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                EngineHost.nextFrame.Add(() =>
                {
                    authenticated = true;
                    callback?.Invoke(true);
                });
            }

            internal void SignOut()
            {
                authenticated = false;
            }
        }

        class Score : IScore
        {
            public string userID { get; set; }
            public long value { get; set; }
            public int rank { get; set; }
        }

        static readonly UserProfile user = new UserProfile { id = "local-player", userName = "Player" };
        static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
        static readonly Dictionary<string, double> progress = new Dictionary<string, double>();

        public static ILocalUser localUser
        {
            get { return user; }
        }

        internal static void SignOut()
        {
            user.SignOut();
        }

        public static void ShowAchievementsUI()
        {
        }

        public static void ShowLeaderboardUI()
        {
        }

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            var profiles = new IUserProfile[userIDs.Length];
            for (int i = 0; i < userIDs.Length; i++)
            {
                profiles[i] = userIDs[i] == user.id ? user : new UserProfile { id = userIDs[i], userName = userIDs[i] };
            }
            callback(profiles);
        }

        // A board keeps the local user's best score.
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            scores[board] = scores.TryGetValue(board, out long best) ? Math.Max(best, score) : score;
            callback?.Invoke(true);
        }

        /// <summary>
        /// Gives only the local user's best, at rank 1, or an empty array for a board never
        /// reported to; a real platform returns the board's scores from all its players.
        /// </summary>
        public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            callback(scores.TryGetValue(leaderboardID, out long best)
                ? new IScore[] { new Score { userID = user.id, value = best, rank = 1 } }
                : new IScore[0]);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Social.progress[achievementID] = Math.Max(progress, Social.progress.TryGetValue(achievementID, out double p) ? p : 0);
            callback?.Invoke(true);
        }
    }
}
