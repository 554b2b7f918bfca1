/*
 * Defers IServerService requests instead of sending them. Each request method wraps the call to
 * the inner service, with its arguments, in a closure and appends it to writeQueue. Nothing
 * reaches the inner service until a caller takes a queue from GetQueue and invokes its actions, so
 * the inner calls run on whatever thread drains them, in request order if drained front to back.
 * GetQueue passes both queue fields to Utility.Swap and returns readQueue; with the two exchanged,
 * the caller drains the filled queue while new requests collect in the other.
 */
using GameDataEditor;
using Gravity;
using System;
using System.Collections.Generic;

namespace Gravity.DOB
{
    public class ServerServiceWrapper : IServerService
    {
        private static readonly ILogger logger = new UnityLogger (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType);

        /// <summary>
        /// The closures read this field through this when they run, not when they are queued, so
        /// they call whatever service the field holds at drain time.
        /// </summary>
        private IServerService serverService;
        /// <summary>
        /// Every request method and SendMessage append here; nothing is taken out of it directly.
        /// </summary>
        private Queue<Action> writeQueue;
        /// <summary>
        /// Gets its contents only through the swap in GetQueue. It starts empty, so on the first
        /// swap the write side receives an empty queue.
        /// </summary>
        private Queue<Action> readQueue;

        /// <summary>
        /// Only the constructor creates queues; after this they are only exchanged, so two Queue
        /// instances take turns as the write side and the read side.
        /// </summary>
        public ServerServiceWrapper(IServerService serverService)
        {
            this.serverService = serverService;
            this.writeQueue = new Queue<Action> ();
            this.readQueue = new Queue<Action> ();
        }

        /// <summary>
        /// username and password are captured when Login is called and stay in the queued closure
        /// until the drainer invokes it.
        /// </summary>
        public void Login(string username, string password)
        {
            this.SendMessage ( () =>
            {
                this.serverService.Login (username, password);
            });
        }

        public void Logout()
        {
            this.SendMessage ( () =>
            {
                this.serverService.Logout ();
            });
        }

        public void GetPlayerData()
        {
            this.SendMessage ( () =>
            {
                this.serverService.GetPlayerData ();
            });
        }

        public void GetInventoryData()
        {
            this.SendMessage ( () =>
            {
                this.serverService.GetInventoryData ();
            });
        }

        public void GetStateData()
        {
            this.SendMessage ( () =>
            {
                this.serverService.GetStateData ();
            });
        }

        public void BuyShopItem(int id)
        {
            this.SendMessage ( () =>
            {
                this.serverService.BuyShopItem (id);
            });
        }

        /// <summary>
        /// itemType and payment are copied into the closure and itemID keeps its string reference,
        /// so later changes to the caller's variables do not alter the queued request.
        /// </summary>
        public void BuyItem(ItemType itemType, string itemID, int payment)
        {
            this.SendMessage ( () =>
            {
                this.serverService.BuyItem (itemType, itemID, payment);
            });
        }

        public void UseHintItem(int amount)
        {
            this.SendMessage ( () =>
            {
                this.serverService.UseHintItem (amount);
            });
        }

        public void UseStepItem(int amount)
        {
            this.SendMessage ( () =>
            {
                this.serverService.UseStepItem (amount);
            });
        }

        public void UseStillItem(int amount)
        {
            this.SendMessage ( () =>
            {
                this.serverService.UseStillItem (amount);
            });
        }

        public void RemoveCharacterNewFlag(string itemID)
        {
            this.SendMessage(() => {
                this.serverService.RemoveCharacterNewFlag (itemID);
            });
        }

        public void SelectCharacter(string itemID)
        {
            this.SendMessage (() =>
            {
                this.serverService.SelectCharacter (itemID);
            });
        }

        public void StartStoryLevel(int levelID)
        {
            this.SendMessage ( () =>
            {
                this.serverService.StartStoryLevel (levelID);
            });
        }

        /// <summary>
        /// Only the reference to message is captured. The inner service gets the object as it
        /// stands when the action runs, so changes made to it after this call but before the drain
        /// are what it sees.
        /// </summary>
        public void EndStoryLevel(StoryLevelEndMessage message)
        {
            this.SendMessage ( () =>
            {
                this.serverService.EndStoryLevel (message);
            });
        }

        public void UnlockLevelPage(int pageID)
        {
            this.SendMessage ( () =>
            {
                this.serverService.UnlockLevelPage (pageID);
            });
        }

        public void UnlockLevel(int levelID)
        {
            this.SendMessage ( () =>
            {
                this.serverService.UnlockLevel (levelID);
            });
        }

        public void SetLevelChapterUnlockState(int chapterID)
        {
            this.SendMessage (() =>
            {
                serverService.SetLevelChapterUnlockState (chapterID);
            });
        }

        public void SetTutorialState(int state)
        {
            this.SendMessage ( () =>
            {
                this.serverService.SetTutorialState (state);
            });
        }

        public void GetTutorialState()
        {
            this.SendMessage ( () =>
            {
                this.serverService.GetTutorialState ();
            });
        }

        /// <summary>
        /// The uint is copied at call time, so the queued request keeps this exact value even if
        /// the caller's state changes before the drain.
        /// </summary>
        public void SetTriggerTutorialState(uint triggerState)
        {
            this.SendMessage (() =>
            {
                this.serverService.SetTriggerTutorialState (triggerState);
            });
        }

        public void GetTriggerTutorialState()
        {
            this.SendMessage (() =>
            {
                this.serverService.GetTriggerTutorialState ();
            });
        }

        public void GetViewAdCountDown()
        {
            this.SendMessage (() =>
            {
                this.serverService.GetViewAdCountDown ();
            });
        }

        public void ViewAd(AdCategory category)
        {
            this.SendMessage (() =>
            {
                this.serverService.ViewAd (category);
            });
        }

        public void GetLastLevelID()
        {
            this.SendMessage (() =>
            {
                this.serverService.GetLastLevelID ();
            });
        }

        public void ClaimFreeReward()
        {
            this.SendMessage (() =>
            {
               this.serverService.ClaimFreeReward ();
            });
        }

        public void GetClaimFreeRewardCountDown()
        {
            this.SendMessage (() =>
            {
                this.serverService.GetClaimFreeRewardCountDown ();
            });
        }


        public void SetOperaPlayFlag(int pageID, CardSlotItem item)
        {
            this.SendMessage (() =>
            {
                this.serverService.SetOperaPlayFlag (pageID, item);
            });
        }

        public void UnlockChapter(int chapterID, CurrencyType currencyType)
        {
            this.SendMessage (() =>
            {
                this.serverService.UnlockChapter (chapterID, currencyType);
            });
        }

        public void ClaimLevelPageReward(int pageID)
        {
            this.SendMessage (() =>
            {
                this.serverService.ClaimLevelPageReward (pageID);
            });
        }

        public void SetRateGameFlag(PopItemFlag flag)
        {
            this.SendMessage (() =>
            {
                this.serverService.SetRateGameFlag (flag);
            });
        }

        public void InviteFacebookFriend()
        {
            this.SendMessage (() =>
            {
                this.serverService.InviteFacebookFriend ();
            });
        }

        public void GetInviteFacebookFriendCountDown()
        {
            this.SendMessage (() =>
            {
                this.serverService.GetInviteFacebookFriendCountDown ();
            });
        }

        public void FacebookShare()
        {
            this.SendMessage (() =>
            {
                this.serverService.FacebookShare ();
            });
        }

        public void StartSubscriptionItem(string itemID)
        {
            this.SendMessage (() =>
            {
                this.serverService.StartSubscriptionItem (itemID);
            });
        }

        public void ViewCreditsAd(string itemID)
        {
            this.SendMessage (() =>
            {
                this.serverService.ViewCreditsAd (itemID);
            });
        }

        public void ViewFatherGift()
        {
            this.SendMessage (() =>
            {
                serverService.ViewFatherGift ();
            });
        }

        public void UnlockLevelPlayAD(int levelID)
        {
            this.SendMessage (() =>
            {
                this.serverService.UnlockLevelPlayAD (levelID);
            });
        }

        public void ClaimDailyReward(ClaimDailyRewardType type)
        {
            this.SendMessage (() =>
            {
                this.serverService.ClaimDailyReward (type);
            });
        }

        /// <summary>
        /// As with EndStoryLevel, args is captured by reference, and the inner service receives its
        /// state at drain time.
        /// </summary>
        public void ClaimDailyMissionReward(MissionMessageArgs args)
        {
            this.SendMessage (() =>
            {
                this.serverService.ClaimDailyMissionReward (args);
            });
        }

        public void ClaimActivityMission(int missionID)
        {
            this.SendMessage (() =>
            {
                this.serverService.ClaimActivityMission (missionID);
            });
        }

        public void RefreshDailyMission()
        {
            this.SendMessage (() =>
            {
                serverService.RefreshDailyMission ();
            });
        }

        public void StartEndlessLevel(string levelID)
        {
            this.SendMessage (() =>
            {
                this.serverService.StartEndlessLevel (levelID);
            });
        }

        public void EndEndlessLevel(EndlessEndMessage message)
        {
            this.SendMessage (() =>
            {
                this.serverService.EndEndlessLevel (message);
            });
        }

        public void ClaimEndlessMission(int missionID)
        {
            this.SendMessage (() =>
            {
                this.serverService.ClaimEndlessMission (missionID);
            });
        }

        public void SetEndlessOperaPlayFlag(string levelID, CardSlotItem item)
        {
            this.SendMessage (() =>
            {
                this.serverService.SetEndlessOperaPlayFlag (levelID, item);
            });
        }

        public void ClaimMonthCardReward()
        {
            this.SendMessage (() =>
            {
                this.serverService.ClaimMonthCardReward ();
            });
        }

        public void OpenGachabox(GachaboxType gachaboxType)
        {
            this.SendMessage (() =>
            {
                this.serverService.OpenGachabox (gachaboxType);
            });
        }

        public void SelectPet(string itemID)
        {
            this.SendMessage (() =>
            {
                this.serverService.SelectPet (itemID);
            });
        }

        /// <summary>
        /// A parameterless request captures only this; the queued action is just the deferred call.
        /// </summary>
        public void StartDailyLevel()
        {
            SendMessage(()=>{
                this.serverService.StartDailyLevel();
            });
        }

        public void EndDailyLevel(StoryLevelEndMessage message)
        {
            SendMessage(()=>{
                this.serverService.EndDailyLevel(message);
            });
        }

        public void ClaimDailyLevel(bool isDouble)
        {
            SendMessage (()=>{
                this.serverService.ClaimDailyLevel (isDouble);
            });
        }

        public void ClaimRandomEntry(string itemID)
        {
            SendMessage(()=>{
                this.serverService.ClaimRandomEntry(itemID);
            });
        }

        /// <summary>
        /// Only enqueues, without invoking anything. Because it is public, extra actions queued
        /// here run in the same order as the request methods' closures.
        /// </summary>
        public void SendMessage(Action action)
        {
            this.writeQueue.Enqueue (action);
        }

        /// <summary>
        /// Empty the returned queue before the next call. Trace with queues A and B: call 1 returns
        /// A, and new requests go to B. If an action x is left in A, call 2 returns B, and new
        /// requests land in A behind x. Call 3 then returns A, so x runs after requests made later.
        /// With nothing queued, the call returns an empty queue.
        /// </summary>
        public Queue<Action> GetQueue()
        {
            Utility.Swap<Queue<Action>> (ref writeQueue, ref readQueue);
            return this.readQueue;
        }
    }
}
