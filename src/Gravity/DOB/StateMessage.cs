/*
 * Aggregates the player's progress: three counters sent as a flagged delta, plus twelve keyed
 * collections of level, mission, achievement, advertisement, subscription and endless-mode
 * entries. Serialize writes the one-byte counter mask and flagged counters, clears the mask, then
 * always calls WriteMessageDictionaryDelta for each collection along with a matching private
 * companion dictionary. Deserialize reads the counters through their setters, then passes each
 * collection in the same order to ReadMessageDictionaryDelta. Collection instances are created
 * once and exposed through getter-only properties, so callers always see the instances that get
 * serialized.
 */
using System;
using Gravity.DataBinding;
using Lidgren.Network;
using Gravity.Code;

namespace Gravity.DOB
{
	[MessageCodeGeneration(true, true)]
	public class StateMessage : MarkableObject, IMessage, INotifyPropertyChanged
	{
		/// <summary>
		/// These are the twelve collections that Deserialize fills and the getter-only properties
		/// below expose. They are assigned only in the constructor.
		/// </summary>
		private ObservableDictionary<Int32, LevelChapterState> levelChapterStates;
		private ObservableDictionary<Int32, LevelPageState> levelPageStates;
		private ObservableDictionary<Int32, LevelState> levelStates;
		private ObservableDictionary<Int32, LevelMissionMessage> achievementMissions;
		private ObservableDictionary<String, AdvertisementItemState> adItemStates;
		private ObservableDictionary<String, AchievementMessage> achievements;
		private ObservableDictionary<String, SubscriptionItemState> subscriptionItems;
		private ObservableDictionary<Int32, MissionMessage> dailyMissions;
		private ObservableDictionary<Int32, MissionMessage> activityMissions;
		private ObservableDictionary<String, EndlessLevelState> endlessLevelStates;
		private ObservableDictionary<Int32, MissionMessage> endlessMissions;
		private ObservableDictionary<Int32, MissionMessage> dailyLevelStates;

		/// <summary>
		/// Companion dictionaries, one per collection, are used only as the second argument to
		/// WriteMessageDictionaryDelta in Serialize. Deserialize never touches them, and no other
		/// member here reads or fills them.
		/// </summary>
		private System.Collections.Generic.Dictionary<Int32, LevelChapterState> _levelChapterStates;
        private System.Collections.Generic.Dictionary<Int32, LevelPageState> _levelPageStates;
        private System.Collections.Generic.Dictionary<Int32, LevelState> _levelStates;
        private System.Collections.Generic.Dictionary<Int32, LevelMissionMessage> _achievementMissions;
        private System.Collections.Generic.Dictionary<String, AdvertisementItemState> _adItemStates;
        private System.Collections.Generic.Dictionary<String, AchievementMessage> _achievements;
        private System.Collections.Generic.Dictionary<String, SubscriptionItemState> _subscriptionItems;
        private System.Collections.Generic.Dictionary<Int32, MissionMessage> _dailyMissions;
        private System.Collections.Generic.Dictionary<Int32, MissionMessage> _activityMissions;
        private System.Collections.Generic.Dictionary<String, EndlessLevelState> _endlessLevelStates;
        private System.Collections.Generic.Dictionary<Int32, MissionMessage> _endlessMissions;
        private ObservableDictionary<Int32, MissionMessage> _dailyLevelStates;

		/// <summary>
		/// Scalar counters in slots 0 to 2, flagged by bits 0x01, 0x02 and 0x04.
		/// </summary>
		private Int32 unlockedLevelChapters;
		private Int32 unlockedLevels;
		private Int32 levelStarAmount;

		/// <summary>
		/// C'tor.
		/// </summary>
		public StateMessage()
		{
			// Every collection starts empty rather than null, so each delta call in Serialize and
			// Deserialize always receives an instance.
			levelChapterStates = new ObservableDictionary<Int32, LevelChapterState>();
			levelPageStates = new ObservableDictionary<Int32, LevelPageState>();
			levelStates = new ObservableDictionary<Int32, LevelState>();
			achievementMissions = new ObservableDictionary<Int32, LevelMissionMessage>();
			adItemStates = new ObservableDictionary<String, AdvertisementItemState>();
			achievements = new ObservableDictionary<String, AchievementMessage>();
			subscriptionItems = new ObservableDictionary<String, SubscriptionItemState>();
			dailyMissions = new ObservableDictionary<Int32, MissionMessage>();
			activityMissions = new ObservableDictionary<Int32, MissionMessage>();
			endlessLevelStates = new ObservableDictionary<String, EndlessLevelState>();
			endlessMissions = new ObservableDictionary<Int32, MissionMessage>();
            dailyLevelStates = new ObservableDictionary<Int32, MissionMessage>();

			// Each companion starts empty and is paired, in Serialize, with the collection of the
			// matching name.
			_levelChapterStates = new System.Collections.Generic.Dictionary<Int32, LevelChapterState>();
            _levelPageStates = new System.Collections.Generic.Dictionary<Int32, LevelPageState>();
            _levelStates = new System.Collections.Generic.Dictionary<Int32, LevelState>();
            _achievementMissions = new System.Collections.Generic.Dictionary<Int32, LevelMissionMessage>();
            _adItemStates = new System.Collections.Generic.Dictionary<String, AdvertisementItemState>();
            _achievements = new System.Collections.Generic.Dictionary<String, AchievementMessage>();
            _subscriptionItems = new System.Collections.Generic.Dictionary<String, SubscriptionItemState>();
            _dailyMissions = new System.Collections.Generic.Dictionary<Int32, MissionMessage>();
            _activityMissions = new System.Collections.Generic.Dictionary<Int32, MissionMessage>();
            _endlessLevelStates = new System.Collections.Generic.Dictionary<String, EndlessLevelState>();
            _endlessMissions = new System.Collections.Generic.Dictionary<Int32, MissionMessage>();
            _dailyLevelStates = new ObservableDictionary<Int32, MissionMessage>();
		}

		/// <summary>
		/// Like the other two counters, the setter raises PropertyChanged on every assignment,
		/// including ones made by Deserialize.
		/// </summary>
		public Int32 UnlockedLevelChapters
		{
			get
			{
				return unlockedLevelChapters;
			}
			set
			{
				this.SetProperty(ref unlockedLevelChapters, value, 0);
				NotifyPropertyChanged("UnlockedLevelChapters");
			}
		}

		public Int32 UnlockedLevels
		{
			get
			{
				return unlockedLevels;
			}
			set
			{
				this.SetProperty(ref unlockedLevels, value, 1);
				NotifyPropertyChanged("UnlockedLevels");
			}
		}

		public Int32 LevelStarAmount
		{
			get
			{
				return levelStarAmount;
			}
			set
			{
				this.SetProperty(ref levelStarAmount, value, 2);
				NotifyPropertyChanged("LevelStarAmount");
			}
		}

		public void Serialize(Lidgren.Network.NetBuffer buffer)
		{
			// Example: with only UnlockedLevels changed, the mask byte is 0x02 and one Int32
			// follows. With nothing changed it is 0x00 and no counter follows, but the collection
			// data is still written after it.
			buffer.Write((Byte)dirtyFlags);
			if ((dirtyFlags & 0x00000001) != 0)
			{
				buffer.Write(UnlockedLevelChapters);
			}

			if ((dirtyFlags & 0x00000002) != 0)
			{
				buffer.Write(UnlockedLevels);
			}

			if ((dirtyFlags & 0x00000004) != 0)
			{
				buffer.Write(LevelStarAmount);
			}


			// The mask is cleared before the collections are written, so it covers only the three
			// counters. The twelve calls below run on every Serialize regardless of it.
			this.dirtyFlags = 0;
			
			// The order and key and value types of these twelve calls form the wire layout.
			// Deserialize repeats them in the same sequence, so adding, removing or moving a
			// collection must change both methods together.
			buffer.WriteMessageDictionaryDelta<Int32, LevelChapterState>(levelChapterStates, _levelChapterStates);
            buffer.WriteMessageDictionaryDelta<Int32, LevelPageState>(levelPageStates, _levelPageStates);
            buffer.WriteMessageDictionaryDelta<Int32, LevelState>(levelStates, _levelStates);
            buffer.WriteMessageDictionaryDelta<Int32, LevelMissionMessage>(achievementMissions, _achievementMissions);
            buffer.WriteMessageDictionaryDelta<String, AdvertisementItemState>(adItemStates, _adItemStates);
            buffer.WriteMessageDictionaryDelta<String, AchievementMessage>(achievements, _achievements);
            buffer.WriteMessageDictionaryDelta<String, SubscriptionItemState>(subscriptionItems, _subscriptionItems);
            buffer.WriteMessageDictionaryDelta<Int32, MissionMessage>(dailyMissions, _dailyMissions);
            buffer.WriteMessageDictionaryDelta<Int32, MissionMessage>(activityMissions, _activityMissions);
            buffer.WriteMessageDictionaryDelta<String, EndlessLevelState>(endlessLevelStates, _endlessLevelStates);
            buffer.WriteMessageDictionaryDelta<Int32, MissionMessage>(endlessMissions, _endlessMissions);
            buffer.WriteMessageDictionaryDelta<Int32, MissionMessage>(dailyLevelStates, _dailyLevelStates);
        }

		public void Deserialize(Lidgren.Network.NetBuffer buffer)
		{

			// The counters come first because Serialize writes them before any collection data.
			var dirtyFlags = buffer.ReadByte();

			if ((dirtyFlags & 0x00000001) != 0)
			{
				UnlockedLevelChapters = buffer.ReadInt32();
			}

			if ((dirtyFlags & 0x00000002) != 0)
			{
				UnlockedLevels = buffer.ReadInt32();
			}

			if ((dirtyFlags & 0x00000004) != 0)
			{
				LevelStarAmount = buffer.ReadInt32();
			}

			
			// Each call receives the existing observable instance. The field is not passed by ref
			// and is never reassigned, so whatever the call reads can only land in that same
			// instance.
			buffer.ReadMessageDictionaryDelta<Int32, LevelChapterState>(levelChapterStates);
            buffer.ReadMessageDictionaryDelta<Int32, LevelPageState>(levelPageStates);
            buffer.ReadMessageDictionaryDelta<Int32, LevelState>(levelStates);
            buffer.ReadMessageDictionaryDelta<Int32, LevelMissionMessage>(achievementMissions);
            buffer.ReadMessageDictionaryDelta<String, AdvertisementItemState>(adItemStates);
            buffer.ReadMessageDictionaryDelta<String, AchievementMessage>(achievements);
            buffer.ReadMessageDictionaryDelta<String, SubscriptionItemState>(subscriptionItems);
            buffer.ReadMessageDictionaryDelta<Int32, MissionMessage>(dailyMissions);
            buffer.ReadMessageDictionaryDelta<Int32, MissionMessage>(activityMissions);
            buffer.ReadMessageDictionaryDelta<String, EndlessLevelState>(endlessLevelStates);
            buffer.ReadMessageDictionaryDelta<Int32, MissionMessage>(endlessMissions);
            // This twelfth read must stay last to match the final write in Serialize.
            buffer.ReadMessageDictionaryDelta<Int32, MissionMessage>(dailyLevelStates);
        }
		/// <summary>
		/// Property değiştiğinde haber ver.
		/// </summary>
		/// <param name="propertyName">Hangi property.</param>
		protected void NotifyPropertyChanged(String propertyName)
		{
			// Listeners receive only the property name; the old and new values are not passed.
			if (PropertyChanged != null)
				PropertyChanged(this, propertyName);
		}

		/// <summary>
		/// Herhangi bir property değiştiğinde tetiklenen event.
		/// </summary>
		public event Action<object, string> PropertyChanged;

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<Int32, LevelChapterState> LevelChapterStates
		{
			// Getter only: callers can change the contents but cannot replace the instance that
			// Serialize and Deserialize work on.
			get { return levelChapterStates; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<Int32, LevelPageState> LevelPageStates
		{
			get { return levelPageStates; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<Int32, LevelState> LevelStates
		{
			get { return levelStates; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<Int32, LevelMissionMessage> AchievementMissions
		{
			get { return achievementMissions; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<String, AdvertisementItemState> AdItemStates
		{
			get { return adItemStates; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<String, AchievementMessage> Achievements
		{
			get { return achievements; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<String, SubscriptionItemState> SubscriptionItems
		{
			get { return subscriptionItems; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<Int32, MissionMessage> DailyMissions
		{
			get { return dailyMissions; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<Int32, MissionMessage> ActivityMissions
		{
			get { return activityMissions; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<String, EndlessLevelState> EndlessLevelStates
		{
			get { return endlessLevelStates; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<Int32, MissionMessage> EndlessMissions
		{
			get { return endlessMissions; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public ObservableDictionary<Int32, MissionMessage> DailyLevelStates
        {
            // This is the instance the twelfth delta call in Serialize writes and in Deserialize
            // reads.
            get { return dailyLevelStates; }
        }
    }
}
