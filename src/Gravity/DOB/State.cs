/*
 * Holds level, chapter, page, mission, achievement, advertisement, subscription and endless-mode
 * progress in a StateMessageEx, and each message-backed setter goes through SetProperty with a
 * matching key. Keyed lookups return null on a miss. Reset returns the unlock counters and four
 * collections to their starting shape, and GetMessageBuffer serializes the message. The tutorial
 * flag, cached level, first payment, month card and feature unlock data are plain properties kept
 * beside the message, so the buffer never includes them.
 */
namespace Gravity.DOB
{
	public class State : MarkableObject
	{
		/// <summary>
		/// Created in the constructor and never reassigned. Every dictionary the getters return
		/// belongs to it.
		/// </summary>
		private StateMessageEx message;

		/// <summary>
		/// The getter hands out the live dictionary. In-place edits such as the Clear in Reset go
		/// straight into the message, while only replacing the whole dictionary invokes
		/// SetProperty.
		/// </summary>
		public System.Collections.Generic.Dictionary<int, LevelChapterState> LevelChapterStates
		{
			get
			{
				return message.LevelChapterStates;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<int, LevelChapterState>>(message.LevelChapterStates, value, delegate(System.Collections.Generic.Dictionary<int, LevelChapterState> x)
				{
					message.LevelChapterStates = x;
				}, enumMessageKey.LevelChapterStates);
			}
		}

		public System.Collections.Generic.Dictionary<int, LevelPageState> LevelPageStates
		{
			get
			{
				return message.LevelPageStates;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<int, LevelPageState>>(message.LevelPageStates, value, delegate(System.Collections.Generic.Dictionary<int, LevelPageState> x)
				{
					message.LevelPageStates = x;
				}, enumMessageKey.LevelPageStates);
			}
		}

		public System.Collections.Generic.Dictionary<int, LevelState> LevelStates
		{
			get
			{
				return message.LevelStates;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<int, LevelState>>(message.LevelStates, value, delegate(System.Collections.Generic.Dictionary<int, LevelState> x)
				{
					message.LevelStates = x;
				}, enumMessageKey.LevelStates);
			}
		}

		/// <summary>
		/// Keyed by int mission ID. GetAchievementMission reads it and Reset clears it.
		/// </summary>
		public System.Collections.Generic.Dictionary<int, LevelMissionMessage> AchievementMissions
		{
			get
			{
				return message.AchievementMissions;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<int, LevelMissionMessage>>(message.AchievementMissions, value, delegate(System.Collections.Generic.Dictionary<int, LevelMissionMessage> x)
				{
					message.AchievementMissions = x;
				}, enumMessageKey.AchievementMissions);
			}
		}

		public System.Collections.Generic.Dictionary<string, AdvertisementItemState> AdItemStates
		{
			get
			{
				return message.AdItemStates;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<string, AdvertisementItemState>>(message.AdItemStates, value, delegate(System.Collections.Generic.Dictionary<string, AdvertisementItemState> x)
				{
					message.AdItemStates = x;
				}, enumMessageKey.AdItemStates);
			}
		}

		public System.Collections.Generic.Dictionary<string, AchievementMessage> Achievements
		{
			get
			{
				return message.Achievements;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<string, AchievementMessage>>(message.Achievements, value, delegate(System.Collections.Generic.Dictionary<string, AchievementMessage> x)
				{
					message.Achievements = x;
				}, enumMessageKey.Achievements);
			}
		}

		public System.Collections.Generic.Dictionary<string, SubscriptionItemState> SubscriptionItems
		{
			get
			{
				return this.message.SubscriptionItems;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<string, SubscriptionItemState>>(this.message.SubscriptionItems, value, x => { this.message.SubscriptionItems = x; }, enumMessageKey.SubscriptionItems);
			}
		}

		public System.Collections.Generic.Dictionary<int, MissionMessage> DailyMissions
		{
			get
			{
				return this.message.DailyMissions;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<int, MissionMessage>>(this.message.DailyMissions, value, x => { this.message.DailyMissions = x; }, enumMessageKey.DailyMissions);
			}
		}

		public System.Collections.Generic.Dictionary<int, MissionMessage> ActivityMissions
		{
			get
			{
				return this.message.ActivityMissions;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<int, MissionMessage>>(this.message.ActivityMissions, value, x => { this.message.ActivityMissions = x; }, enumMessageKey.ActivityMissions);
			}
		}

		public System.Collections.Generic.Dictionary<string, EndlessLevelState> EndlessLevelStates
		{
			get
			{
				return message.EndlessLevelStates;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<string, EndlessLevelState>>(message.EndlessLevelStates, value, x => { this.message.EndlessLevelStates = x; }, enumMessageKey.EndlessLevelStates);
			}
		}

		public System.Collections.Generic.Dictionary<int, MissionMessage> EndlessMissions
		{
			get
			{
				return message.EndlessMissions;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<int, MissionMessage>>(message.EndlessMissions, value, x => { this.message.EndlessMissions = x; }, enumMessageKey.EndlessMissions);
			}
		}

		/// <summary>
		/// Holds MissionMessage values keyed by int, like DailyMissions and EndlessMissions.
		/// </summary>
		public System.Collections.Generic.Dictionary<int, MissionMessage> DailyLevelStates
		{
			get
			{
				return message.DailyLevelStates;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<int, MissionMessage>>(message.DailyLevelStates, value, x => { this.message.DailyLevelStates = x; }, enumMessageKey.DailyLevelStates);
			}
		}

		/// <summary>
		/// Reset sets this and UnlockedLevels to 1 through their setters, unlike the dictionaries,
		/// which it clears in place.
		/// </summary>
		public int UnlockedLevelChapters
		{
			get
			{
				return message.UnlockedLevelChapters;
			}
			set
			{
				SetProperty<int>(message.UnlockedLevelChapters, value, x => { message.UnlockedLevelChapters = x; }, enumMessageKey.UnlockedLevelChapters);
			}
		}
		public int UnlockedLevels
		{
			get
			{
				return message.UnlockedLevels;
			}
			set
			{
				SetProperty<int>(message.UnlockedLevels, value, x => { message.UnlockedLevels = x; }, enumMessageKey.UnlockedLevels);
			}
		}

		public int LevelStarAmount
		{
			get
			{
				return message.LevelStarAmount;
			}
			set
			{
				this.SetProperty<int>(message.LevelStarAmount, value, x => { message.LevelStarAmount = x; }, enumMessageKey.LevelStarAmount);
			}
		}

		public uint TutorialFlag { get; set; }
		public int CacheLevelID { get; set; }
		public MissionMessage FirstPaymentMission { get; set; }
		public MissionMessage MonthCardMission { get; set; }
		public System.Collections.Generic.Dictionary<int, MissionMessage> FeatureUnlockMissions { get; set; }

		/// <summary>
		/// The three non-message members get fresh objects here so that they start out non-null.
		/// The message is created last.
		/// </summary>
		public State()
		{
			this.FirstPaymentMission = new MissionMessage();
			this.MonthCardMission = new MissionMessage();
			this.FeatureUnlockMissions = new System.Collections.Generic.Dictionary<int, MissionMessage>();
			this.message = new StateMessageEx();
		}

		/// <summary>
		/// Builds a new buffer from NetworkCore.Instance.Client and writes the message into it, so
		/// that client must exist.
		/// </summary>
		public Lidgren.Network.NetBuffer GetMessageBuffer()
		{
			var buffer = NetworkCore.Instance.Client.CreateMessage();
			this.message.Serialize(buffer);
			return buffer;
		}

		/// <summary>
		/// Sets both unlock counters to 1, then empties FeatureUnlockMissions, LevelStates,
		/// LevelChapterStates and AchievementMissions. Page states, endless data, ad, subscription,
		/// achievement, daily, activity and daily level data are left untouched.
		/// </summary>
		public void Reset()
		{
			UnlockedLevelChapters = 1;
			UnlockedLevels = 1;
			this.FeatureUnlockMissions.Clear();
			this.LevelStates.Clear();
			this.LevelChapterStates.Clear();
			this.AchievementMissions.Clear();
		}

		/// <summary>
		/// Each lookup below calls TryGetValue on its dictionary and returns null when the key is
		/// missing, so callers must check for null.
		/// </summary>
		public LevelMissionMessage GetAchievementMission(int missionID)
		{
			LevelMissionMessage mission = null;
			if (!AchievementMissions.TryGetValue(missionID, out mission))
			{
				return null;
			}
			return mission;
		}

		public LevelChapterState GetLevelChapterState(int chapterID)
		{
			LevelChapterState levelChapterState = null;
			if (!LevelChapterStates.TryGetValue(chapterID, out levelChapterState))
			{
				return null;
			}
			return levelChapterState;
		}

		public LevelPageState GetLevelPageState(int pageID)
		{
			LevelPageState levelPageState = null;
			if (!LevelPageStates.TryGetValue(pageID, out levelPageState))
			{
				return null;
			}
			return levelPageState;
		}

		public LevelState GetLevelState(int levelID)
		{
			LevelState levelState = null;
			if (!LevelStates.TryGetValue(levelID, out levelState))
			{
				return null;
			}
			return levelState;
		}

		/// <summary>
		/// String-keyed, unlike the int-keyed level lookups. A null levelID throws from the
		/// dictionary.
		/// </summary>
		public EndlessLevelState GetEndlessLevelState(string levelID)
		{
			EndlessLevelState levelState = null;
			if (!EndlessLevelStates.TryGetValue(levelID, out levelState))
			{
				return null;
			}
			return levelState;
		}

		/// <summary>
		/// Reads EndlessMissions only. DailyMissions and ActivityMissions have no lookup here and
		/// are read through their properties.
		/// </summary>
		public MissionMessage GetEndlessMission(int missionID)
		{
			MissionMessage mission = null;
			if (!EndlessMissions.TryGetValue(missionID, out mission))
			{
				return null;
			}
			return mission;
		}
	}
}
