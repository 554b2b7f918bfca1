/*
 * Turns incoming Lidgren messages into C# events for the client. The private constructor builds a
 * NetworkMessageHandlers table, and RegisterHandlers fills it by mapping each numeric message type
 * to one private handler method. Each handler reads its payload fields from the NetIncomingMessage
 * in a fixed order and raises the matching public event. The public Raise methods fire the same
 * events directly from already-decoded values. The single instance is created lazily through the
 * nested holder class and reached via Instance, so every subscriber shares one handler table and
 * one set of events.
 */
using System;
using Lidgren.Network;

namespace Gravity.DOB
{
    public class ClientNetworkService
    {
        /// <summary>
        /// Logger named after the declaring type, which is found by reflection when the type is
        /// initialized.
        /// </summary>
        private static readonly ILogger logger = new UnityLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Table of message types and handlers, filled once by the constructor; it is internal, so
        /// other types in the assembly can reach it.
        /// </summary>
        internal NetworkMessageHandlers handlers;
        /// <summary>
        /// Private, so the only instance is the one Nested creates. The table must exist before
        /// RegisterHandlers adds entries to it, which is why it is assigned first.
        /// </summary>
        private ClientNetworkService()
        {
            handlers = new NetworkMessageHandlers();

            RegisterHandlers();
        }

        /// <summary>
        /// Each event is invoked through a null-conditional call, so a reply or push with no
        /// subscribers is dropped without error. Subscribers run on whichever thread calls the
        /// handler or Raise method.
        /// </summary>
        public event Action<AccountResult, string> ReplyCreateAccountEvent;
        public event Action<LoginResult> ReplyLoginEvent;
        public event Action<LoginResult> ReplyLogoutEvent;
        public event Action<int> ReplyGetServerVersionEvent;
        public event Action<AccountResult> ReplySetUsernameEvent;
        public event Action<AccountResult> ReplySetUserIconEvent;
        public event Action<GameStateResult> ReplySetPlayerLevelEvent;
        public event Action<AccountResult> ReplySetDeviceTokenEvent;
        public event Action<AccountResult> ReplySetPlatformInfoEvent;
        /// <summary>
        /// These four events pass on the raw message as a NetBuffer instead of decoded values, so
        /// subscribers decode the rest of the payload themselves.
        /// </summary>
        public event Action<NetBuffer> PushAccountDataEvent;
        public event Action<NetBuffer> PushGameStateDataEvent;
        public event Action<NetBuffer> PushMailboxDataEvent;
        public event Action<NetBuffer> PushSocialDataEvent;
        public event Action<SystemEventMessage> PushSystemEventEvent;
        public event Action<MailResult, int> ReplyReadMailEvent;
        public event Action<MailResult, RewardReplyMessage> ReplyClaimMailRewardEvent;
        public event Action<LadderTournamentResult, string> ReplyStartLadderTournamentEvent;
        public event Action<LadderTournamentResult> ReplyEndLadderTournamentEvent;
        public event Action<long> ReplyGetLadderRankEvent;
        public event Action<RankResult, LeaderboardReplyMessage> ReplyGetLadderLeaderboardEvent;
        public event Action<NoticeboardMessage> ReplyGetNoticeboardEvent;
        public event Action<GiftResult, RewardReplyMessage> ReplyRedeemGiftEvent;
        public event Action ResetDailyMissionEvent;
        public event Action<ServiceMailResult> ReplySendServiceMailEvent;

        /// <summary>
        /// Each code must equal the type value the sender uses for that message, and it must fit a
        /// ushort (0 to 65535). What happens when a code is registered twice is decided by
        /// NetworkMessageHandlers.RegisterHandler.
        /// </summary>
        private void RegisterHandlers()
        {
            RegisterHandler(39017, ReplyCreateAccount);
            RegisterHandler(60295, ReplyLogin);
            RegisterHandler(46145, ReplyLogout);
            RegisterHandler(23190, ReplyGetServerVersion);
            RegisterHandler(38905, ReplySetUsername);
            RegisterHandler(17426, ReplySetUserIcon);
            RegisterHandler(55331, ReplySetPlayerLevel);
            RegisterHandler(49423, ReplySetDeviceToken);
            RegisterHandler(6290, ReplySetPlatformInfo);
            RegisterHandler(47000, PushAccountData);
            RegisterHandler(29861, PushGameStateData);
            RegisterHandler(18766, PushMailboxData);
            RegisterHandler(18156, PushSocialData);
            RegisterHandler(58754, PushSystemEvent);
            RegisterHandler(55693, ReplyReadMail);
            RegisterHandler(8244, ReplyClaimMailReward);
            RegisterHandler(13870, ReplyStartLadderTournament);
            RegisterHandler(52836, ReplyEndLadderTournament);
            RegisterHandler(7972, ReplyGetLadderRank);
            RegisterHandler(48617, ReplyGetLadderLeaderboard);
            RegisterHandler(48228, ReplyGetNoticeboard);
            RegisterHandler(45648, ReplyRedeemGift);
            RegisterHandler(23685, ResetDailyMission);
            RegisterHandler(8785, ReplySendServiceMail);

        }

        /// <summary>
        /// Reads an int result code and then the user ID string; this read order must match the
        /// order in which the sender wrote them. The enum cast does no validation, so an int with
        /// no named AccountResult member still arrives as an AccountResult value.
        /// </summary>
        private void ReplyCreateAccount(NetIncomingMessage im)
        {
            var result = (AccountResult)im.ReadInt32();
            string userID = im.ReadString();

            ReplyCreateAccountEvent?.Invoke(result, userID);
        }

        /// <summary>
        /// Reads only a result code. The same LoginResult cast is used for logout, so both events
        /// share one result enum.
        /// </summary>
        private void ReplyLogin(NetIncomingMessage im)
        {
            var result = (LoginResult)im.ReadInt32();

            ReplyLoginEvent?.Invoke(result);
        }

        private void ReplyLogout(NetIncomingMessage im)
        {
            var result = (LoginResult)im.ReadInt32();

            ReplyLogoutEvent?.Invoke(result);
        }

        /// <summary>
        /// Unlike the other replies, the int is passed on uncast, as a plain number.
        /// </summary>
        private void ReplyGetServerVersion(NetIncomingMessage im)
        {
            var result = im.ReadInt32();

            ReplyGetServerVersionEvent?.Invoke(result);
        }

        private void ReplySetUsername(NetIncomingMessage im)
        {
            var result = (AccountResult)im.ReadInt32();

            ReplySetUsernameEvent?.Invoke(result);
        }

        private void ReplySetUserIcon(NetIncomingMessage im)
        {
            var result = (AccountResult)im.ReadInt32();

            ReplySetUserIconEvent?.Invoke(result);
        }

        /// <summary>
        /// The result is cast to GameStateResult rather than AccountResult, so its codes belong to
        /// a different enum from the other setters.
        /// </summary>
        private void ReplySetPlayerLevel(NetIncomingMessage im)
        {
            var result = (GameStateResult)im.ReadInt32();

            ReplySetPlayerLevelEvent?.Invoke(result);
        }

        private void ReplySetDeviceToken(NetIncomingMessage im)
        {
            var result = (AccountResult)im.ReadInt32();

            ReplySetDeviceTokenEvent?.Invoke(result);
        }

        private void ReplySetPlatformInfo(NetIncomingMessage im)
        {
            var result = (AccountResult)im.ReadInt32();

            ReplySetPlatformInfoEvent?.Invoke(result);
        }

        private void PushAccountData(NetIncomingMessage im)
        {
            // Passes the message object itself, with its read position wherever earlier reads left
            // it. Every subscriber gets the same object, so each subscriber's reads move the
            // position that the next subscriber sees.
            var buffer = im;

            PushAccountDataEvent?.Invoke(buffer);
        }

        private void PushGameStateData(NetIncomingMessage im)
        {
            var buffer = im;

            PushGameStateDataEvent?.Invoke(buffer);
        }

        private void PushMailboxData(NetIncomingMessage im)
        {
            var buffer = im;

            PushMailboxDataEvent?.Invoke(buffer);
        }

        private void PushSocialData(NetIncomingMessage im)
        {
            var buffer = im;

            PushSocialDataEvent?.Invoke(buffer);
        }

        private void PushSystemEvent(NetIncomingMessage im)
        {
            // ReadObject is given the target type, and the result is cast back to it. The explicit
            // cast throws InvalidCastException if an object of another type comes back, and a null
            // result reaches subscribers as null.
            var msg = (SystemEventMessage)im.ReadObject(typeof(SystemEventMessage));

            PushSystemEventEvent?.Invoke(msg);
        }

        private void ReplyReadMail(NetIncomingMessage im)
        {
            var result = (MailResult)im.ReadInt32();
            // Read after the result code and passed on unchanged, whatever the result says.
            int mailID = im.ReadInt32();

            ReplyReadMailEvent?.Invoke(result, mailID);
        }

        private void ReplyClaimMailReward(NetIncomingMessage im)
        {
            var result = (MailResult)im.ReadInt32();
            // The reward object is read whatever the result code, so every payload of this type
            // must contain it after the int.
            var rewardReply = (RewardReplyMessage)im.ReadObject(typeof(RewardReplyMessage));

            ReplyClaimMailRewardEvent?.Invoke(result, rewardReply);
        }

        private void ReplyStartLadderTournament(NetIncomingMessage im)
        {
            var result = (LadderTournamentResult)im.ReadInt32();
            // A string read after the result and handed to subscribers unchanged, even when the
            // result reports failure.
            string token = im.ReadString();

            ReplyStartLadderTournamentEvent?.Invoke(result, token);
        }

        private void ReplyEndLadderTournament(NetIncomingMessage im)
        {
            var result = (LadderTournamentResult)im.ReadInt32();

            ReplyEndLadderTournamentEvent?.Invoke(result);
        }

        private void ReplyGetLadderRank(NetIncomingMessage im)
        {
            // Reads a single 64-bit value and no result code, so subscribers cannot tell a failure
            // apart from a rank.
            long rank = im.ReadInt64();

            ReplyGetLadderRankEvent?.Invoke(rank);
        }

        private void ReplyGetLadderLeaderboard(NetIncomingMessage im)
        {
            RankResult result = (RankResult)im.ReadInt32();
            // Same shape as the claim and gift replies: an int result followed by an object read
            // by its type.
            LeaderboardReplyMessage reply = (LeaderboardReplyMessage)im.ReadObject(typeof(LeaderboardReplyMessage));

            ReplyGetLadderLeaderboardEvent?.Invoke(result, reply);
        }

        private void ReplyGetNoticeboard(NetIncomingMessage im)
        {
            var msg = (NoticeboardMessage)im.ReadObject(typeof(NoticeboardMessage));

            ReplyGetNoticeboardEvent?.Invoke(msg);
        }

        private void ReplyRedeemGift(NetIncomingMessage im)
        {
            GiftResult result = (GiftResult)im.ReadInt32();
            RewardReplyMessage reply = (RewardReplyMessage)im.ReadObject(typeof(RewardReplyMessage));

            ReplyRedeemGiftEvent?.Invoke(result, reply);
        }

        private void ResetDailyMission(NetIncomingMessage im)
        {
            // The payload is never read; the arrival of this message type is the whole signal.
            ResetDailyMissionEvent?.Invoke();
        }

        private void ReplySendServiceMail(NetIncomingMessage im)
        {
            var result = (ServiceMailResult)im.ReadInt32();

            ReplySendServiceMailEvent?.Invoke(result);
        }


        /// <summary>
        /// Raises the same event as the matching network handler but takes decoded values, so
        /// subscribers cannot tell whether a result came from a message or from a direct call.
        /// </summary>
        public void RaiseReplyCreateAccountEvent(AccountResult result, string userID)
        {
            ReplyCreateAccountEvent?.Invoke(result, userID);
        }

        public void RaiseReplyLoginEvent(LoginResult result)
        {
            ReplyLoginEvent?.Invoke(result);
        }

        public void RaiseReplyLogoutEvent(LoginResult result)
        {
            ReplyLogoutEvent?.Invoke(result);
        }

        public void RaiseReplyGetServerVersionEvent(int versionCode)
        {
            ReplyGetServerVersionEvent?.Invoke(versionCode);
        }

        public void RaiseReplySetUsernameEvent(AccountResult result)
        {
            ReplySetUsernameEvent?.Invoke(result);
        }

        public void RaiseReplySetUserIconEvent(AccountResult result)
        {
            ReplySetUserIconEvent?.Invoke(result);
        }

        public void RaiseReplySetPlayerLevelEvent(GameStateResult result)
        {
            ReplySetPlayerLevelEvent?.Invoke(result);
        }

        public void RaiseReplySetDeviceTokenEvent(AccountResult result)
        {
            ReplySetDeviceTokenEvent?.Invoke(result);
        }

        public void RaiseReplySetPlatformInfoEvent(AccountResult result)
        {
            ReplySetPlatformInfoEvent?.Invoke(result);
        }

        /// <summary>
        /// Callers must pass a buffer positioned at the payload that subscribers expect to read, as
        /// the network handler does when it passes the incoming message.
        /// </summary>
        public void RaisePushAccountDataEvent(NetBuffer buffer)
        {
            PushAccountDataEvent?.Invoke(buffer);
        }

        public void RaisePushGameStateDataEvent(NetBuffer buffer)
        {
            PushGameStateDataEvent?.Invoke(buffer);
        }

        public void RaisePushMailboxDataEvent(NetBuffer buffer)
        {
            PushMailboxDataEvent?.Invoke(buffer);
        }

        public void RaisePushSocialDataEvent(NetBuffer buffer)
        {
            PushSocialDataEvent?.Invoke(buffer);
        }

        public void RaisePushSystemEventEvent(SystemEventMessage msg)
        {
            PushSystemEventEvent?.Invoke(msg);
        }

        public void RaiseReplyReadMailEvent(MailResult result, int mailID)
        {
            ReplyReadMailEvent?.Invoke(result, mailID);
        }

        public void RaiseReplyClaimMailRewardEvent(MailResult result, RewardReplyMessage reply)
        {
            ReplyClaimMailRewardEvent?.Invoke(result, reply);
        }

        public void RaiseReplyStartLadderTournamentEvent(LadderTournamentResult result, string token)
        {
            ReplyStartLadderTournamentEvent?.Invoke(result, token);
        }

        public void RaiseReplyEndLadderTournamentEvent(LadderTournamentResult result)
        {
            ReplyEndLadderTournamentEvent?.Invoke(result);
        }

        public void RaiseReplyGetLadderRankEvent(long rank)
        {
            ReplyGetLadderRankEvent?.Invoke(rank);
        }

        public void RaiseReplyGetLadderLeaderboardEvent(RankResult result, LeaderboardReplyMessage reply)
        {
            ReplyGetLadderLeaderboardEvent?.Invoke(result, reply);
        }

        public void RaiseReplyGetNoticeboardEvent(NoticeboardMessage msg)
        {
            ReplyGetNoticeboardEvent?.Invoke(msg);
        }

        public void RaiseReplyRedeemGiftEvent(GiftResult result, RewardReplyMessage reply)
        {
            ReplyRedeemGiftEvent?.Invoke(result, reply);
        }

        /// <summary>
        /// Takes no arguments, matching ResetDailyMission, which ignores its message.
        /// </summary>
        public void RaiseResetDailyMissionEvent()
        {
            ResetDailyMissionEvent?.Invoke();
        }

        public void RaiseReplySendServiceMailEvent(ServiceMailResult result)
        {
            ReplySendServiceMailEvent?.Invoke(result);
        }

        /// <summary>
        /// A plain get/set over serverService with no null check; the class stores whatever is
        /// assigned.
        /// </summary>
        public IServerNetworkService ServerService
        {
            get { return serverService; }
            set { serverService = value; }
        }

        private IServerNetworkService serverService;

        /// <summary>
        /// Holder type whose static field creates the single instance the first time Instance is
        /// read, instead of when ClientNetworkService is first touched.
        /// </summary>
        private class Nested
        {
            internal static readonly ClientNetworkService instance = new ClientNetworkService();

            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }
        }

        /// <summary>
        /// Returns the same object on every read. The first read runs the private constructor, and
        /// with it RegisterHandlers.
        /// </summary>
        public static ClientNetworkService Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Thin wrapper that lets RegisterHandlers pass method groups, each converted to
        /// NetworkMessageDelegate. A handler whose signature does not match that delegate fails to
        /// compile here.
        /// </summary>
        private void RegisterHandler(ushort msgType, NetworkMessageDelegate handler)
        {
            handlers.RegisterHandler(msgType, handler);
        }
    }
}
