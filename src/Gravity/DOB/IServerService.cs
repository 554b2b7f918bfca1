/*
 * Lists the requests a client can make of the game server: login and data fetches, purchases and
 * item use, level start, end and unlocks, tutorials, ads, rewards, missions, endless and daily
 * levels, gachaboxes and pets. Every method returns void, so a caller gets no result from the call
 * itself. Story and daily level ends both use StoryLevelEndMessage.
 */
namespace Gravity.DOB
{
    /// <summary>
    /// The game operations a client asks of the server; each answer comes back through ClientService.
    /// </summary>
    public interface IServerService
    {
        void Login(string username, string password);
        void Logout();
        void GetPlayerData();
        void GetInventoryData();
        void GetStateData();
        void BuyShopItem(int id);
        void BuyItem(ItemType itemType, string itemID, int payment);
        void UseHintItem(int amount);
        void UseStepItem(int amount);
        void UseStillItem(int amount);
        void RemoveCharacterNewFlag(string itemID);
        void SelectCharacter(string itemID);
        void StartStoryLevel(int levelID);
        void EndStoryLevel(StoryLevelEndMessage message);
        void UnlockLevelPage(int pageID);
        void UnlockLevel(int levelID);
        void SetLevelChapterUnlockState(int chapterID);
        void SetTutorialState(int state);
        void GetTutorialState();
        void SetTriggerTutorialState(uint triggerState);
        void GetTriggerTutorialState();
        void GetViewAdCountDown();
        void ViewAd(AdCategory category);
        void GetLastLevelID();
        void ClaimFreeReward();
        void GetClaimFreeRewardCountDown();
        /// <summary>
        /// CardSlotItem is a flag set, so one call can mark several card slots, e.g. SlotA|SlotC is
        /// 5.
        /// </summary>
        void SetOperaPlayFlag(int pageID, CardSlotItem item);
        /// <summary>
        /// The CurrencyType chooses how the chapter is paid for: Gold, Diamond, or CNY as a store
        /// purchase.
        /// </summary>
        void UnlockChapter(int chapterID, CurrencyType currencyType);
        void ClaimLevelPageReward(int pageID);
        void SetRateGameFlag(PopItemFlag flag);
        void InviteFacebookFriend();
        void GetInviteFacebookFriendCountDown();
        void FacebookShare();
        void StartSubscriptionItem(string itemID);
        void ViewCreditsAd(string itemID);
        void ViewFatherGift();
        void UnlockLevelPlayAD(int levelID);
        void ClaimDailyReward(ClaimDailyRewardType type);
        void ClaimDailyMissionReward(MissionMessageArgs args);
        void ClaimActivityMission(int missionID);
        void RefreshDailyMission();
        /// <summary>
        /// Endless levels are named by a string ID, while story levels use int IDs.
        /// </summary>
        void StartEndlessLevel(string levelID);
        void EndEndlessLevel(EndlessEndMessage message);
        void ClaimEndlessMission(int missionID);
        /// <summary>
        /// Same flag marking as SetOperaPlayFlag, keyed by the endless level's string ID.
        /// </summary>
        void SetEndlessOperaPlayFlag(string levelID, CardSlotItem item);
        void ClaimMonthCardReward();
        void OpenGachabox(GachaboxType gachaboxType);
        void SelectPet(string itemID);
        void StartDailyLevel();
        void EndDailyLevel(StoryLevelEndMessage message);
        void ClaimDailyLevel(bool isDouble);
        void ClaimRandomEntry(string itemID);
    }
}
