/*
 * Declares plain field classes used as payloads for level ends, rewards, purchases, missions,
 * leaderboards, level scores and uploads. Classes that hold a KPI dictionary or a reward list
 * create it in their constructor. The remaining list fields start null until a caller assigns
 * them.
 */
using System.Collections.Generic;
using Lidgren.Network;

namespace Gravity.DOB
{
	public class StoryLevelEndMessage
	{
		public LevelStarNumber starNumber;
		public Dictionary<KPIType, int> valueDictionary;
		public int collectItemCount;

		public StoryLevelEndMessage()
		{
			this.valueDictionary = new Dictionary<KPIType, int>();
		}
	}

	public class EndlessEndMessage
	{
		public int LevelCount;
		public string levelID;
	}

	/// <summary>
	/// This is the object that ServerNetworkServiceProxy.EndLadderTournament passes to WriteObject
	/// after its op code.
	/// </summary>
	public class LadderTournamentEndMessage
	{
		public string token;
		public Dictionary<KPIType, int> valueDictionary;

		public LadderTournamentEndMessage()
		{
			this.valueDictionary = new Dictionary<KPIType, int>();
		}
	}

	public class LevelEndReplyMessage
	{
		public int RewardFactor;
	}

	public class RewardReplyMessage
	{
		public List<Reward> Rewards;

		public RewardReplyMessage()
		{
			this.Rewards = new List<Reward>();
		}
	}

	public class BuyItemReplyMessage
	{
		public ItemType itemType;
		public string itemID;
		public int payment;
	}

	public class DailyMissionMessage
	{
		public List<int> missionList;
	}

	public class LeaderboardEntry
	{
		public string userID;
		public string userName;
		public string icon;
		public long rank;
		public long score;
	}

	public class LeaderboardReplyMessage
	{
		public List<LeaderboardEntry> entryList;
	}

	public class LevelScoreMessage
	{
		public List<LevelScore> list;
	}

	public class ClientUploadMessage
	{
		public int level;
	}
}
