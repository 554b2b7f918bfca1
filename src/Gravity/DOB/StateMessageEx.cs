/*
 * Carries level, mission, achievement and subscription state as three int counters plus twelve
 * dictionaries, and writes or reads it on a Lidgren NetBuffer. The counters go through dirty-flag
 * bits: each setter passes its bit index to SetProperty, and Serialize writes only the counters
 * whose bit is set, behind a one-byte mask. The twelve dictionaries follow, each with an
 * underscored twin handed to WriteMessageDictionaryDelta. Deserialize must mirror Serialize's
 * exact order, and it assigns counters through the properties, so received values raise
 * PropertyChanged.
 */
using System.Collections.Generic;
using Gravity.DataBinding;
using Lidgren.Network;

namespace Gravity.DOB
{
	[MessageCodeGeneration(true, true)]
	public class StateMessageEx : MarkableObject, IMessage, INotifyPropertyChanged
	{
		#region Fields

		private int unlockedLevelChapters;
		private int unlockedLevels;
		private int levelStarAmount;

		/// <summary>
		/// These are the collections read and written on the wire. Deserialize passes these
		/// instances to ReadMessageDictionaryDelta, so replacing one through its property redirects
		/// later reads.
		/// </summary>
		private Dictionary<int, LevelChapterState> levelChapterStates;
		private Dictionary<int, LevelPageState> levelPageStates;
		private Dictionary<int, LevelState> levelStates;
		private Dictionary<int, LevelMissionMessage> achievementMissions;
		private Dictionary<string, AdvertisementItemState> adItemStates;
		private Dictionary<string, AchievementMessage> achievements;
		private Dictionary<string, SubscriptionItemState> subscriptionItems;
		private Dictionary<int, MissionMessage> dailyMissions;
		private Dictionary<int, MissionMessage> activityMissions;
		private Dictionary<string, EndlessLevelState> endlessLevelStates;
		private Dictionary<int, MissionMessage> endlessMissions;
		private Dictionary<int, MissionMessage> dailyLevelStates;

		/// <summary>
		/// Underscored twins, created empty, never exposed and never used by Deserialize; each is
		/// only passed as the second argument of WriteMessageDictionaryDelta beside its public
		/// counterpart.
		/// </summary>
		private Dictionary<int, LevelChapterState> _levelChapterStates;
		private Dictionary<int, LevelPageState> _levelPageStates;
		private Dictionary<int, LevelState> _levelStates;
		private Dictionary<int, LevelMissionMessage> _achievementMissions;
		private Dictionary<string, AdvertisementItemState> _adItemStates;
		private Dictionary<string, AchievementMessage> _achievements;
		private Dictionary<string, SubscriptionItemState> _subscriptionItems;
		private Dictionary<int, MissionMessage> _dailyMissions;
		private Dictionary<int, MissionMessage> _activityMissions;
		private Dictionary<string, EndlessLevelState> _endlessLevelStates;
		private Dictionary<int, MissionMessage> _endlessMissions;
		private Dictionary<int, MissionMessage> _dailyLevelStates;

		#endregion Fields

		#region Properties

		public int UnlockedLevelChapters
		{
			get { return unlockedLevelChapters; }
			// The third SetProperty argument is the bit index that Serialize tests: 0 here, 1 for
			// UnlockedLevels and 2 for LevelStarAmount. A new counter needs the next free index,
			// up to 7, because the mask is written as one byte. NotifyPropertyChanged runs on
			// every set, whatever SetProperty does.
			set { this.SetProperty(ref unlockedLevelChapters, value, 0); NotifyPropertyChanged("UnlockedLevelChapters"); }
		}

		public int UnlockedLevels
		{
			get { return unlockedLevels; }
			set { this.SetProperty(ref unlockedLevels, value, 1); NotifyPropertyChanged("UnlockedLevels"); }
		}

		public int LevelStarAmount
		{
			get { return levelStarAmount; }
			set { this.SetProperty(ref levelStarAmount, value, 2); NotifyPropertyChanged("LevelStarAmount"); }
		}

		/// <summary>
		/// Dictionary setters raise no PropertyChanged and pass no bit index; they only replace the
		/// reference, leaving the underscored twin as it is.
		/// </summary>
		public Dictionary<int, LevelChapterState> LevelChapterStates
		{
			get { return levelChapterStates; }
			set { levelChapterStates = value; }
		}

		public Dictionary<int, LevelPageState> LevelPageStates
		{
			get { return levelPageStates; }
			set { levelPageStates = value; }
		}

		public Dictionary<int, LevelState> LevelStates
		{
			get { return levelStates; }
			set { levelStates = value; }
		}

		public Dictionary<int, LevelMissionMessage> AchievementMissions
		{
			get { return achievementMissions; }
			set { achievementMissions = value; }
		}

		public Dictionary<string, AdvertisementItemState> AdItemStates
		{
			get { return adItemStates; }
			set { adItemStates = value; }
		}

		public Dictionary<string, AchievementMessage> Achievements
		{
			get { return achievements; }
			set { achievements = value; }
		}

		public Dictionary<string, SubscriptionItemState> SubscriptionItems
		{
			get { return subscriptionItems; }
			set { subscriptionItems = value; }
		}

		public Dictionary<int, MissionMessage> DailyMissions
		{
			get { return dailyMissions; }
			set { dailyMissions = value; }
		}

		public Dictionary<int, MissionMessage> ActivityMissions
		{
			get { return activityMissions; }
			set { activityMissions = value; }
		}

		public Dictionary<string, EndlessLevelState> EndlessLevelStates
		{
			get { return endlessLevelStates; }
			set { endlessLevelStates = value; }
		}

		public Dictionary<int, MissionMessage> EndlessMissions
		{
			get { return endlessMissions; }
			set { endlessMissions = value; }
		}

		public Dictionary<int, MissionMessage> DailyLevelStates
		{
			get { return dailyLevelStates; }
			set { dailyLevelStates = value; }
		}

		#endregion Properties

		public StateMessageEx()
		{
			levelChapterStates = new Dictionary<int, LevelChapterState>();
			levelPageStates = new Dictionary<int, LevelPageState>();
			levelStates = new Dictionary<int, LevelState>();
			achievementMissions = new Dictionary<int, LevelMissionMessage>();
			adItemStates = new Dictionary<string, AdvertisementItemState>();
			achievements = new Dictionary<string, AchievementMessage>();
			subscriptionItems = new Dictionary<string, SubscriptionItemState>();
			dailyMissions = new Dictionary<int, MissionMessage>();
			activityMissions = new Dictionary<int, MissionMessage>();
			endlessLevelStates = new Dictionary<string, EndlessLevelState>();
			endlessMissions = new Dictionary<int, MissionMessage>();
			dailyLevelStates = new Dictionary<int, MissionMessage>();

			_levelChapterStates = new Dictionary<int, LevelChapterState>();
			_levelPageStates = new Dictionary<int, LevelPageState>();
			_levelStates = new Dictionary<int, LevelState>();
			_achievementMissions = new Dictionary<int, LevelMissionMessage>();
			_adItemStates = new Dictionary<string, AdvertisementItemState>();
			_achievements = new Dictionary<string, AchievementMessage>();
			_subscriptionItems = new Dictionary<string, SubscriptionItemState>();
			_dailyMissions = new Dictionary<int, MissionMessage>();
			_activityMissions = new Dictionary<int, MissionMessage>();
			_endlessLevelStates = new Dictionary<string, EndlessLevelState>();
			_endlessMissions = new Dictionary<int, MissionMessage>();
			_dailyLevelStates = new Dictionary<int, MissionMessage>();
		}

		public void Serialize(NetBuffer buffer)
		{
			// The mask is cast to a byte, so only its low eight bits reach the reader. For
			// example, dirtyFlags 5 (binary 101) writes byte 5, then UnlockedLevelChapters and
			// LevelStarAmount as Int32, and skips UnlockedLevels.
			buffer.Write((byte)dirtyFlags);
			if ((dirtyFlags & 1 << 0) != 0)
				buffer.Write(UnlockedLevelChapters);
			if ((dirtyFlags & 1 << 1) != 0)
				buffer.Write(UnlockedLevels);
			if ((dirtyFlags & 1 << 2) != 0)
				buffer.Write(LevelStarAmount);
			// Cleared after the counters are written and before the dictionaries, so a later
			// Serialize sends no counter until its bit is set again.
			dirtyFlags = 0;

			// The dictionary order here fixes the wire layout and must match the twelve reads in
			// Deserialize one for one.
			buffer.WriteMessageDictionaryDelta(levelChapterStates, _levelChapterStates);
			buffer.WriteMessageDictionaryDelta(levelPageStates, _levelPageStates);
			buffer.WriteMessageDictionaryDelta(levelStates, _levelStates);
			buffer.WriteMessageDictionaryDelta(achievementMissions, _achievementMissions);
			buffer.WriteMessageDictionaryDelta(adItemStates, _adItemStates);
			buffer.WriteMessageDictionaryDelta(achievements, _achievements);
			buffer.WriteMessageDictionaryDelta(subscriptionItems, _subscriptionItems);
			buffer.WriteMessageDictionaryDelta(dailyMissions, _dailyMissions);
			buffer.WriteMessageDictionaryDelta(activityMissions, _activityMissions);
			buffer.WriteMessageDictionaryDelta(endlessLevelStates, _endlessLevelStates);
			buffer.WriteMessageDictionaryDelta(endlessMissions, _endlessMissions);
			buffer.WriteMessageDictionaryDelta(dailyLevelStates, _dailyLevelStates);

		}

		public void Deserialize(NetBuffer buffer)
		{
			// Mirrors the mask byte from Serialize. With byte 5 it reads two Int32 values, into
			// UnlockedLevelChapters and then LevelStarAmount, and leaves UnlockedLevels untouched.
			int dirtyArray = buffer.ReadByte();
			if ((dirtyArray & 1 << 0) != 0)
				UnlockedLevelChapters = buffer.ReadInt32();
			if ((dirtyArray & 1 << 1) != 0)
				UnlockedLevels = buffer.ReadInt32();
			if ((dirtyArray & 1 << 2) != 0)
				LevelStarAmount = buffer.ReadInt32();

			// Only the current public dictionaries are read into; the underscored twins are not
			// touched on this side.
			buffer.ReadMessageDictionaryDelta(levelChapterStates);
			buffer.ReadMessageDictionaryDelta(levelPageStates);
			buffer.ReadMessageDictionaryDelta(levelStates);
			buffer.ReadMessageDictionaryDelta(achievementMissions);
			buffer.ReadMessageDictionaryDelta(adItemStates);
			buffer.ReadMessageDictionaryDelta(achievements);
			buffer.ReadMessageDictionaryDelta(subscriptionItems);
			buffer.ReadMessageDictionaryDelta(dailyMissions);
			buffer.ReadMessageDictionaryDelta(activityMissions);
			buffer.ReadMessageDictionaryDelta(endlessLevelStates);
			buffer.ReadMessageDictionaryDelta(endlessMissions);
			buffer.ReadMessageDictionaryDelta(dailyLevelStates);
		}

		public event System.Action<object, string> PropertyChanged;

		/// <summary>
		/// Copies the event to a local first, so a handler removed between the null check and the
		/// call cannot cause a null invocation.
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, propertyName);
			}
		}
	}
}
