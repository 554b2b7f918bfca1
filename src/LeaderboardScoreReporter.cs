/*
 * Keeps one LeaderboardContainer per configured leaderboard and reports scores through a lazily
 * created singleton. Init builds the containers from GameDataSet's leaderboard table and must run
 * before GetLeaderboardContainer or ReportScore is used. Each container holds six Google Play
 * Games leaderboard queries: an all-time and a weekly set of top, own and nearby ranks. It also
 * holds cached score lists and a dirty flag, raised at construction and whenever a score is
 * reported.
 */
using UnityEngine;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System.Reflection;
using Gravity;
using Gravity.Platform;
using Gravity.DOB;

/// <summary>
/// 排行榜工具.
/// </summary>
public class LeaderboardScoreReporter
{
    private LeaderboardScoreReporter()
    {
    }

    public static LeaderboardScoreReporter Instance
    {
        get { return Nested.instance; }
    }

    /// <summary>
    /// The explicit static constructor makes the runtime create the instance only when Instance is
    /// first read.
    /// </summary>
    class Nested
    {
        static Nested()
        {
        }

        internal static readonly LeaderboardScoreReporter instance = new LeaderboardScoreReporter();
    }

    public class LeaderboardContainer
    {
        public ILeaderboard topLeaderboard;
        public ILeaderboard selfLeaderboard;
        public ILeaderboard rankLeaderboard;
        public ILeaderboard topWeeklyLeaderboard;
        public ILeaderboard selfWeeklyLeaderboard;
        public ILeaderboard rankWeeklyLeaderboard;
        
        public bool isDataDirty = false;
        public List<IScore> cachedScoreList;
        public List<IScore> cachedWeekScoreList;

        /// <summary>
        /// All six queries use the same platform ID and only differ in time scope (AllTime or Week)
        /// and range. Top queries cover ranks 1 to 6, own queries leave the range unset, and the
        /// rank queries get theirs from the two Set…Range methods.
        /// </summary>
        public LeaderboardContainer(string leaderboardID)
        {
            topLeaderboard = new PlayGamesLeaderboard(leaderboardID);
            topLeaderboard.range = new Range(1, 6);

            selfLeaderboard = new PlayGamesLeaderboard(leaderboardID);

            rankLeaderboard = new PlayGamesLeaderboard(leaderboardID);

            topWeeklyLeaderboard = new PlayGamesLeaderboard(leaderboardID);
            topWeeklyLeaderboard.range = new Range(1, 6);

            selfWeeklyLeaderboard = new PlayGamesLeaderboard(leaderboardID);

            rankWeeklyLeaderboard = new PlayGamesLeaderboard(leaderboardID);

            isDataDirty = true;

            topLeaderboard.timeScope = TimeScope.AllTime;
            topLeaderboard.userScope = UserScope.Global;

            selfLeaderboard.timeScope = TimeScope.AllTime;
            selfLeaderboard.userScope = UserScope.Global;

            rankLeaderboard.timeScope = TimeScope.AllTime;
            rankLeaderboard.userScope = UserScope.Global;

            topWeeklyLeaderboard.timeScope = TimeScope.Week;
            topWeeklyLeaderboard.userScope = UserScope.Global;

            selfWeeklyLeaderboard.timeScope = TimeScope.Week;
            selfWeeklyLeaderboard.userScope = UserScope.Global;

            rankWeeklyLeaderboard.timeScope = TimeScope.Week;
            rankWeeklyLeaderboard.userScope = UserScope.Global;
            
            cachedScoreList = new List<IScore>();
            cachedWeekScoreList = new List<IScore>();
        }

        /// <summary>
        /// Asks for three ranks starting one above the player. Example: rank 10 gives ranks 9 to
        /// 11, while rank 5 and rank 2 both give 4 to 6.
        /// </summary>
        public void SetRankLeaderboardRange(int selfRank)
        {
            int newRank = (selfRank > 4 ? selfRank - 1 : 4);
            rankLeaderboard.range = new Range(newRank, 3);
        }

        /// <summary>
        /// Applies the same rule to the weekly rank query.
        /// </summary>
        public void SetWeeklyRankLeaderboardRange(int selfRank)
        {
            int newRank = (selfRank > 4 ? selfRank - 1 : 4);
            rankWeeklyLeaderboard.range = new Range(newRank, 3);
        }
    }

    /// <summary>
    /// Logger named after the declaring type, found by reflection.
    /// </summary>
    private static readonly Gravity.ILogger logger = new UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public const string StoryLeaderboardID = "StoryMode";
    public const string EasyEndlessLeaderboardID = "EasyEndlessMode";
    public const string NormalEndlessLeaderboardID = "NormalEndlessMode";
    public const string HardEndlessLeaderboardID = "HardEndlessMode";

    Dictionary<string, LeaderboardContainer> leaderboardDictionary;

    public void Init()
    {
        // Created before the null check, so after a failed load the dictionary exists but is
        // empty, and lookups log an error instead of throwing.
        leaderboardDictionary = new Dictionary<string, LeaderboardContainer>();

        if (GameDataSet.Instance.leaderboardDataDictionary == null)
        {
            logger.Error("Leader board data load error");
            return;
        }

        //其它普通排行榜ID初始化.

        foreach (var kvPair in GameDataSet.Instance.leaderboardDataDictionary)
        {
            // Containers are keyed by the table's own key while the queries use the row's
            // LeadberboardID, so callers must pass the table key.
            var container = new LeaderboardContainer(kvPair.Value.LeadberboardID);
            leaderboardDictionary.Add(kvPair.Key, container);
        }
    }

    
    public LeaderboardContainer GetLeaderboardContainer(string leaderboardID)
    {
        LeaderboardContainer container = null;

        // An unknown ID is logged and null is returned.
        if (!leaderboardDictionary.TryGetValue(leaderboardID, out container))
        {
            logger.Error("Invalid Leaderboard ID " + leaderboardID);
        }

        return container;
    }

    public void ReportScore(string leaderboardID, long score)
    {
        LeaderboardData data = null;

        // Keys missing from the leaderboard table are ignored without logging.
        if (!GameDataSet.Instance.leaderboardDataDictionary.TryGetValue(leaderboardID, out data))
        {
            return;
        }

        var container = GetLeaderboardContainer(leaderboardID);

        if (container != null)
        {
            container.isDataDirty = true;
        }

        // The platform ID from the table row is reported, not the key the caller passed.
        SocialController.Instance.ReportScore(data.LeadberboardID, score);
    }
}
