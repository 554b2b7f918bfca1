/*
 * Turns incoming Lidgren network messages into typed C# events for the rest of the client. The
 * constructor builds a NetworkMessageHandlers table and fills it in RegisterHandlers, pairing each
 * numeric message type it lists with a private parsing method. Most parsers read their fields from
 * the message in wire order, cast the integers to the matching result enums and raise the public
 * event if anything has subscribed. The push parsers instead hand the message itself on, and one
 * parser reads nothing at all. Public Raise methods fire the same events from values already in
 * hand, with no message involved. A single shared instance is reached through Instance and built
 * lazily by the nested holder class.
 */
using System;
using System.Security;
using System.Reflection;
using Lidgren.Network;

/*
 * A client service is responsible for handling communications with game server.
 */
namespace Gravity.DOB
{
    /// <summary>
    /// Holds no per-request state. The only mutable data is the handler table filled once at
    /// construction, the event subscriber lists and the ServerService reference.
    /// </summary>
    public class ClientService {
        /// <summary>
        /// Set only through the ServerService property. Nothing in this class reads it, so it stays
        /// null until some caller assigns it.
        /// </summary>
        private IServerService serverService;
        
		/// <summary>
		/// Internal so that code elsewhere in the assembly can reach the filled table. The
		/// constructor assigns it before RegisterHandlers runs, and RegisterHandler writes into it.
		/// </summary>
		internal NetworkMessageHandlers handlers;
		
		/// <summary>
		/// Private, so the only instance is the one the Nested holder creates. The table must exist
		/// before RegisterHandlers runs, because every RegisterHandler call dereferences handlers;
		/// swapping the two lines would throw a NullReferenceException on the first registration.
		/// </summary>
		private ClientService() {	
			handlers = new NetworkMessageHandlers();
			RegisterHandlers();
		}
		
		/// <summary>
		/// Raised both by the NotifyError parser and by RaiseNotifyErrorEvent, so subscribers
		/// cannot tell a server-sent error from a locally raised one.
		/// </summary>
		public event System.Action<ServerError> NotifyErrorEvent;
		
        /// <summary>
        /// The string argument is the session id, read from the message right after the result
        /// code.
        /// </summary>
        public event System.Action<LoginResult, string> ReplyLoginEvent;
        public event System.Action<LoginResult> ReplyLogoutEvent;
        public event System.Action<InventoryResult, int, string> ReplyBuyShopItemEvent;
		
		/// <summary>
		/// The three push events carry the raw incoming message typed as NetBuffer, so subscribers
		/// do their own decoding.
		/// </summary>
		public event System.Action<NetBuffer> PushPlayerDataEvent;
        public event System.Action<NetBuffer> PushInventoryDataEvent;
        public event System.Action<NetBuffer> PushStateDataEvent;
        public event System.Action<InventoryResult, ItemType> ReplyBuyItemEvent;
        public event System.Action<HintItemResult> ReplyUseHintItemEvent;
        public event System.Action<HintItemResult> ReplyUseStepItemEvent;
        public event System.Action<HintItemResult> ReplyUseStillItemEvent;
        public event System.Action<SelectionResult> ReplyRemoveCharacterNewFlagEvent;
		public event System.Action<SelectionResult> ReplySelectCharacterEvent;
		public event System.Action<LevelResult> ReplyStartStoryLevelEvent;
        public event System.Action<LevelResult, LevelEndReplyMessage> ReplyEndStoryLevelEvent;
        public event System.Action<LevelResult> ReplyUnlockLevelPageEvent;
		public event System.Action<LevelResult> ReplyUnlockLevelEvent;
        public event System.Action<LevelResult> ReplySetLevelChapterUnlockStateEvent;
        public event System.Action<TutorialResult, int> ReplySetTutorialStateEvent;
		public event System.Action<TutorialResult, int> ReplyGetTutorialStateEvent;
		public event System.Action<CurrencyType, int> NotifyPaymentErrorEvent;
        public event System.Action<string, int> NotifyUseFragmentErrorEvent;
		public event System.Action<TutorialResult, uint> ReplySetTriggerTutorialStateEvent;
		public event System.Action<uint> ReplyGetTriggerTutorialStateEvent;
        /// <summary>
        /// Takes no arguments because its parser reads nothing from the message.
        /// </summary>
        public event System.Action ReplyGetViewAdCountDownEvent;
        public event System.Action<ViewAdResult, ViewAdReplyMessage> ReplyViewAdEvent;
        public event System.Action<int> ReplyGetLastLevelIDEvent;
        public event System.Action<FreeRewardResult> ReplyClaimFreeRewardEvent;
        public event System.Action<TimeSpan, bool> ReplyGetClaimFreeRewardCountDownEvent;
        public event System.Action<LevelResult> ReplySetOperaPlayFlagEvent;
        public event System.Action<LevelResult, string> ReplyUnlockChapterEvent;
        public event System.Action<LevelResult> ReplyClaimLevelPageRewardEvent;
        public event System.Action<FacebookResult, string> ReplyInviteFacebookFriendEvent;
        public event System.Action<TimeSpan, bool> ReplyGetInviteFacebookFriendCountDownEvent;
        public event System.Action<FacebookResult, string> ReplyFacebookShareEvent;
        public event System.Action<string, SubscriptionResult> ReplyStartSubscriptionItemEvent;
        public event System.Action<MissionResult, ClaimDailyRewardType> ReplyClaimDailyRewardEvent;
        public event System.Action<MissionResult> ReplyClaimDailyMissionRewardEvent;
        public event System.Action<MissionResult> ReplyClaimActivityMissionEvent;
        public event System.Action<MissionResult> ReplyRefreshDailyMissionEvent;
        public event System.Action<LevelResult> ReplyStartEndlessLevelEvent;
        public event System.Action<LevelResult, LevelEndReplyMessage> ReplyEndEndlessLevelEvent;
        public event System.Action<MissionResult, int> ReplyClaimEndlessMissionEvent;
        public event System.Action<string> ReplyGotEndlessNewCardEvent;
        public event System.Action<LevelResult> ReplySetEndlessOperaPlayFlagEvent;
        public event System.Action<MonthCardRewardResult> ReplyClaimMonthCardRewardEvent;
        public event System.Action<GachaboxResult, GachaboxReplyMessage> ReplyOpenGachaboxEvent;
        public event System.Action<SelectionResult> ReplySelectPetEvent;
        public event System.Action<LevelResult, int> ReplyStartDailyLevelEvent;
        public event System.Action<LevelResult> ReplyEndDailyLevelEvent;
        public event System.Action<MissionResult> ReplyClaimDailyLevelEvent;
        public event System.Action<GachaboxResult> ReplyClaimRandomEntryEvent;
        
        /// <summary>
        /// Each call pairs a literal message-type key with the method that decodes that message's
        /// payload. The literals are int constants that C# converts implicitly to ushort only when
        /// they fit in 0 to 65535, so 65527 compiles but a key of 65536 would not. Renaming a
        /// method here is harmless. Changing a number changes the key the parser is stored under.
        /// </summary>
        private void RegisterHandlers() {
			RegisterHandler(12565, NotifyError);
			RegisterHandler(60295, ReplyLogin);
			RegisterHandler(46145, ReplyLogout);
			RegisterHandler(39359, ReplyBuyShopItem);
			RegisterHandler(10033, PushPlayerData);
            RegisterHandler(65508, PushInventoryData);
            RegisterHandler(27345, PushStateData);
            RegisterHandler(64934, ReplyBuyItem);
            RegisterHandler(39977, ReplyUseHintItem);
            RegisterHandler(39252, ReplyUseStepItem);
            RegisterHandler(57472, ReplyUseStillItem);
            RegisterHandler(63573, ReplyRemoveCharacterNewFlag);
			RegisterHandler(18235, ReplySelectCharacter);
			RegisterHandler(110, ReplyStartStoryLevel);
            RegisterHandler(6836, ReplyEndStoryLevel);
            RegisterHandler(21256, ReplyUnlockLevelPage);
			RegisterHandler(24051, ReplyUnlockLevel);
            RegisterHandler(44833, ReplySetLevelChapterUnlockState);
			RegisterHandler(19462, ReplySetTutorialState);
			RegisterHandler(17161, ReplyGetTutorialState);
			RegisterHandler(62368, NotifyPaymentError);
            RegisterHandler(21389, NotifyUseFragmentError);
			RegisterHandler(13777, ReplySetTriggerTutorialState);
			RegisterHandler(51758, ReplyGetTriggerTutorialState);
            RegisterHandler(25252, ReplyGetViewAdCountDown);
            RegisterHandler(15709, ReplyViewAd);
            RegisterHandler(26246, ReplyGetLastLevelID);
            RegisterHandler(40965, ReplyClaimFreeReward);
            RegisterHandler(26676, ReplyGetClaimFreeRewardCountDown);
            RegisterHandler(30496, ReplySetOperaPlayFlag);
            RegisterHandler(26912, ReplyUnlockChapter);
            RegisterHandler(45236, ReplyClaimLevelPageReward);
            RegisterHandler(15048, ReplyInviteFacebookFriend);
            RegisterHandler(60600, ReplyGetInviteFacebookFriendCountDown);
            RegisterHandler(54943, ReplyFacebookShare);
            RegisterHandler(65527, ReplyStartSubscriptionItem);
            RegisterHandler(3026, ReplyClaimDailyReward);
            RegisterHandler(34850, ReplyClaimDailyMissionReward);
            RegisterHandler(54867, ReplyClaimActivityMission);
            RegisterHandler(2246, ReplyRefreshDailyMission);
            RegisterHandler(55678, ReplyStartEndlessLevel);
            RegisterHandler(29348, ReplyEndEndlessLevel);
            RegisterHandler(63061, ReplyClaimEndlessMission);
            RegisterHandler(55595, ReplyGotEndlessNewCard);
            RegisterHandler(60717, ReplySetEndlessOperaPlayFlag);
            RegisterHandler(1879, ReplyClaimMonthCardReward);
            RegisterHandler(10062, ReplyOpenGachabox);
            RegisterHandler(38131, ReplySelectPet);
            RegisterHandler(62546, ReplyStartDailyLevel);
            RegisterHandler(61064, ReplyEndDailyLevel);
            RegisterHandler(38916, ReplyClaimDailyLevel);
            RegisterHandler(19866, ReplyClaimRandomEntry);
		}

        /// <summary>
        /// ServerError comes from a plain int cast, which C# never range-checks. A code with no
        /// named member still reaches subscribers as a numeric enum value. The same holds for every
        /// enum cast in the parsers below.
        /// </summary>
        private void NotifyError(NetIncomingMessage im) {
			var result = (ServerError) im.ReadInt32();
			if(NotifyErrorEvent != null)
			{
				NotifyErrorEvent(result);
			}
        }
    
    	/// <summary>
    	/// Reads the result as a 32-bit int and then the session string. Lidgren reads advance the
    	/// message's read position, so the two reads must stay in the order the sender wrote them.
    	/// Reading the string first would misinterpret the int's bits.
    	/// </summary>
    	private void ReplyLogin(NetIncomingMessage im) {
			var result = (LoginResult) im.ReadInt32();
            var sessionId = im.ReadString();
			if (ReplyLoginEvent != null) {
                ReplyLoginEvent(result, sessionId);
            }
        }
        
		/// <summary>
		/// Reuses LoginResult for the logout reply and reads only that one int.
		/// </summary>
		private void ReplyLogout(NetIncomingMessage im)
		{
			var result = (LoginResult) im.ReadInt32();
			if(ReplyLogoutEvent != null)
			{
				ReplyLogoutEvent(result);
			}
		}

        /// <summary>
        /// Payload order is result int, then item id int, then error string. The payload is
        /// consumed even when nobody subscribes; the values are then simply dropped.
        /// </summary>
        private void ReplyBuyShopItem(NetIncomingMessage im)
        {
            var result = (InventoryResult) im.ReadInt32();
            var id = im.ReadInt32();
            var error = im.ReadString();

            if (ReplyBuyShopItemEvent != null)
            {
                ReplyBuyShopItemEvent(result, id, error);
            }
        }
        
        /// <summary>
        /// Passes the same message object to every subscriber without reading from it. Lidgren
        /// keeps the read position inside the buffer object, so when two handlers are attached, the
        /// second starts reading wherever the first stopped.
        /// </summary>
        private void PushPlayerData(NetIncomingMessage im)
		{
			NetBuffer buffer = im;
			if(PushPlayerDataEvent != null)
			{
				PushPlayerDataEvent(buffer);
			}
		}

        /// <summary>
        /// Same pattern as PushPlayerData. Subscribers share one buffer and its read position.
        /// </summary>
        private void PushInventoryData(NetIncomingMessage im)
        {
            NetBuffer buffer = im;
            if (PushInventoryDataEvent != null)
            {
                PushInventoryDataEvent(buffer);
            }
        }

        /// <summary>
        /// Same pattern as the other push parsers. Nothing here moves the read position before
        /// subscribers get the buffer.
        /// </summary>
        private void PushStateData(NetIncomingMessage im)
        {
            NetBuffer buffer = im;
            if (PushStateDataEvent != null)
            {
                PushStateDataEvent(buffer);
            }
        }

        /// <summary>
        /// Reads two ints in order, the result and then the item type, casting each to its enum
        /// without validation.
        /// </summary>
        private void ReplyBuyItem(NetIncomingMessage im)
        {
            var result = (InventoryResult)im.ReadInt32();
            var itemType = (ItemType)im.ReadInt32();

            if (ReplyBuyItemEvent != null)
            {
                ReplyBuyItemEvent(result, itemType);
            }
        }

        /// <summary>
        /// This parser and the step and still item parsers below all decode a single HintItemResult
        /// int. They differ only in which event they raise.
        /// </summary>
        private void ReplyUseHintItem(NetIncomingMessage im)
        {
            var result = (HintItemResult)im.ReadInt32();

            if (ReplyUseHintItemEvent != null)
            {
                ReplyUseHintItemEvent(result);
            }
        }

        private void ReplyUseStepItem(NetIncomingMessage im)
        {
            var result = (HintItemResult)im.ReadInt32();

            if (ReplyUseStepItemEvent != null)
            {
                ReplyUseStepItemEvent(result);
            }
        }

        private void ReplyUseStillItem(NetIncomingMessage im)
        {
            var result = (HintItemResult)im.ReadInt32();

            if (ReplyUseStillItemEvent != null)
            {
                ReplyUseStillItemEvent(result);
            }
        }

        /// <summary>
        /// Reads one SelectionResult, the same enum the character and pet selection replies use.
        /// </summary>
        private void ReplyRemoveCharacterNewFlag(NetIncomingMessage im)
        {
            var result = (SelectionResult)im.ReadInt32();

            if (ReplyRemoveCharacterNewFlagEvent != null)
            {
                ReplyRemoveCharacterNewFlagEvent(result);
            }
        }

        private void ReplySelectCharacter(NetIncomingMessage im)
        {
            var result = (SelectionResult)im.ReadInt32();

            if (ReplySelectCharacterEvent != null)
            {
                ReplySelectCharacterEvent(result);
            }
        }

        /// <summary>
        /// The start reply carries only a result code. The matching end reply also carries a
        /// LevelEndReplyMessage.
        /// </summary>
        private void ReplyStartStoryLevel(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            if (ReplyStartStoryLevelEvent != null)
            {
                ReplyStartStoryLevelEvent(result);
            }
        }

        /// <summary>
        /// The object is read after the result int with ReadObject for LevelEndReplyMessage, then
        /// cast. The same type and order are used by ReplyEndEndlessLevel.
        /// </summary>
        private void ReplyEndStoryLevel(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            var reply = (LevelEndReplyMessage)im.ReadObject(typeof(LevelEndReplyMessage));
            if (ReplyEndStoryLevelEvent != null)
            {
                ReplyEndStoryLevelEvent(result, reply);
            }
        }

        /// <summary>
        /// Like the other LevelResult-only replies, this reads exactly one int.
        /// </summary>
        private void ReplyUnlockLevelPage(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            if (ReplyUnlockLevelPageEvent != null)
            {
                ReplyUnlockLevelPageEvent(result);
            }
        }

        private void ReplyUnlockLevel(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            if (ReplyUnlockLevelEvent != null)
            {
                ReplyUnlockLevelEvent(result);
            }
        }

        /// <summary>
        /// Reads one LevelResult int and forwards it unchanged.
        /// </summary>
        private void ReplySetLevelChapterUnlockState(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            if (ReplySetLevelChapterUnlockStateEvent != null)
            {
                ReplySetLevelChapterUnlockStateEvent(result);
            }
        }

        /// <summary>
        /// Result comes first, then a signed int state. The get variant below has the identical
        /// layout, so the two parsers read the same way.
        /// </summary>
        private void ReplySetTutorialState(NetIncomingMessage im)
		{
			var result = (TutorialResult) im.ReadInt32();
			var state = im.ReadInt32();
			if(ReplySetTutorialStateEvent != null)
			{
				ReplySetTutorialStateEvent(result, state);
			}
		}
		
		private void ReplyGetTutorialState(NetIncomingMessage im)
		{
			var result = (TutorialResult) im.ReadInt32();
			var state = im.ReadInt32();
			if(ReplyGetTutorialStateEvent != null)
			{
				ReplyGetTutorialStateEvent(result, state);
			}
		}

		/// <summary>
		/// Reads a currency enum and then an int amount. Neither is checked, so a negative amount
		/// passes through as is.
		/// </summary>
		private void NotifyPaymentError(NetIncomingMessage im) 
		{
			var currency = (CurrencyType) im.ReadInt32();
			var amount = im.ReadInt32();
			if(NotifyPaymentErrorEvent != null)
			{
				NotifyPaymentErrorEvent(currency, amount);
			}
		}
		
		/// <summary>
		/// Unlike most parsers, this one reads a string first and an int second. Its event keeps
		/// that same string-then-int argument order.
		/// </summary>
		private void NotifyUseFragmentError(NetIncomingMessage im)
		{
			var fragmentID = im.ReadString();
			var needFragmentAmount = im.ReadInt32();
			if(NotifyUseFragmentErrorEvent != null)
			{
				NotifyUseFragmentErrorEvent(fragmentID, needFragmentAmount);
			}
		}
		
		/// <summary>
		/// The trigger state is read as an unsigned 32-bit value. A value with the top bit set,
		/// such as 2147483648, therefore stays positive; ReadInt32 on the same bits would give
		/// -2147483648.
		/// </summary>
		private void ReplySetTriggerTutorialState(NetIncomingMessage im)
		{
			var result = (TutorialResult) im.ReadInt32();
			var triggerState = im.ReadUInt32();
			if(ReplySetTriggerTutorialStateEvent != null)
			{
				ReplySetTriggerTutorialStateEvent(result, triggerState);
			}
		}

		/// <summary>
		/// Carries no result code, only the unsigned trigger state.
		/// </summary>
		private void ReplyGetTriggerTutorialState(NetIncomingMessage im)
		{
            var triggerState = im.ReadUInt32();
			if(ReplyGetTriggerTutorialStateEvent != null)
			{
				ReplyGetTriggerTutorialStateEvent(triggerState);
			}
		}

        /// <summary>
        /// Reads nothing from the message, so any payload the message holds is left unread and the
        /// event fires with no data.
        /// </summary>
        private void ReplyGetViewAdCountDown(NetIncomingMessage im)
        {            
            if(ReplyGetViewAdCountDownEvent != null)
            {
                ReplyGetViewAdCountDownEvent();
            }
        }
        
        /// <summary>
        /// Result int first, then a ViewAdReplyMessage read with ReadObject. Both go to subscribers
        /// together.
        /// </summary>
        private void ReplyViewAd(NetIncomingMessage im)
        {
            var result = (ViewAdResult)im.ReadInt32();
            var replyMsg = (ViewAdReplyMessage)im.ReadObject(typeof(ViewAdReplyMessage));

            if(ReplyViewAdEvent != null)
            {
                ReplyViewAdEvent(result, replyMsg);
            }
        }

        /// <summary>
        /// Reads a single int level id; there is no result code in this message.
        /// </summary>
        private void ReplyGetLastLevelID(NetIncomingMessage im)
        {
            var levelID = im.ReadInt32();

            if(ReplyGetLastLevelIDEvent != null)
            {
                ReplyGetLastLevelIDEvent(levelID);
            }
        }

        private void ReplyClaimFreeReward(NetIncomingMessage im)
        {
            var result = (FreeRewardResult)im.ReadInt32();
            if(ReplyClaimFreeRewardEvent != null)
            {
                ReplyClaimFreeRewardEvent(result);
            }
        }

        /// <summary>
        /// The payload is a TimeSpan followed by a boolean, in that order. The invite countdown
        /// parser below uses the same two-field layout.
        /// </summary>
        private void ReplyGetClaimFreeRewardCountDown(NetIncomingMessage im)
        {
            var countDown = im.ReadTimeSpan();
            var isCountDown = im.ReadBoolean();
            if(ReplyGetClaimFreeRewardCountDownEvent != null)
            {
                ReplyGetClaimFreeRewardCountDownEvent(countDown, isCountDown);
            }
        }

        private void ReplySetOperaPlayFlag(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            if(ReplySetOperaPlayFlagEvent != null)
            {
                ReplySetOperaPlayFlagEvent(result);
            }
        }

        /// <summary>
        /// Result int and then a string, both forwarded. The string is named error here, but it is
        /// passed on whatever the result.
        /// </summary>
        private void ReplyUnlockChapter(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            var error = im.ReadString();
            if(ReplyUnlockChapterEvent != null)
            {
                ReplyUnlockChapterEvent(result, error);
            }
        }

        private void ReplyClaimLevelPageReward(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            if(ReplyClaimLevelPageRewardEvent != null)
            {
                ReplyClaimLevelPageRewardEvent(result);
            }
        }

        /// <summary>
        /// Reads a FacebookResult int and then a message string. The share reply below has the same
        /// layout.
        /// </summary>
        private void ReplyInviteFacebookFriend(NetIncomingMessage im)
        {
            var result = (FacebookResult)im.ReadInt32();
            var errorMsg = im.ReadString();
            if(ReplyInviteFacebookFriendEvent != null)
            {
                ReplyInviteFacebookFriendEvent(result, errorMsg);
            }
        }

        private void ReplyGetInviteFacebookFriendCountDown(NetIncomingMessage im)
        {
            var countDown = im.ReadTimeSpan();
            var isCountDown = im.ReadBoolean();
            if(ReplyGetInviteFacebookFriendCountDownEvent != null)
            {
                ReplyGetInviteFacebookFriendCountDownEvent(countDown, isCountDown);
            }
        }

        private void ReplyFacebookShare(NetIncomingMessage im)
        {
            var result = (FacebookResult)im.ReadInt32();
            var errorMsg = im.ReadString();
            if(ReplyFacebookShareEvent != null)
            {
                ReplyFacebookShareEvent(result, errorMsg);
            }
        }

        /// <summary>
        /// The field order is reversed compared with most replies: the item id string comes before
        /// the result int. Reordering these reads would misparse the whole payload.
        /// </summary>
        private void ReplyStartSubscriptionItem(NetIncomingMessage im)
        {
            var itemID = im.ReadString();
            var result = (SubscriptionResult)im.ReadInt32();
            if(ReplyStartSubscriptionItemEvent != null)
            {
                ReplyStartSubscriptionItemEvent(itemID, result);
            }
        }

        /// <summary>
        /// Reads two ints: the MissionResult and then the reward type enum.
        /// </summary>
        private void ReplyClaimDailyReward(NetIncomingMessage im)
        {
            var result = (MissionResult)im.ReadInt32();
            var type = (ClaimDailyRewardType)im.ReadInt32();
            if(ReplyClaimDailyRewardEvent != null)
            {
                ReplyClaimDailyRewardEvent(result, type);
            }
        }

        /// <summary>
        /// This parser and the activity-mission and refresh parsers each read one MissionResult int
        /// and forward it.
        /// </summary>
        private void ReplyClaimDailyMissionReward(NetIncomingMessage im)
        {
            var result = (MissionResult)im.ReadInt32();
            if(ReplyClaimDailyMissionRewardEvent != null)
            {
                ReplyClaimDailyMissionRewardEvent(result);
            }
        }

        private void ReplyClaimActivityMission(NetIncomingMessage im)
        {
            var result = (MissionResult)im.ReadInt32();
            if(ReplyClaimActivityMissionEvent != null)
            {
                ReplyClaimActivityMissionEvent(result);
            }
        }

        private void ReplyRefreshDailyMission(NetIncomingMessage im)
        {
            var result = (MissionResult)im.ReadInt32();
            if(ReplyRefreshDailyMissionEvent != null)
            {
                ReplyRefreshDailyMissionEvent(result);
            }
        }

        /// <summary>
        /// Reads a single LevelResult, mirroring the story-level start reply.
        /// </summary>
        private void ReplyStartEndlessLevel(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            if(ReplyStartEndlessLevelEvent != null)
            {
                ReplyStartEndlessLevelEvent(result);
            }
        }

        /// <summary>
        /// Same layout as ReplyEndStoryLevel, a LevelResult int followed by a LevelEndReplyMessage,
        /// but it raises the endless-mode event.
        /// </summary>
        private void ReplyEndEndlessLevel(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            var msg = (LevelEndReplyMessage)im.ReadObject(typeof(LevelEndReplyMessage));
            if(ReplyEndEndlessLevelEvent != null)
            {
                ReplyEndEndlessLevelEvent(result, msg);
            }
        }

        /// <summary>
        /// Result int, then the mission id int, forwarded in that order.
        /// </summary>
        private void ReplyClaimEndlessMission(NetIncomingMessage im)
        {
            var result = (MissionResult)im.ReadInt32();
            var missionID = im.ReadInt32();
            if(ReplyClaimEndlessMissionEvent != null)
            {
                ReplyClaimEndlessMissionEvent(result, missionID);
            }
        }

        /// <summary>
        /// Carries only a string card id, with no result code.
        /// </summary>
        private void ReplyGotEndlessNewCard(NetIncomingMessage im)
        {
            var cardID = im.ReadString();
            if(ReplyGotEndlessNewCardEvent != null)
            {
                ReplyGotEndlessNewCardEvent(cardID);
            }
        }

        private void ReplySetEndlessOperaPlayFlag(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            if(ReplySetEndlessOperaPlayFlagEvent != null)
            {
                ReplySetEndlessOperaPlayFlagEvent(result);
            }
        }

        /// <summary>
        /// Reads one int and casts it to MonthCardRewardResult.
        /// </summary>
        private void ReplyClaimMonthCardReward(NetIncomingMessage im)
        {
            var result = (MonthCardRewardResult)im.ReadInt32();
            if(ReplyClaimMonthCardRewardEvent != null)
            {
                ReplyClaimMonthCardRewardEvent(result);
            }
        }

        /// <summary>
        /// A GachaboxResult int, then a GachaboxReplyMessage read through ReadObject.
        /// </summary>
        private void ReplyOpenGachabox(NetIncomingMessage im)
        {
            var result = (GachaboxResult)im.ReadInt32();
            var reply = (GachaboxReplyMessage)im.ReadObject(typeof(GachaboxReplyMessage));
            if(ReplyOpenGachaboxEvent != null)
            {
                ReplyOpenGachaboxEvent(result, reply);
            }
        }

        private void ReplySelectPet(NetIncomingMessage im)
        {
            var result = (SelectionResult)im.ReadInt32();
            if(ReplySelectPetEvent != null)
            {
                ReplySelectPetEvent(result);
            }
        }

        /// <summary>
        /// Result int and then a level id int. The end and claim replies for the same mode below
        /// carry only their result codes.
        /// </summary>
        private void ReplyStartDailyLevel(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            var levelID = im.ReadInt32();
            if(ReplyStartDailyLevelEvent != null)
            {
                ReplyStartDailyLevelEvent(result, levelID);
            }
        }

        private void ReplyEndDailyLevel(NetIncomingMessage im)
        {
            var result = (LevelResult)im.ReadInt32();
            if(ReplyEndDailyLevelEvent != null)
            {
                ReplyEndDailyLevelEvent(result);
            }
        }

        /// <summary>
        /// Uses MissionResult rather than LevelResult, unlike the start and end daily-level
        /// replies.
        /// </summary>
        private void ReplyClaimDailyLevel(NetIncomingMessage im)
        {
            var result = (MissionResult)im.ReadInt32();
            if(ReplyClaimDailyLevelEvent != null)
            {
                ReplyClaimDailyLevelEvent(result);
            }
        }

        /// <summary>
        /// Reads one GachaboxResult int, the same enum the gachabox open reply uses.
        /// </summary>
        private void ReplyClaimRandomEntry(NetIncomingMessage im)
        {
            var result = (GachaboxResult)im.ReadInt32();
            if(ReplyClaimRandomEntryEvent != null)
            {
                ReplyClaimRandomEntryEvent(result);
            }
        }

        /// <summary>
        /// The public Raise methods from here on fire the same events as the parsers, with
        /// arguments already decoded. Their parameter lists match each event's argument order, and
        /// when nothing is subscribed they do nothing.
        /// </summary>
        public void RaiseNotifyErrorEvent(ServerError error) {
            if (NotifyErrorEvent != null) {
                NotifyErrorEvent(error);
            }
        }

        /// <summary>
        /// Same effect for subscribers as a parsed login reply carrying this result and session id.
        /// </summary>
        public void RaiseReplyLoginEvent(LoginResult result, string sessionId) {
            if (ReplyLoginEvent != null) {
                ReplyLoginEvent(result, sessionId);
            }
        }

        public void RaiseReplyLogoutEvent(LoginResult result ) {
            if (ReplyLogoutEvent != null) {
                ReplyLogoutEvent(result);
            }
        }

        public void RaiseReplyBuyShopItemEvent(InventoryResult result, int id, string error) {
            if (ReplyBuyShopItemEvent != null) {
                ReplyBuyShopItemEvent(result, id, error);
            }
        }

        /// <summary>
        /// Accepts any NetBuffer, not only an incoming message. Subscribers then read from that
        /// buffer's current position.
        /// </summary>
        public void RaisePushPlayerDataEvent(NetBuffer buffer) {
            if(PushPlayerDataEvent != null) {
                PushPlayerDataEvent(buffer);
            }
        }

        public void RaisePushInventoryDataEvent(NetBuffer buffer) {
            if(PushInventoryDataEvent != null) {
                PushInventoryDataEvent(buffer);
            }
        }

        public void RaisePushStateDataEvent(NetBuffer buffer) {
            if(PushStateDataEvent != null) {
                PushStateDataEvent(buffer);
            }
        }

        public void RaiseReplyBuyItemEvent(InventoryResult result, ItemType itemType) {
            if(ReplyBuyItemEvent != null) {
                ReplyBuyItemEvent(result, itemType);
            }
        }

        public void RaiseReplyUseHintItemEvent(HintItemResult result) {
            if(ReplyUseHintItemEvent != null) {
                ReplyUseHintItemEvent(result);
            }
        }

        public void RaiseReplyUseStepItemEvent(HintItemResult result) {
            if(ReplyUseStepItemEvent != null) {
                ReplyUseStepItemEvent(result);
            }
        }

        public void RaiseReplyUseStillItemEvent(HintItemResult result) {
            if(ReplyUseStillItemEvent != null) {
                ReplyUseStillItemEvent(result);
            }
        }

        public void RaiseReplyRemoveCharacterNewFlagEvent(SelectionResult result) {
            if(ReplyRemoveCharacterNewFlagEvent != null) {
                ReplyRemoveCharacterNewFlagEvent(result);
            }
        }

        public void RaiseReplySelectCharacterEvent(SelectionResult result) {
            if(ReplySelectCharacterEvent != null) {
                ReplySelectCharacterEvent(result);
            }
        }

        public void RaiseReplyStartStoryLevelEvent(LevelResult result) {
            if(ReplyStartStoryLevelEvent != null) {
                ReplyStartStoryLevelEvent(result);
            }
        }

        /// <summary>
        /// The reply object is passed straight through. Any null passed here reaches the
        /// subscribers as null.
        /// </summary>
        public void RaiseReplyEndStoryLevelEvent(LevelResult result, LevelEndReplyMessage reply) {
            if(ReplyEndStoryLevelEvent != null) {
                ReplyEndStoryLevelEvent(result, reply);
            }
        }

        public void RaiseReplyUnlockLevelPageEvent(LevelResult result) {
            if(ReplyUnlockLevelPageEvent != null) {
                ReplyUnlockLevelPageEvent(result);
            }
        }

        public void RaiseReplyUnlockLevelEvent(LevelResult result) {
            if(ReplyUnlockLevelEvent != null) {
                ReplyUnlockLevelEvent(result);
            }
        }

        public void RaiseReplySetLevelChapterUnlockStateEvent(LevelResult result) {
            if(ReplySetLevelChapterUnlockStateEvent != null) {
                ReplySetLevelChapterUnlockStateEvent(result);
            }
        }

        public void RaiseReplySetTutorialStateEvent(TutorialResult result, int state) {
            if(ReplySetTutorialStateEvent != null) {
                ReplySetTutorialStateEvent(result, state);
            }
        }

        public void RaiseReplyGetTutorialStateEvent(TutorialResult result, int state) {
            if(ReplyGetTutorialStateEvent != null) {
                ReplyGetTutorialStateEvent(result, state);
            }
        }

        public void RaiseNotifyPaymentErrorEvent(CurrencyType currency, int amount) {
            if(NotifyPaymentErrorEvent != null) {
                NotifyPaymentErrorEvent(currency, amount);
            }
        }

        public void RaiseNotifyUseFragmentErrorEvent(string fragmentID, int amount) {
            if(NotifyUseFragmentErrorEvent != null) {
                NotifyUseFragmentErrorEvent(fragmentID, amount);
            }
        }

        /// <summary>
        /// Takes the trigger state as uint, matching the unsigned read in the parser.
        /// </summary>
        public void RaiseReplySetTriggerTutorialStateEvent(TutorialResult result, uint triggerState) {
            if(ReplySetTriggerTutorialStateEvent != null) {
                ReplySetTriggerTutorialStateEvent(result, triggerState);
            }
        }

        public void RaiseReplyGetTriggerTutorialStateEvent(uint triggerState) {
            if(ReplyGetTriggerTutorialStateEvent != null) {
                ReplyGetTriggerTutorialStateEvent(triggerState);
            }
        }

        /// <summary>
        /// Fires the argument-less event, the same way the parser does after reading nothing.
        /// </summary>
        public void RaiseReplyGetViewAdCountDownEvent() {
            if(ReplyGetViewAdCountDownEvent != null) {
                ReplyGetViewAdCountDownEvent();
            }
        }

        public void RaiseReplyViewAdEvent(ViewAdResult result, ViewAdReplyMessage replyMsg) {
            if(ReplyViewAdEvent != null) {
                ReplyViewAdEvent(result, replyMsg);
            }
        }

        public void RaiseReplyGetLastLevelIDEvent(int levelID) {
            if(ReplyGetLastLevelIDEvent != null) {
                ReplyGetLastLevelIDEvent(levelID);
            }
        }

        public void RaiseReplyClaimFreeRewardEvent(FreeRewardResult result) {
            if(ReplyClaimFreeRewardEvent != null) {
                ReplyClaimFreeRewardEvent(result);
            }
        }

        /// <summary>
        /// Argument order is countdown first, then the flag, as in the parser.
        /// </summary>
        public void RaiseReplyGetClaimFreeRewardCountDownEvent(TimeSpan countDown, bool isCountDown) {
            if(ReplyGetClaimFreeRewardCountDownEvent != null) {
                ReplyGetClaimFreeRewardCountDownEvent(countDown, isCountDown);
            }
        }

        public void RaiseReplySetOperaPlayFlagEvent(LevelResult result) {
            if(ReplySetOperaPlayFlagEvent != null) {
                ReplySetOperaPlayFlagEvent(result);
            }
        }

        public void RaiseReplyUnlockChapterEvent(LevelResult result, string error) {
            if(ReplyUnlockChapterEvent != null) {
                ReplyUnlockChapterEvent(result, error);
            }
        }

        public void RaiseReplyClaimLevelPageRewardEvent(LevelResult result) {
            if(ReplyClaimLevelPageRewardEvent != null) {
                ReplyClaimLevelPageRewardEvent(result);
            }
        }

        public void RaiseReplyInviteFacebookFriendEvent(FacebookResult result, string errorMsg) {
            if(ReplyInviteFacebookFriendEvent != null) {
                ReplyInviteFacebookFriendEvent(result, errorMsg);
            }
        }

        public void RaiseReplyGetInviteFacebookFriendCountDownEvent(TimeSpan countDown, bool isCountDown) {
            if(ReplyGetInviteFacebookFriendCountDownEvent != null) {
                ReplyGetInviteFacebookFriendCountDownEvent(countDown, isCountDown);
            }
        }

        public void RaiseReplyFacebookShareEvent(FacebookResult result, string errorMsg) {
            if(ReplyFacebookShareEvent != null) {
                ReplyFacebookShareEvent(result, errorMsg);
            }
        }

        /// <summary>
        /// Keeps the parser's unusual order, with the item id before the result.
        /// </summary>
        public void RaiseReplyStartSubscriptionItemEvent(string itemID, SubscriptionResult result) {
            if(ReplyStartSubscriptionItemEvent != null) {
                ReplyStartSubscriptionItemEvent(itemID, result);
            }
        }

        public void RaiseReplyClaimDailyRewardEvent(MissionResult result, ClaimDailyRewardType type) {
            if(ReplyClaimDailyRewardEvent != null) {
                ReplyClaimDailyRewardEvent(result, type);
            }
        }

        public void RaiseReplyClaimDailyMissionRewardEvent(MissionResult result) {
            if(ReplyClaimDailyMissionRewardEvent != null) {
                ReplyClaimDailyMissionRewardEvent(result);
            }
        }

        public void RaiseReplyClaimActivityMissionEvent(MissionResult result) {
            if(ReplyClaimActivityMissionEvent != null) {
                ReplyClaimActivityMissionEvent(result);
            }
        }

        public void RaiseReplyRefreshDailyMissionEvent(MissionResult result) {
            if(ReplyRefreshDailyMissionEvent != null) {
                ReplyRefreshDailyMissionEvent(result);
            }
        }

        public void RaiseReplyStartEndlessLevelEvent(LevelResult result) {
            if (ReplyStartEndlessLevelEvent != null) {
                ReplyStartEndlessLevelEvent(result);
            }
        }

        /// <summary>
        /// Endless-mode counterpart of RaiseReplyEndStoryLevelEvent, with the same argument types.
        /// </summary>
        public void RaiseReplyEndEndlessLevelEvent(LevelResult result, LevelEndReplyMessage msg) {
            if (ReplyEndEndlessLevelEvent != null) {
                ReplyEndEndlessLevelEvent(result, msg);
            }
        }

        public void RaiseReplyClaimEndlessMissionEvent(MissionResult result, int missionID) {
            if (ReplyClaimEndlessMissionEvent != null) {
                ReplyClaimEndlessMissionEvent(result, missionID);
            }
        }

        public void RaiseReplyGotEndlessNewCardEvent(string cardID) {
            if (ReplyGotEndlessNewCardEvent != null) {
                ReplyGotEndlessNewCardEvent(cardID);
            }
        }

        public void RaiseReplySetEndlessOperaPlayFlagEvent(LevelResult result) {
            if (ReplySetEndlessOperaPlayFlagEvent != null) {
                ReplySetEndlessOperaPlayFlagEvent(result);
            }
        }

        public void RaiseReplyClaimMonthCardRewardEvent(MonthCardRewardResult result) {
            if (ReplyClaimMonthCardRewardEvent != null) {
                ReplyClaimMonthCardRewardEvent(result);
            }
        }

        /// <summary>
        /// Forwards the result and the gachabox reply object unchanged.
        /// </summary>
        public void RaiseReplyOpenGachaboxEvent(GachaboxResult result, GachaboxReplyMessage reply) {
            if (ReplyOpenGachaboxEvent != null) {
                ReplyOpenGachaboxEvent(result, reply);
            }
        }

        public void RaiseReplySelectPetEvent(SelectionResult result) {
            if (ReplySelectPetEvent != null) {
                ReplySelectPetEvent(result);
            }
        }

        /// <summary>
        /// The level id is forwarded alongside the result exactly as given.
        /// </summary>
        public void RaiseReplyStartDailyLevelEvent(LevelResult result, int levelID) {
            if (ReplyStartDailyLevelEvent != null) {
                ReplyStartDailyLevelEvent(result, levelID);
            }
        }

        public void RaiseReplyEndDailyLevelEvent(LevelResult result) {
            if (ReplyEndDailyLevelEvent != null) {
                ReplyEndDailyLevelEvent(result);
            }
        }

        public void RaiseReplyClaimDailyLevelEvent(MissionResult result) {
            if (ReplyClaimDailyLevelEvent != null) {
                ReplyClaimDailyLevelEvent(result);
            }
        }

        /// <summary>
        /// This is the last of the Raise methods; it fires the random-entry event with the result.
        /// </summary>
        public void RaiseReplyClaimRandomEntryEvent(GachaboxResult result) {
            if (ReplyClaimRandomEntryEvent != null) {
                ReplyClaimRandomEntryEvent(result);
            }
        }

        /// <summary>
        /// Returns the single instance held by Nested. The first read triggers Nested's type
        /// initializer, which runs the private constructor and registers every handler.
        /// </summary>
        public static ClientService Instance {
            get {
                return Nested.instance;
            }
        }

        /// <summary>
        /// A plain get and set with no checks. Assigning null clears the reference, and assigning
        /// again replaces it.
        /// </summary>
        public IServerService ServerService {
            get {
                return serverService;
            }
            set {
                serverService = value;
            }
        }

        /// <summary>
        /// Holds the instance in its own class so construction waits until Instance is first read.
        /// The explicit static constructor, even though empty, stops the runtime from running the
        /// field initializer early, and the runtime runs a type initializer once.
        /// </summary>
        private class Nested {
            static Nested() {
            }

            internal static readonly ClientService instance = new ClientService();
        }
        
        /// <summary>
        /// Forwards the pair into the handler table. It depends on the constructor having created
        /// handlers first, and whatever the table does with a repeated key is left to
        /// NetworkMessageHandlers.
        /// </summary>
        private void RegisterHandler(ushort msgType, NetworkMessageDelegate handler) {
			handlers.RegisterHandler(msgType, handler);
        }
        
        /// <summary>
        /// Created during ClientService's own type initialization. GetCurrentMethod there returns
        /// the static initializer, whose DeclaringType is ClientService, so the logger is tagged
        /// with this class.
        /// </summary>
        private static readonly ILogger logger = new UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
