// Stands in for GooglePlayGames.PlayGamesScore (Google Play Games plugin): a player's best score on a leaderboard
// and its rank.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesScore : IScore
    {
        internal PlayGamesScore(string userID, long value, int rank)
        {
            this.userID = userID;
            this.value = value;
            this.rank = rank;
        }

        public string userID { get; private set; }

        public long value { get; private set; }

        public int rank { get; private set; }
    }
}
