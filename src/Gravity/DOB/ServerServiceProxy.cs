/*
 * Turns each game request into a Lidgren message and sends it through the NetClient given at
 * construction. Every request method gets an empty outgoing message from the client, writes a
 * ushort request code first, writes any arguments in a fixed order, and passes the message to
 * SendMessage with ReliableOrdered delivery. SendMessage runs the shared MessageCodec over the
 * message before NetClient.SendMessage, so each request is encoded once, after its whole payload
 * is written. The request methods drop the NetSendResult; only code that calls SendMessage
 * directly sees it.
 */
using GameDataEditor;
using Gravity;
using Lidgren.Network;

namespace Gravity.DOB
{
    public class ServerServiceProxy : IServerService
    {
        private static readonly ILogger logger = new UnityLogger (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType);

        /// <summary>
        /// Supplies every outgoing message and carries every send. The same instance is handed to
        /// the MessageCodec constructor, and the requests dereference it, so it must be set before
        /// the first call.
        /// </summary>
        private NetClient client;
        /// <summary>
        /// Built once and shared by every send. It is applied to each message after the payload is
        /// complete and before the client sends it.
        /// </summary>
        private MessageCodec messageEncoder;

        public ServerServiceProxy(NetClient client)
        {
            this.client = client;
            this.messageEncoder = new MessageCodec (client);
        }

        /// <summary>
        /// After the code, the payload is two Lidgren strings, username then password. The reader
        /// must take them in that order. Both are written as given and go through the codec in
        /// SendMessage like any other payload.
        /// </summary>
        public void Login(string username, string password)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            // As in every request here, the code is written before any argument, so whatever reads
            // the message meets the code first.
            msg.Write ((ushort)47378);
            msg.Write (username);
            msg.Write (password);

            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void Logout()
        {
            // A code-only request: the payload is just the 16-bit code, two bytes before encoding.
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)56275);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Code-only, like Logout. The method returns void and does not wait for any answer, so any
        /// data it asks for is not returned to this caller.
        /// </summary>
        public void GetPlayerData()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)41605);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void GetInventoryData()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)18886);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void GetStateData()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)24355);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// The payload is the code followed by id as a 32-bit int: 2 + 4 = 6 bytes before encoding.
        /// </summary>
        public void BuyShopItem(int id)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)20507);
            msg.Write (id);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Field order is code, itemType as its int value, itemID as a string, then payment as an
        /// int. The enum is cast, so the wire carries its underlying number, not its name.
        /// </summary>
        public void BuyItem(ItemType itemType, string itemID, int payment)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)20552);
            msg.Write ((int)itemType);
            msg.Write (itemID);
            msg.Write (payment);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// UseHintItem, UseStepItem and UseStillItem share one layout, code plus a 32-bit amount,
        /// and differ only in the code. The amount is written as passed, so zero or negative values
        /// go onto the wire unchanged.
        /// </summary>
        public void UseHintItem(int amount)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)21901);
            msg.Write (amount);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void UseStepItem(int amount)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)20720);
            msg.Write (amount);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void UseStillItem(int amount)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)23368);
            msg.Write (amount);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Code plus the item id string. SelectCharacter, SelectPet and ClaimRandomEntry use the
        /// same shape with their own codes.
        /// </summary>
        public void RemoveCharacterNewFlag(string itemID)
        {
            NetOutgoingMessage msg = CreateMessage ();
            msg.Write ((ushort)55703);
            msg.Write (itemID);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void SelectCharacter(string itemID)
        {
            NetOutgoingMessage msg = CreateMessage ();
            msg.Write ((ushort)18888);
            msg.Write (itemID);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// levelID is an int here, unlike StartEndlessLevel, which identifies its level by a
        /// string.
        /// </summary>
        public void StartStoryLevel(int levelID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)3741);
            msg.Write (levelID);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// The whole result object follows the code through WriteObject, so the object's serialized
        /// form decides the payload rather than a field list here. EndDailyLevel sends the same
        /// message type under a different code.
        /// </summary>
        public void EndStoryLevel(StoryLevelEndMessage message)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)35854);
            msg.WriteObject (message);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void UnlockLevelPage(int pageID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)24059);
            msg.Write (pageID);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void UnlockLevel(int levelID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)37975);
            msg.Write (levelID);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void SetLevelChapterUnlockState(int chapterID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)7500);
            msg.Write (chapterID);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void SetTutorialState(int state)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)2376);
            msg.Write (state);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void GetTutorialState()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)1607);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// triggerState goes through the uint overload, so the full unsigned 32-bit range is
        /// written without a sign conversion.
        /// </summary>
        public void SetTriggerTutorialState(uint triggerState)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)42097);
            msg.Write (triggerState);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void GetTriggerTutorialState()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)23438);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void GetViewAdCountDown()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)12624);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// The category is cast to int, so the receiver gets the enum's underlying number after the
        /// code.
        /// </summary>
        public void ViewAd(AdCategory category)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)21199);
            msg.Write ((int)category);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void GetLastLevelID()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)54673);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void ClaimFreeReward()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)44790);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void GetClaimFreeRewardCountDown()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)34119);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Two ints follow the code: pageID, then the item's int value. SetEndlessOperaPlayFlag
        /// writes the same two fields but identifies the level by a string instead of an int page.
        /// </summary>
        public void SetOperaPlayFlag(int pageID, CardSlotItem item)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)12910);
            msg.Write (pageID);
            msg.Write ((int)item);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// chapterID, then currencyType as an int: 2 + 4 + 4 = 10 bytes before encoding.
        /// </summary>
        public void UnlockChapter(int chapterID, CurrencyType currencyType)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)65434);
            msg.Write (chapterID);
            msg.Write ((int)currencyType);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void ClaimLevelPageReward(int pageID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)19890);
            msg.Write (pageID);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void SetRateGameFlag(PopItemFlag flag)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)12316);
            msg.Write ((int)flag);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void InviteFacebookFriend()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)51150);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void GetInviteFacebookFriendCountDown()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)19336);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void FacebookShare()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)16421);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void StartSubscriptionItem(string itemID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)64906);
            msg.Write (itemID);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void ViewCreditsAd(string itemID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)17168);
            msg.Write (itemID);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void ViewFatherGift()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)40832);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void UnlockLevelPlayAD(int levelID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)9566);
            msg.Write (levelID);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void ClaimDailyReward(ClaimDailyRewardType type)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)20124);
            msg.Write ((int)type);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Like EndStoryLevel, the argument object is written whole through WriteObject after the
        /// code. Its layout is whatever that serialization produces.
        /// </summary>
        public void ClaimDailyMissionReward(MissionMessageArgs args)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)6530);
            msg.WriteObject (args);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void ClaimActivityMission(int missionID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)11093);
            msg.Write (missionID);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void RefreshDailyMission()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)36756);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// levelID is written as a Lidgren string here, so the endless-mode requests and the
        /// story-mode requests carry level ids in different wire types.
        /// </summary>
        public void StartEndlessLevel(string levelID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)60859);
            msg.Write (levelID);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void EndEndlessLevel(EndlessEndMessage message)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)31831);
            msg.WriteObject (message);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void ClaimEndlessMission(int missionID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)28935);
            msg.Write (missionID);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Writes the string levelID first, then the item as an int. The reader must take them in
        /// that order.
        /// </summary>
        public void SetEndlessOperaPlayFlag(string levelID, CardSlotItem item)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)31885);
            msg.Write (levelID);
            msg.Write ((int)item);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void ClaimMonthCardReward()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)64081);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void OpenGachabox(GachaboxType gachaboxType)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)40070);
            msg.Write ((int)gachaboxType);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void SelectPet(string itemID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)35199);
            msg.Write (itemID);
            SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void StartDailyLevel()
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)64161);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void EndDailyLevel(StoryLevelEndMessage message)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)30770);
            msg.WriteObject (message);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// isDouble goes through Lidgren's bool overload, which writes a single bit, so the payload
        /// is 16 + 1 = 17 bits before encoding.
        /// </summary>
        public void ClaimDailyLevel(bool isDouble)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)38647);
            msg.Write (isDouble);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void ClaimRandomEntry(string itemID)
        {
            NetOutgoingMessage msg = this.CreateMessage ();
            msg.Write ((ushort)2260);
            msg.Write (itemID);
            this.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Public, so other code can build messages for this client. A message built here and sent
        /// straight through the client, not through SendMessage below, never passes through the
        /// codec.
        /// </summary>
        public NetOutgoingMessage CreateMessage()
        {
            return this.client.CreateMessage ();
        }

        /// <summary>
        /// Encoding has to come after every Write: anything appended after EncodeMessage would not
        /// go through the codec. The NetSendResult reports what the client did with the message,
        /// and only direct callers see it.
        /// </summary>
        public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            messageEncoder.EncodeMessage (msg);
            return this.client.SendMessage(msg, method);
        }
    }
}
