/*
 * Runs the game's server logic locally on the device. Each client request arrives as a method call
 * and is checked against the static tables in GameDataSet and the three stored records (player,
 * inventory, state). The method then changes those records, writes them through DatabaseService,
 * pushes fresh snapshots through the clientService push events, and answers with a matching
 * Raise…Event reply. Init must run once before BeginGame: it loads the database and game data and
 * wires purchases. BeginGame brings the records in line with the tables, schedules the midnight
 * reset and registers mission objectives, and EndGame undoes the session wiring. Ad-gated actions
 * finish inside AdvertisementManager callbacks, and a few fields carry data from a request to its
 * later callback.
 */
namespace Gravity.DOB
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Reflection;
    using UnityEngine;
    using Gravity.Platform;
    using Gravity.Platform.Belverio;

    /// <summary>
    /// Reached through the static Instance property. Every reply path dereferences clientService,
    /// so that field must be assigned before any request is handled.
    /// </summary>
    public class LocalServerService : IServerService
    {
        /// <summary>
        /// Tags log output with this class's name, which is taken from the runtime declaring type
        /// of the current method.
        /// </summary>
        static readonly ILogger logger = new UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Lazy holder for the single instance: the static field is built the first time Nested is
        /// touched, which is the first read of Instance. The empty static constructor keeps the C#
        /// compiler from marking the type beforefieldinit, so the runtime cannot run that
        /// initializer any earlier.
        /// </summary>
        private class Nested
        {
            internal static readonly LocalServerService instance = new LocalServerService();

            static Nested()
            {
            }
        }

        /// <summary>
        /// Multiplier for the bonus that a ClearLevelSuccess or ClearLevelFailed ad grants on top
        /// of levelRewards. EndEndlessLevel and AddStarNumberRewards set it from a weighted draw.
        /// EndStoryLevel sets it to 0 before scoring, and HandleRewarded sets it to 0 once the ad
        /// reaches its view cap. The bonus only runs while it is above 0.
        /// </summary>
        private int levelRewardFactor = 1;

        /// <summary>
        /// Rewards from the most recent level end, kept so that a later level ad can grant them
        /// again, multiplied by levelRewardFactor. EndStoryLevel, AddStarNumberRewards and
        /// EndEndlessLevel each clear it before refilling it.
        /// </summary>
        private List<Reward> levelRewards = new List<Reward>();

        /// <summary>
        /// Credits item that ViewCreditsAd queued for the next CreditsReward ad. HandleRewarded
        /// reads it once the ad finishes, and nothing in this class clears it afterwards.
        /// </summary>
        private string cachedCreditsItemID = null;

        /// <summary>
        /// Handle of the scheduled midnight task. A non-null value means a reset is already
        /// pending, so DailyResetCountdownTask does not schedule a second one.
        /// </summary>
        private IEnumerator dailyResetTask = null;

        /// <summary>
        /// Social provider that InitFacebook assigns. InviteFacebookFriend and FacebookShare use it
        /// directly, so they need BeginGame to have run first; ClearFacebook checks it for null.
        /// </summary>
        private BelverioServiceProvider belverioProvider;

        /// <summary>
        /// Daily challenge level picked by StartDailyLevel and consumed by EndDailyLevel. The value
        /// 0 means no level is picked.
        /// </summary>
        private int startDailyLevelID = 0;

        public event Action MessageCreated;

        /// <summary>
        /// Returns the one instance built by the Nested holder. The first read creates it.
        /// </summary>
        public static LocalServerService Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Shop item that is waiting for its rewarded ad. LocalAddShopItem sets it for AdHint
        /// items, and BuyAdsPowerUpItem reads it and then clears it.
        /// </summary>
        private ShopItemData adCacheShopData = null;

        /// <summary>
        /// Shop ID that goes with adCacheShopData. BuyAdsPowerUpItem echoes it back in its
        /// BuyShopItem reply.
        /// </summary>
        private int adCacheShopID = 0;

        // database
        Player player;
        /// <summary>
        /// The three stored records (player, inventory, state) are loaded once in Init. A request
        /// that changes them calls the matching Save and Sync methods before replying, so the
        /// database and the client stay in step.
        /// </summary>
        Inventory inventory;
        State state;
        /// <summary>
        /// Target of every reply and push event. Only this file's assembly can assign it.
        /// </summary>
        internal ClientService clientService;

        // manager for timetask
        TimeService timeService;

        // database
        DatabaseService database;

        // GameData
        GameDataSet gameData;

        // the manager for objectives
        ObjectiveManager objectiveManager;

        /// <summary>
        /// Single seeded generator. It drives the ad-type draw, gachabox draws, reward-factor draws
        /// and the daily mission and daily level picks, so Init has to run before any of those.
        /// </summary>
        System.Random random;

        /// <summary>
        /// Level ID recorded by StartStoryLevel. EndStoryLevel scores against this value rather
        /// than any ID in the end message, and then sets it back to 0.
        /// </summary>
        int startedStoryLevelID;

        /// <summary>
        /// Makes EndStoryLevel refuse unless StartStoryLevel succeeded first. A second start before
        /// an end simply replaces the recorded level.
        /// </summary>
        bool storyLevelStarted = false;

        /// <summary>
        /// Order matters here. The random generator and objective manager come first, then the
        /// database load, game data and the record lookups. The daily mission reset reads both
        /// state and gameData, and CheckEndlessLockState reads state, so both have to follow the
        /// lookups.
        /// </summary>
        public void Init()
        {
            int seed = Utility.GenerateRandomInt32();
            random = new System.Random(seed);

            objectiveManager = new ObjectiveManager();
            // Any objective change pushes the state record to the client through
            // HandleObjectiveStateChanged, so mission progress stays visible without a save.
            objectiveManager.ObjectiveStateChanged += HandleObjectiveStateChanged;

            database = DatabaseService.Instance;
            // Load returns true when it had to create a new database; the flag is used below.
            bool isNewDatabase = database.Load();

            gameData = GameDataSet.Instance;
            gameData.Init();

            GameDataSet.Instance.Init();
            LeaderboardScoreReporter.Instance.Init();

            timeService = TimeService.Instance;

            // These record references are kept for the whole session. Other methods change them in
            // place and save them with database.Update.
            player = database.FindPlayer();
            inventory = database.FindInventory();
            state = database.FindState();

            // A new database has no daily missions yet, so they are rolled here. An existing
            // database keeps its stored set until the next day change.
            if (isNewDatabase)
            {
                ResetDailyMission();
            }

            // Registers store products and attaches the purchase handlers before any purchase or
            // restore can be started.
            InitIAP();

            // Opens the endless chapter at once if its unlock level was already unlocked in the
            // loaded state.
            CheckEndlessLockState();
        }

        /// <summary>
        /// Only closes the database. Event handlers and the midnight task are left as they are.
        /// </summary>
        public void Shutdown()
        {
            database.Shutdown();
        }

        /// <summary>
        /// Starts a session. The day-change test uses the stored LastLogin, so LastLogin is only
        /// updated at the end, after both tests have read the old value. The records are first
        /// brought in line with the data tables and objectives are registered, and only then is the
        /// LoginDays event posted, so the new objectives receive it. Everything is saved and pushed
        /// once at the end.
        /// </summary>
        public void BeginGame()
        {
            DateTime now = TimeUtility.Now();
            if (!TimeUtility.IsSameDay(player.LastLogin, now))
            {
                // Runs at most once per calendar day across sessions. Example: last login 23:50
                // yesterday, now 08:00 → a different day, so the reset runs.
                DailyReset();
            }

            // Creates missing chapter and level states. CheckStarAmountLevelItems and the later
            // level methods index into these states, so this has to run first.
            BeginLevel();
            CheckStarAmountLevelItems();
            DailyResetCountdownTask();
            BeginInitAd();
            BeginFreeReward();
            // BeginMission resets the objective manager and registers all open missions. The
            // LoginDays event below is posted after this, so those objectives count it.
            BeginMission();
            InitFacebook();
            BeginSubscriptionItems();
            VerifyMonthCard();

            if (!TimeUtility.IsSameDay(player.LastLogin, now))
            {
                // Posted with 1 only on the first session of a day, so each calendar day adds at
                // most one login day.
                objectiveManager.PostEvent(KPIType.LoginDays, 1);
            }
            player.LastLogin = now;

            SavePlayer();
            SaveState();
            SaveInventory();

            SyncPlayer();
            SyncState();
            SyncInventory();
        }

        /// <summary>
        /// Closes a session. Objectives are dropped and the social handlers are removed, so a later
        /// BeginGame can attach them again without doubling them. All three records are written.
        /// </summary>
        public void EndGame()
        {
            EndMission();
            ClearFacebook();

            SavePlayer();
            SaveInventory();
            SaveState();
        }

        /// <summary>
        /// Daily refresh, called from BeginGame on a new day, from the midnight task and from
        /// AdminDailyReset. It clears the share cooldown, the per-item ad power-up view counts and
        /// the endless challenge counts. It also rolls new daily missions and daily levels and
        /// zeroes activity progress. It does not save or push anything itself; BeginGame and
        /// OnDailyReset do that afterwards.
        /// </summary>
        private void DailyReset()
        {
            player.FacebookState.ShareState = FacebookInviteState.Normal;
            foreach (var item in inventory.AdsPowerUpItems)
            {
                item.Value.AdViewCount = 0;
            }
            foreach (var item in state.EndlessLevelStates)
            {
                item.Value.ChallengeCount = 0;
            }
            ResetDailyMission();
            ResetActivityMissions();
            ResetDailyLevelMission();
        }

        /// <summary>
        /// Brings ad states up to date at session start. Each ad item in the data table that has no
        /// stored state gets one that is immediately watchable, with zero views. Then every state
        /// still counting down whose cooldown has passed becomes watchable again. Example:
        /// CountDown 30 min, StartTime 10:00, now 10:45 → 45 min ≥ 30 min, so it flips to
        /// CountDownComplete.
        /// </summary>
        private void BeginInitAd()
        {
            var _ads = AdvertisementManager.Instance;
            DateTime now = TimeUtility.Now();
            AdvertisementItem itemData = null;
            foreach (var item in gameData.advertisementItemDictionary)
            {
                // States already stored keep their view counts and timers. Only missing items get
                // a new entry.
                if (state.AdItemStates.ContainsKey(item.Key))
                {
                    continue;
                }
                AdvertisementItemState itemState = new AdvertisementItemState()
                {
                    ItemID = item.Key,
                    ViewCount = 0,
                    StartTime = new DateTime(),
                    ItemState = AdsItemSate.CountDownComplete,
                };
                state.AdItemStates.Add(item.Key, itemState);
            }

            // Unlike GetViewAdCountDown, this pass does not compare views with PlayAdCount; it
            // only checks whether the cooldown has passed.
            foreach (var item in state.AdItemStates.Values)
            {
                if (item.ItemState != AdsItemSate.CountDown)
                {
                    continue;
                }
                itemData = gameData.GetAdvertisementItemData(item.ItemID);
                if (itemData.EnableCountDown == false)
                {
                    continue;
                }
                if (now - item.StartTime >= itemData.CountDown)
                {
                    item.ItemState = AdsItemSate.CountDownComplete;
                }
            }

        }

        /// <summary>
        /// Advances ad timers on request and answers with a payload-free reply; the client reads
        /// the new timers from the state push. For each item counting down with countdown enabled,
        /// reaching PlayAdCount ends it (Finish) and an elapsed cooldown makes it watchable again.
        /// The record is saved and pushed only if something changed. Example: PlayAdCount 5,
        /// ViewCount 2, cooldown 10 min, started 12 min ago → CountDownComplete.
        /// </summary>
        public void GetViewAdCountDown()
        {
            Boolean change = false;
            DateTime now = TimeUtility.Now();
            AdvertisementItem itemData = null;
            foreach (var item in state.AdItemStates.Values)
            {
                if (item.ItemState != AdsItemSate.CountDown)
                {
                    continue;
                }
                itemData = gameData.GetAdvertisementItemData(item.ItemID);
                if (itemData.EnableCountDown == false)
                {
                    continue;
                }
                // The cap test comes before the timer test, so an item that has used up its views
                // becomes Finish even after its cooldown has passed.
                if (item.ViewCount >= itemData.PlayAdCount)
                {
                    change = true;
                    item.ItemState = AdsItemSate.Finish;
                    continue;
                }
                if (now - item.StartTime >= itemData.CountDown)
                {
                    change = true;
                    item.ItemState = AdsItemSate.CountDownComplete;
                }
            }
            if (change)
            {
                SaveState();
                SyncState();
            }
            clientService.RaiseReplyGetViewAdCountDownEvent();
        }

        /// <summary>
        /// A credits item can be earned only once: an ID already in AdsPowerUpItems fails at once.
        /// Otherwise the ID is stored in cachedCreditsItemID and the normal CreditsReward ad flow
        /// runs. HandleRewarded adds the item only after the ad finishes.
        /// </summary>
        public void ViewCreditsAd(string itemID)
        {
            if (inventory.AdsPowerUpItems.ContainsKey(itemID))
            {
                ViewAdReplyMessage replyMessage = new ViewAdReplyMessage()
                {
                    Category = AdCategory.CreditsReward,
                    creditsItemID = itemID
                };
                clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                return;
            }
            cachedCreditsItemID = itemID;
            this.ViewAd(AdCategory.CreditsReward);
        }

        /// <summary>
        /// Runs the gate checks for one ad category and, if all pass, shows an ad of a randomly
        /// drawn type. Every refusal raises Failed synchronously. A shown ad answers later through
        /// HandleRewarded, which sends the final ViewAd reply. Checks in order: the data entry
        /// exists, the state exists (created on demand), the ad-free package only suppresses the
        /// three non-reward categories, the item is watchable, views are below PlayAdCount, and
        /// FreeDiamond has not been used this cycle.
        /// </summary>
        public void ViewAd(AdCategory category)
        {
            ViewAdReplyMessage replyMessage = new ViewAdReplyMessage()
            {
                Category = category
            };
            AdvertisementItem itemData = gameData.GetAdvertisementItemData(category);
            if (itemData == null)
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                return;
            }
            AdvertisementItemState itemState = null;
            // States are keyed by the item's ItemID, not the category. A missing state is created
            // as watchable with the default view count.
            if (!state.AdItemStates.TryGetValue(itemData.ItemID, out itemState))
            {
                itemState = new AdvertisementItemState();
                itemState.ItemID = itemData.ItemID;
                itemState.ItemState = AdsItemSate.CountDownComplete;
                state.AdItemStates.Add(itemData.ItemID, itemState);
            }
            // Owning the ExemptAD package suppresses only the main-menu, level-failed and native
            // ads. Reward ads are still allowed.
            if (category == AdCategory.ClearLevelFailed || category == AdCategory.EnterMainMenu || category == AdCategory.NativeAd)
            {
                if (CheckPackageFlag(PackageCategoryFlag.ExemptAD))
                {
                    clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                    return;
                }
            }
            if (itemState.ItemState != AdsItemSate.CountDownComplete)
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                return;
            }
            if (itemState.ViewCount >= itemData.PlayAdCount)
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                return;
            }
            // IsViewAd is set after a FreeDiamond ad and cleared by ClaimFreeReward, so this ad
            // can be watched once per free-reward cycle.
            if (itemData.Category == AdCategory.FreeDiamond && player.FreeRewardState.IsViewAd)
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                return;
            }

            // A configuration whose weighted draw gives no entry ends as Failed here rather than
            // showing nothing.
            AdsType adType = RandomAdsType(itemData);
            if (adType == AdsType.None)
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                return;
            }

            // Sends two analytics events from one builder: the bare "PlayerViewAds" name first,
            // then the same text with "_" and the category name appended.
            StringBuilder strBuilder = new StringBuilder("PlayerViewAds");
            AnalyticsManager.Instance.SendEvent(strBuilder.ToString());
            strBuilder.AppendFormat("_{0}", category.ToString());
            AnalyticsManager.Instance.SendEvent(strBuilder.ToString());

            var _ads = AdvertisementManager.Instance;
            // The callback passes the category along so that HandleRewarded can look the item and
            // state up again when the ad ends.
            _ads.Show(itemData.AdGroupItemID, adType, (result) => HandleRewarded(result, category));
        }

        /// <summary>
        /// Weighted pick of the ad network type. Next(0, TotalWeight) returns a value from 0 up to
        /// TotalWeight − 1; example: weights 3 and 1 give a total of 4 and a roll of 0–3. DrawItem
        /// maps the roll to an entry, and a null entry becomes AdsType.None. A total of 0 makes
        /// Next return 0.
        /// </summary>
        private AdsType RandomAdsType(AdvertisementItem itemData)
        {
            int random = this.random.Next(0, itemData.AdItemsRandom.TotalWeight);
            AdsTypeItem item = itemData.AdItemsRandom.DrawItem(random);
            if (item == null)
            {
                return AdsType.None;
            }
            return item.Type;
        }

        /// <summary>
        /// Ad-finished callback for ViewAd and UnlockLevelPlayAD. Non-finished results reply with
        /// the matching code and stop. A FreeChallenge ad also answers the waiting endless-level
        /// start, because that start was waiting on this ad. On Finished it counts the view, moves
        /// the ad state on, applies the category's own effect, grants the level bonus and
        /// RewardItems, and then saves, pushes and replies Finished.
        /// </summary>
        private void HandleRewarded(AdsResult result, AdCategory category)
        {
            ViewAdReplyMessage replyMessage = new ViewAdReplyMessage()
            {
                Category = category
            };
            if (result == AdsResult.NotReady)
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.NotReady, replyMessage);
                if (category == AdCategory.FreeChallenge)
                {
                    clientService.RaiseReplyStartEndlessLevelEvent(LevelResult.PlayAdNotReady);
                }
                return;
            }
            else if (result == AdsResult.NetworkNotReachable)
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.NetworkNotReachable, replyMessage);
                if (category == AdCategory.FreeChallenge)
                {
                    clientService.RaiseReplyStartEndlessLevelEvent(LevelResult.PlayAdNotReady);
                }
                return;
            }
            else if (result != AdsResult.Finished)
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                return;
            }

            // The data and state are looked up again rather than captured when the ad was shown.
            // The state normally exists, because ViewAd creates it before showing.
            AdvertisementItem itemData = gameData.GetAdvertisementItemData(category);
            if (itemData == null)
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                return;
            }

            AdvertisementItemState itemState = null;
            if (!state.AdItemStates.TryGetValue(itemData.ItemID, out itemState))
            {
                clientService.RaiseReplyViewAdEvent(ViewAdResult.Failed, replyMessage);
                return;
            }

            // State after a finished view. Example with PlayAdCount 3: views 1 and 2 start a
            // cooldown (or stay watchable when countdown is off), and view 3 sets Finish.
            itemState.ViewCount++;
            if (itemState.ViewCount >= itemData.PlayAdCount)
            {
                itemState.ItemState = AdsItemSate.Finish;
            }
            else if (itemData.EnableCountDown)
            {
                itemState.ItemState = AdsItemSate.CountDown;
                itemState.StartTime = TimeUtility.Now();
            }
            else
            {
                itemState.ItemState = AdsItemSate.CountDownComplete;
            }

            // The avatar side effects run only while views remain below PlayAdCount: the view that
            // reaches the cap skips them and goes straight on to the generic rewards. The shop-item,
            // free-challenge and credits effects run on every view, the last one included.
            if (itemState.ViewCount < itemData.PlayAdCount || category == AdCategory.RewardShopItem
                || category == AdCategory.FreeChallenge || category == AdCategory.CreditsReward)
            {
                // Category-specific effects. Cases that return here skip the level bonus,
                // RewardItems and the Finished reply below.
                switch (category)
                {
                    case AdCategory.EnterMainMenu:
                        break;
                    case AdCategory.ClearLevelFailed:
                        break;
                    case AdCategory.FreeDiamond:
                        // Marks the free-diamond ad as used for this free-reward cycle, so ViewAd
                        // refuses another until the next claim.
                        player.FreeRewardState.IsViewAd = true;
                        break;
                    case AdCategory.ClearLevelSuccess:
                        break;
                    case AdCategory.Avater_SnowMan_3:
                    case AdCategory.Avater_SnowMan_6:
                    case AdCategory.Avater_SnowMan_7:
                    case AdCategory.Avater_SnowMan_9:
                    case AdCategory.Avater_SnowMan_12:
                    case AdCategory.Avater_SnowMan_13:
                    case AdCategory.Avater_SnowMan_14:
                        // Avatar ads grant nothing per view. They only report ViewAdOnce and store
                        // the new view count; the views that lead up to PlayAdCount are counted
                        // here.
                        clientService.RaiseReplyViewAdEvent(ViewAdResult.ViewAdOnce, replyMessage);
                        SaveState();
                        SyncState();
                        return;
                    case AdCategory.UnlockLevelNode:
                        break;
                    case AdCategory.RewardShopItem:
                        // Grants the shop item waiting in adCacheShopData. BuyAdsPowerUpItem does
                        // its own save, push and BuyShopItem reply.
                        this.BuyAdsPowerUpItem();
                        return;
                    case AdCategory.FreeChallenge:
                        // The ad stood in for a challenge attempt, so the pending endless start
                        // succeeds. No ChallengeCount is taken here.
                        clientService.RaiseReplyStartEndlessLevelEvent(LevelResult.Success);
                        return;
                    case AdCategory.CreditsReward:
                        // Marks the cached credits item as earned with AdViewCount 1, which makes
                        // ViewCreditsAd refuse it from now on. An ID already present is left
                        // alone.
                        if(!string.IsNullOrEmpty(cachedCreditsItemID)
                            && !inventory.AdsPowerUpItems.ContainsKey(cachedCreditsItemID))
                        {
                            inventory.AdsPowerUpItems.Add(cachedCreditsItemID, new AdsPowerUpItem()
                            {
                                ItemID = cachedCreditsItemID,
                                AdViewCount = 1
                            });
                        }
                        break;
                    default:
                        break;
                }
            }

            // Level ads replay the last level's rewards times levelRewardFactor, on top of what
            // the level end already gave. Example: levelRewards holds one Reward of 5 and the
            // factor is 3 → 15 is added, and the reply lists a copy with Amount 15.
            bool isLevelReward = category == AdCategory.ClearLevelSuccess
                || category == AdCategory.ClearLevelFailed ? true : false;
            if (levelRewardFactor > 0 && isLevelReward)
            {
                AddItems(levelRewards, levelRewardFactor);
                foreach (Reward r in levelRewards)
                {
                    Reward tempR = new Reward(r.ItemType, r.ItemID, r.Amount * levelRewardFactor);
                    replyMessage.EntryList.Add(tempR);
                }
                // After the final allowed view, the bonus is dropped so that later level ads give
                // nothing until the next level end refills it.
                if (itemState.ViewCount >= itemData.PlayAdCount)
                {
                    levelRewards.Clear();
                    levelRewardFactor = 0;
                }
            }

            // Fixed per-view rewards from the ad item data. They are granted on every finished
            // view that reaches this point.
            if (itemData.RewardItems != null)
            {
                AddItems(itemData.RewardItems);
                replyMessage.EntryList.AddRange(itemData.RewardItems);
            }

            SavePlayer();
            SaveState();
            SaveInventory();

            SyncPlayer();
            SyncState();
            SyncInventory();

            clientService.RaiseReplyViewAdEvent(ViewAdResult.Finished, replyMessage);
        }

        /// <summary>
        /// Schedules OnDailyReset for the coming midnight. The next day's date is rebuilt with a
        /// 00:00 time, and the delay is that moment minus now. Example: now 21:30 → the task fires
        /// in 2 h 30 min. Nothing happens while a task is already pending.
        /// </summary>
        private void DailyResetCountdownTask()
        {
            if (dailyResetTask != null)
            {
                return;
            }
            DateTime now = TimeUtility.Now();
            DateTime tomorrow = now.AddDays(1);
            DateTime nextDay = new DateTime(
                tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0);
            dailyResetTask = timeService.CreateScheduledAction(
                this.OnDailyReset, (nextDay - now));
            timeService.StartTask(dailyResetTask);
        }

        /// <summary>
        /// Midnight handler. It resets daily data and expires the month card if due, then saves and
        /// pushes everything. The task field is set back to null before rescheduling, because
        /// DailyResetCountdownTask returns early while it is set.
        /// </summary>
        private void OnDailyReset()
        {
            DailyReset();
            this.VerifyMonthCard();
            timeService.StopTask(dailyResetTask);
            dailyResetTask = null;

            SaveInventory();
            SavePlayer();
            SaveState();

            SyncInventory();
            SyncPlayer();
            SyncState();

            DailyResetCountdownTask();
        }

        #region Facebook

        /// <summary>
        /// Whether the one-time account-binding reward has already been granted.
        /// </summary>
        public bool BindFacebookSuccess
        {
            get
            {
                return player.BindFacebookSuccess;
            }
        }

        /// <summary>
        /// Subscribes to the social callbacks for this session; ClearFacebook removes them in
        /// EndGame. It also reopens the invite if its cooldown has passed since LastInviteTime.
        /// Example: InviteTimeSpan 24 h, last invite 30 h ago → 24 h ≤ 30 h, so the invite is
        /// Normal again.
        /// </summary>
        private void InitFacebook()
        {
            belverioProvider = BelverioServiceProvider.Instance;
            belverioProvider.BindFacebookEvent += OnBindFacebookSuccess;
            belverioProvider.FacebookInviteEvent += OnFacebookInviteEvent;
            belverioProvider.FacebookShareEvent += OnFacebookShareEvent;

            FacebookFriendData facebookFriendData = gameData.FacebookFriendItem;
            // Despite its name, this holds the time elapsed since the last invite, not the current
            // time.
            TimeSpan now = TimeUtility.Now() - player.FacebookState.LastInviteTime;
            if (facebookFriendData.InviteTimeSpan <= now)
            {
                player.FacebookState.InviteState = FacebookInviteState.Normal;
            }
        }

        /// <summary>
        /// Removes the same three handlers InitFacebook added, so repeated sessions do not stack
        /// duplicate callbacks.
        /// </summary>
        private void ClearFacebook()
        {
            if (belverioProvider != null)
            {
                belverioProvider.BindFacebookEvent -= OnBindFacebookSuccess;
                belverioProvider.FacebookInviteEvent -= OnFacebookInviteEvent;
                belverioProvider.FacebookShareEvent -= OnFacebookShareEvent;
            }
        }

        /// <summary>
        /// Starts an invite with the configured share image. The outcome arrives in
        /// OnFacebookInviteEvent, which applies the cooldown and reward.
        /// </summary>
        public void InviteFacebookFriend()
        {
            belverioProvider.FacebookInvite(gameData.FacebookFriendItem.ShareImageUrl);
        }

        /// <summary>
        /// Reports the invite cooldown. Normal replies zero and false. Otherwise it replies the
        /// remaining time and true, or, once the cooldown has passed, switches to Normal, saves and
        /// replies zero and false. Example: InviteTimeSpan 24 h, 20 h elapsed → 4 h remaining.
        /// </summary>
        public void GetInviteFacebookFriendCountDown()
        {
            if (player.FacebookState.InviteState == FacebookInviteState.Normal)
            {
                clientService.RaiseReplyGetInviteFacebookFriendCountDownEvent(TimeSpan.Zero, false);
                return;
            }

            FacebookFriendData facebookFriendData = gameData.FacebookFriendItem;
            TimeSpan lastSpan = TimeUtility.Now() - player.FacebookState.LastInviteTime;
            if (facebookFriendData.InviteTimeSpan > lastSpan)
            {
                clientService.RaiseReplyGetInviteFacebookFriendCountDownEvent(facebookFriendData.InviteTimeSpan - lastSpan, true);
                return;
            }

            player.FacebookState.InviteState = FacebookInviteState.Normal;
            SavePlayer();
            SyncPlayer();
            clientService.RaiseReplyGetInviteFacebookFriendCountDownEvent(TimeSpan.Zero, false);
        }

        /// <summary>
        /// Shares with a localized title and description and the configured image.
        /// OnFacebookShareEvent handles the result.
        /// </summary>
        public void FacebookShare()
        {
            FacebookFriendData facebookFriendData = gameData.FacebookFriendItem;
            string title = Localization.Instance.Get(1019);
            string description = Localization.Instance.Get(1020);
            belverioProvider.FacebookShare(title, description, facebookFriendData.ShareImageUrl);
        }

        /// <summary>
        /// One-time binding reward. It takes only the first entry of FacebookRewardList and then
        /// sets BindFacebookSuccess, so later binds return early. An empty reward list grants
        /// nothing and leaves the flag unset.
        /// </summary>
        private void OnBindFacebookSuccess(string name, string url)
        {
            if (player.BindFacebookSuccess)
            {
                return;
            }
            FacebookReward facebookReward = gameData.FacebookRewardList.FirstOrDefault();
            if (facebookReward == null)
            {
                return;
            }
            AddItem(facebookReward.RewardItem.GetItemRef(), facebookReward.RewardItem.Amount);
            player.BindFacebookSuccess = true;
            SavePlayer();
            SyncPlayer();
        }

        /// <summary>
        /// Invite result. A failure passes the error text on. A success while the cooldown is still
        /// running gives no reward and no reply. Otherwise it starts the cooldown from now and
        /// grants RewardItem.
        /// </summary>
        private void OnFacebookInviteEvent(bool result, string errorMsg)
        {
            if (!result)
            {
                clientService.RaiseReplyInviteFacebookFriendEvent(
                    FacebookResult.Failed, errorMsg);
                return;
            }

            if (player.FacebookState.InviteState == FacebookInviteState.CountDown)
            {
                return;
            }
            player.FacebookState.InviteState = FacebookInviteState.CountDown;
            player.FacebookState.LastInviteTime = TimeUtility.Now();

            FacebookFriendData facebookFriendData = gameData.FacebookFriendItem;
            AddItem(facebookFriendData.RewardItem.GetItemRef(), facebookFriendData.RewardItem.Amount);

            SaveInventory();
            SavePlayer();
            SaveState();

            SyncPlayer();
            SyncInventory();
            SyncState();

            clientService.RaiseReplyInviteFacebookFriendEvent(
                FacebookResult.Success, string.Empty);
        }

        /// <summary>
        /// Share result. ShareState goes back to Normal only in DailyReset, so the share reward can
        /// be earned once per day. A failure passes the error text on, and a repeated success that
        /// day gives no reward and no reply.
        /// </summary>
        private void OnFacebookShareEvent(bool result, string errorMsg)
        {
            if (!result)
            {
                clientService.RaiseReplyFacebookShareEvent(
                    FacebookResult.Failed, errorMsg);
                return;
            }

            if (player.FacebookState.ShareState == FacebookInviteState.CountDown)
            {
                return;
            }
            player.FacebookState.ShareState = FacebookInviteState.CountDown;

            FacebookFriendData facebookFriendData = gameData.FacebookFriendItem;
            AddItem(facebookFriendData.ShareRewardItem.GetItemRef(),
                facebookFriendData.ShareRewardItem.Amount);

            SaveInventory();
            SavePlayer();
            SaveState();

            SyncPlayer();
            SyncInventory();
            SyncState();

            clientService.RaiseReplyFacebookShareEvent(
                FacebookResult.Success, string.Empty);
        }
        #endregion

        #region Free Reward
        /// <summary>
        /// At session start, moves the free reward from CountDown to claimable if its cooldown has
        /// passed since ClaimTime. Any other state is left unchanged.
        /// </summary>
        private void BeginFreeReward()
        {
            if (player.FreeRewardState.ItemState != FreeRewardState.CountDown)
            {
                return;
            }
            DateTime now = TimeUtility.Now();
            TimeSpan timeSpan = now - player.FreeRewardState.ClaimTime;
            if (timeSpan >= gameData.FreeRewardItemData.CountDown)
            {
                player.FreeRewardState.ItemState = FreeRewardState.CountDownComplete;
            }
        }

        /// <summary>
        /// Claiming requires the CountDownComplete state. It grants the reward list, restarts the
        /// cooldown from now and clears IsViewAd, which lets the FreeDiamond ad be watched again.
        /// </summary>
        public void ClaimFreeReward()
        {
            if (player.FreeRewardState.ItemState != FreeRewardState.CountDownComplete)
            {
                clientService.RaiseReplyClaimFreeRewardEvent(FreeRewardResult.Failed);
                return;
            }
            this.AddItems(gameData.FreeRewardItemData.RewardList);
            player.FreeRewardState.ItemState = FreeRewardState.CountDown;
            player.FreeRewardState.IsViewAd = false;
            player.FreeRewardState.ClaimTime = TimeUtility.Now();
            SaveState(); SavePlayer(); SaveInventory();
            SyncInventory(); SyncPlayer(); SyncState();
            clientService.RaiseReplyClaimFreeRewardEvent(FreeRewardResult.Success);
        }

        /// <summary>
        /// Reports the free reward cooldown, and finishes it when it has passed. Example: CountDown
        /// 4 h, claimed 2.5 h ago → replies 1.5 h and true. On expiry it also sets IsViewAd, so
        /// ViewAd refuses the FreeDiamond ad until the reward is claimed again.
        /// </summary>
        public void GetClaimFreeRewardCountDown()
        {
            DateTime now = TimeUtility.Now();
            if (player.FreeRewardState.ItemState != FreeRewardState.CountDown)
            {
                clientService.RaiseReplyGetClaimFreeRewardCountDownEvent(TimeSpan.Zero, false);
                return;
            }
            TimeSpan timeSpan = now - player.FreeRewardState.ClaimTime;
            if (timeSpan < gameData.FreeRewardItemData.CountDown)
            {
                TimeSpan countDown = gameData.FreeRewardItemData.CountDown - timeSpan;
                clientService.RaiseReplyGetClaimFreeRewardCountDownEvent(countDown, true);
                return;
            }
            player.FreeRewardState.ItemState = FreeRewardState.CountDownComplete;
            player.FreeRewardState.IsViewAd = true;
            SaveState(); SavePlayer(); SaveInventory();
            SyncInventory(); SyncPlayer(); SyncState();
            clientService.RaiseReplyGetClaimFreeRewardCountDownEvent(TimeSpan.Zero, false);
        }

        /// <summary>
        /// Daily month card claim. The player must own the card; the card must still be inside its
        /// term of Days, measured by TimeUtility.DaysSpan from MonthCardStartTime; and no claim may
        /// have been made on the same calendar day. Example: Days 30 → a span of 29 still claims,
        /// while 30 revokes the card and replies Timeout.
        /// </summary>
        public void ClaimMonthCardReward()
        {
            if (!player.FreeRewardState.OwnMonthCard)
            {
                clientService.RaiseReplyClaimMonthCardRewardEvent(MonthCardRewardResult.NoMonthCard);
                return;
            }
            DateTime now = TimeUtility.Now();
            if (TimeUtility.DaysSpan(player.FreeRewardState.MonthCardStartTime, now)
                >= gameData.monthCardData.Days)
            {
                this.RevokeMonthCard();
                clientService.RaiseReplyClaimMonthCardRewardEvent(MonthCardRewardResult.Timeout);
                return;
            }
            if (TimeUtility.IsSameDay(player.FreeRewardState.LastMonthCardClaimTime, now))
            {
                clientService.RaiseReplyClaimMonthCardRewardEvent(MonthCardRewardResult.AlreadyClaimed);
                return;
            }
            // The claim time is stored before the grant and is persisted by the SavePlayer inside
            // LocalClaimMonthCardReward.
            player.FreeRewardState.LastMonthCardClaimTime = now;
            this.LocalClaimMonthCardReward();
        }

        /// <summary>
        /// Grants the daily month card rewards with no checks of its own, then saves, pushes and
        /// replies Success. ClaimMonthCardReward applies the ownership, term and once-a-day checks
        /// before calling it.
        /// </summary>
        public void LocalClaimMonthCardReward()
        {
            foreach (Reward r in gameData.monthCardData.Rewards)
            {
                AddItem(r.ItemType, r.ItemID, r.Amount);
            }
            this.SavePlayer();
            this.SaveInventory();
            this.SyncPlayer();
            this.SyncInventory();
            clientService.RaiseReplyClaimMonthCardRewardEvent(MonthCardRewardResult.Success);
        }

        /// <summary>
        /// Expires the month card when its term is over. It is run at session start and at
        /// midnight, and the callers save afterwards.
        /// </summary>
        private void VerifyMonthCard()
        {
            if (!player.FreeRewardState.OwnMonthCard)
            {
                return;
            }
            DateTime now = TimeUtility.Now();
            if (TimeUtility.DaysSpan(player.FreeRewardState.MonthCardStartTime, now)
                >= gameData.monthCardData.Days)
            {
                this.RevokeMonthCard();
            }
        }

        /// <summary>
        /// Clears ownership and puts the start time back to DateTime.MinValue.
        /// </summary>
        private void RevokeMonthCard()
        {
            player.FreeRewardState.OwnMonthCard = false;
            player.FreeRewardState.MonthCardStartTime = DateTime.MinValue;
        }

        /// <summary>
        /// Starts the month card term at the current time. Buying again restarts the term from the
        /// new purchase time.
        /// </summary>
        private void AddMonthCard()
        {
            player.FreeRewardState.OwnMonthCard = true;
            player.FreeRewardState.MonthCardStartTime = TimeUtility.Now();
        }

        /// <summary>
        /// One-time rewards granted when a month card is bought. A null list grants nothing.
        /// </summary>
        private void AddMonthCardInitReward()
        {
            if (gameData.monthCardData.InitRewards == null)
            {
                return;
            }
            foreach (Reward r in gameData.monthCardData.InitRewards)
            {
                this.AddItem(r.GetItemRef(), r.Amount);
            }
        }

        /// <summary>
        /// NormalA costs stars collected from story levels. NormalB costs its ItemPayment in
        /// currency. Example for NormalA with a cost of 10: 25 stars → 15 left and FreeGachaboxFlag
        /// true; the next open leaves 5 and sets it false. A CNY price on NormalB ends without a
        /// draw or reply. A diamond price is spent before the draw.
        /// </summary>
        public void OpenGachabox(GachaboxType gachaboxType)
        {
            Gachabox gachabox = gameData.GetGachabox(gachaboxType);
            if (gachabox == null)
            {
                clientService.RaiseReplyOpenGachaboxEvent(
                    GachaboxResult.InvalidGachaboxType, null);
                return;
            }
            switch (gachaboxType)
            {
                case GachaboxType.NormalA:
                    if (player.FreeRewardState.GachaboxStarNumber
                        < gachabox.Config.StarNumber)
                    {
                        clientService.RaiseReplyOpenGachaboxEvent(GachaboxResult.InvalidAmount, null);
                        return;
                    }
                    player.FreeRewardState.GachaboxStarNumber -= gachabox.Config.StarNumber;
                    // Tells the client whether another star box can be opened right away.
                    player.FreeRewardState.FreeGachaboxFlag =
                        player.FreeRewardState.GachaboxStarNumber >= gachabox.Config.StarNumber;
                    break;
                case GachaboxType.NormalB:
                    Payment itemPayment = gachabox.Config.ItemPayment;
                    if (!CanAfford(itemPayment.Currency, itemPayment.Price))
                    {
                        clientService.RaiseReplyOpenGachaboxEvent(
                            GachaboxResult.NotEnoughRuble, null);
                        return;
                    }
                    if (itemPayment.Currency == CurrencyType.CNY)
                    {
                        return;
                    }
                    Spend(itemPayment.Currency, itemPayment.Price);
                    break;
                default:
                    clientService.RaiseReplyOpenGachaboxEvent(GachaboxResult.InvalidGachaboxType, null);
                    return;
            }
            this.LocalDrawGachaboxItem(gachaboxType);
        }

        /// <summary>
        /// Weighted draw from the chosen box. The roll is taken from 0 to TotalWeight − 1 and
        /// DrawItem maps it to an entry. The drawn item is granted, everything is saved and pushed,
        /// and the entry is sent in the OpenGachabox reply. LocalAddShopItem also calls this for
        /// GachaboxB special items, so it raises this reply there too.
        /// </summary>
        private void LocalDrawGachaboxItem(GachaboxType gachaboxType)
        {
            Gachabox gachabox = gameData.GetGachabox(gachaboxType);
            if (gachabox == null)
            {
                clientService.RaiseReplyOpenGachaboxEvent(
                    GachaboxResult.InvalidGachaboxType, null);
                return;
            }
            int random = this.random.Next(0, gachabox.TotalWeight);
            GachaboxEntry entry = gachabox.DrawItem(random);
            AddItem(entry.ItemType, entry.ItemID, entry.Amount);

            GachaboxReplyMessage replyMessage = new GachaboxReplyMessage();
            replyMessage.ItemType = entry.ItemType;
            replyMessage.ItemID = entry.ItemID;
            replyMessage.Amount = entry.Amount;

            this.SavePlayer();
            this.SaveInventory();
            this.SaveState();

            this.SyncPlayer();
            this.SyncInventory();
            this.SyncState();

            clientService.RaiseReplyOpenGachaboxEvent(GachaboxResult.Success, replyMessage);
        }

        /// <summary>
        /// Adds stars from a story clear; negative input counts as 0. It receives the raw numeric
        /// value of the star result. The free-box flag is then recomputed against the NormalA cost.
        /// Example: 8 stars with a cost of 10, plus 3 → 11, flag true.
        /// </summary>
        private void AddGachaboxStarNumber(int starNumber)
        {
            player.FreeRewardState.GachaboxStarNumber +=
                Mathf.Max(0, starNumber);
            Gachabox gachabox = gameData.GetGachabox(GachaboxType.NormalA);
            if (gachabox != null)
            {
                bool state = player.FreeRewardState.GachaboxStarNumber >= gachabox.Config.StarNumber;
                player.FreeRewardState.FreeGachaboxFlag = state;
            }
        }
        #endregion

        #region IAP

        /// <summary>
        /// Every product in the data table is registered before the store manager is initialized,
        /// then the success, failure and restore handlers are attached.
        /// </summary>
        private void InitIAP()
        {
            var _pm = ServiceProviderManager.Instance;
            foreach (ProductData item in gameData.productDataDictionary.Values)
            {
                _pm.Products.AddProductData(item);
            }
            _pm.Init();
            _pm.PurchaseSucceeded += OnPurchaseSucceeded;
            _pm.PurchaseFailed += OnPurchaseFailed;
            _pm.RestoreProductItem += OnRestoreProductItem;
        }

        /// <summary>
        /// Restored purchases are granted again the same way as fresh ones, but without any reply
        /// to the client. Non-repeatable packages are protected by their package flag in
        /// LocalAddShopItem. Chapters are unlocked through the CNY path, which spends nothing.
        /// Subscriptions are re-checked against the restored expiry time.
        /// </summary>
        private void OnRestoreProductItem(PurchaseArgs product)
        {
            var productData = gameData.GetProductData(product.productID);
            var orderType = productData.itemRef.category;
            if (orderType == ProductDataRef.Category.ShopItem)
            {
                this.LocalAddShopItem(productData.itemRef.itemID);
            }
            else if (orderType == ProductDataRef.Category.LevelChapter)
            {
                this.LocalUnlockChapter(productData.itemRef.itemID, CurrencyType.CNY);
            }
            else if (orderType == ProductDataRef.Category.Subscription)
            {
                this.UnlockSubscriptionItem(productData.itemRef.itemID, product.expireTime);
            }
            else
            {
                logger.Error("Unhandled orderType {0}", orderType);
            }
        }

        /// <summary>
        /// Turns a store failure into the failure reply for the product's category: shop item,
        /// chapter or subscription.
        /// </summary>
        private void OnPurchaseFailed(PurchaseArgs product, string error)
        {
            var productData = gameData.GetProductData(product.productID);
            var orderType = productData.itemRef.category;
            if (orderType == ProductDataRef.Category.ShopItem)
            {
                clientService.RaiseReplyBuyShopItemEvent(InventoryResult.PurchaseFailed,
                    productData.itemRef.itemID, error);
            }
            else if (orderType == ProductDataRef.Category.LevelChapter)
            {
                clientService.RaiseReplyUnlockChapterEvent(LevelResult.PurchaseFailed, error);
            }
            else if (orderType == ProductDataRef.Category.Subscription)
            {
                SubscriptionItemData itemData = 
                    gameData.GetSubscriptionItemData(productData.itemRef.itemID);
                clientService.RaiseReplyStartSubscriptionItemEvent(itemData.ItemID,
                    SubscriptionResult.Failed);
            }
            else
            {
                logger.Error("Unhandled orderType {0}", orderType);
            }
        }

        /// <summary>
        /// Store success: sends analytics first, then grants the product and replies for its
        /// category. For shop items, LocalAddShopItem's Spend call on a CNY price takes nothing,
        /// because the store has already charged. Subscriptions reply from inside
        /// UnlockSubscriptionItem.
        /// </summary>
        private void OnPurchaseSucceeded(PurchaseArgs product)
        {
            var productData = gameData.GetProductData(product.productID);
            var orderType = productData.itemRef.category;
            AnalyticsManager.Instance.Pay(product.productID, productData.itemRef.category.ToString(), product.productID, 1);
            if (orderType == ProductDataRef.Category.ShopItem)
            {
                this.LocalAddShopItem(productData.itemRef.itemID);
                clientService.RaiseReplyBuyShopItemEvent(InventoryResult.Success,
                    productData.itemRef.itemID, string.Empty);
            }
            else if (orderType == ProductDataRef.Category.LevelChapter)
            {
                this.LocalUnlockChapter(productData.itemRef.itemID, CurrencyType.CNY);
                clientService.RaiseReplyUnlockChapterEvent(LevelResult.Success, string.Empty);
            }
            else if (orderType == ProductDataRef.Category.Subscription)
            {
                this.UnlockSubscriptionItem(productData.itemRef.itemID, product.expireTime);
            }
            else
            {
                logger.Error("Unhandled orderType {0}", orderType);
            }
        }

        /// <summary>
        /// Starts a store purchase for one product ID. The outcome arrives later in
        /// OnPurchaseSucceeded or OnPurchaseFailed.
        /// </summary>
        private void PurchaseProductItem(string productID)
        {
            PurchaseArgs purchaseArgs = new PurchaseArgs();
            purchaseArgs.productID = productID;
            ServiceProviderManager.Instance.Purchase(purchaseArgs);
        }

        #endregion

        #region Login/Logout

        public void Login(string username, string password)
        {
            clientService.RaiseReplyLoginEvent(LoginResult.Success, string.Empty);
        }

        public void Logout()
        {
            clientService.RaiseReplyLogoutEvent(LoginResult.Success);
        }

        #endregion

        #region Data

        /// <summary>
        /// The three Get…Data requests answer by pushing the current snapshot of the record; there
        /// is no separate reply.
        /// </summary>
        public void GetPlayerData()
        {
            SyncPlayer();
        }

        public void GetInventoryData()
        {
            SyncInventory();
        }

        public void GetStateData()
        {
            SyncState();
        }

        #endregion

        #region Character

        /// <summary>
        /// Clears the new-item marker on an owned character. A missing character and one already
        /// marked as seen both give InvalidInstanceID.
        /// </summary>
        public void RemoveCharacterNewFlag(string itemID)
        {
            CharacterItem characterItem = this.inventory.GetCharacterItem(itemID);
            if(characterItem == null)
            {
                clientService.RaiseReplyRemoveCharacterNewFlagEvent(SelectionResult.InvalidInstanceID);
                return;
            }
            if(characterItem.IsNew == false)
            {
                clientService.RaiseReplyRemoveCharacterNewFlagEvent(SelectionResult.InvalidInstanceID);
                return;
            }
            characterItem.IsNew = false;
            SaveInventory();
            SyncInventory();
            clientService.RaiseReplyRemoveCharacterNewFlagEvent(SelectionResult.Success);
        }
        #endregion

        #region Select

        /// <summary>
        /// Selecting the pet that is already selected is refused. A null or empty ID clears the
        /// selection; note that a null ID compared with an empty stored selection is not equal, so
        /// that case also clears to empty. Any other ID must be an owned pet, which also loses its
        /// new marker.
        /// </summary>
        public void SelectPet(string itemID)
        {
            if (itemID == player.SelectedPet)
            {
                clientService.RaiseReplySelectPetEvent(SelectionResult.InvalidInstanceID);
                return;
            }
            if (string.IsNullOrEmpty(itemID))
            {
                player.SelectedPet = string.Empty;
            }
            else
            {
                PetItem petItem = inventory.GetPetItem(itemID);
                if (petItem == null)
                {
                    clientService.RaiseReplySelectPetEvent(SelectionResult.InvalidInstanceID);
                    return;
                }

                petItem.IsNew = false;
                player.SelectedPet = itemID;
            }

            SavePlayer();
            SaveInventory();
            SyncPlayer();
            SyncInventory();

            clientService.RaiseReplySelectPetEvent(SelectionResult.Success);
        }

        /// <summary>
        /// Selecting the current character again is refused. The character must be owned; it loses
        /// its new marker and becomes the selection.
        /// </summary>
        public void SelectCharacter(string itemID)
        {
            if (itemID == player.SelectedCharacter)
            {
                clientService.RaiseReplySelectCharacterEvent(SelectionResult.InvalidInstanceID);
                return;
            }

            CharacterItem characterItem = inventory.GetCharacterItem(itemID);
            if (characterItem == null)
            {
                clientService.RaiseReplySelectCharacterEvent(SelectionResult.InvalidInstanceID);
                return;
            }

            characterItem.IsNew = false;
            player.SelectedCharacter = itemID;

            SavePlayer();
            SaveInventory();
            SyncPlayer();
            SyncInventory();

            clientService.RaiseReplySelectCharacterEvent(SelectionResult.Success);
        }

        /// <summary>
        /// Only characters are checked: one counts as new when the inventory holds no character
        /// with that item ID. Every other type gives false.
        /// </summary>
        private bool IsNewItem(ItemType itemType, string itemID)
        {
            bool isNew = false;
            switch (itemType)
            {
                case ItemType.Character:
                    isNew = inventory.GetCharacterItemByItemID(itemID) == null;
                    break;
                default:
                    break;
            }
            return isNew;
        }
        #endregion

        #region Level

        /// <summary>
        /// Replies the level ID last cached by StartStoryLevel or UnlockLevelPage.
        /// </summary>
        public void GetLastLevelID()
        {
            clientService.RaiseReplyGetLastLevelIDEvent(state.CacheLevelID);
        }

        /// <summary>
        /// Validates the level data, its state and its lock, then records it as the running story
        /// level and caches it for its chapter and globally. It also resets the ClearLevelSuccess
        /// ad so its views start from zero for this level. The chapter and ad indexers throw
        /// KeyNotFoundException when the entries are absent; BeginLevel and BeginInitAd create them
        /// at session start.
        /// </summary>
        public void StartStoryLevel(int levelID)
        {
            LevelData levelData = gameData.GetLevelData(levelID);
            if (levelData == null)
            {
                clientService.RaiseReplyStartStoryLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            LevelState levelState = state.GetLevelState(levelID);
            if (levelState == null)
            {
                logger.Error("LevelState is null");
                clientService.RaiseReplyStartStoryLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            if (levelState.UnlockState == LevelUnlockState.Locked)
            {
                clientService.RaiseReplyStartStoryLevelEvent(LevelResult.LockedLevel);
                return;
            }
            startedStoryLevelID = levelID;
            storyLevelStarted = true;
            LevelChapterState levelChapterState = state.LevelChapterStates[levelData.ChapterID];
            levelChapterState.CachedLevelID = levelID;
            state.CacheLevelID = levelID;
            // States are keyed by ad item ID. For this reset to reach the state that ViewAd uses,
            // the ClearLevelSuccess item's ID must equal the category name.
            AdvertisementItemState itemState = state.AdItemStates[AdCategory.ClearLevelSuccess.ToString()];
            itemState.ViewCount = 0;
            itemState.ItemState = AdsItemSate.CountDownComplete;
            
            AnalyticsManager.Instance.StartLevel(levelID.ToString());

            SaveState();
            SavePlayer();

            SyncPlayer();
            SyncState();

            clientService.RaiseReplyStartStoryLevelEvent(LevelResult.Success);
        }

        /// <summary>
        /// Scores the running story level. It clears the carried ad bonus, filters the KPI values
        /// and posts them, and then splits into failure (no stars) and success. Success grants
        /// fragments, cards and first-time star rewards. It also adds gachabox stars, moves
        /// best-star totals and runs unlock checks, posts level objectives and reports to the
        /// leaderboard. Both paths save, push, clear the started flag and reply with the reply
        /// message.
        /// </summary>
        public void EndStoryLevel(StoryLevelEndMessage message)
        {
            if (storyLevelStarted == false)
            {
                clientService.RaiseReplyEndStoryLevelEvent(LevelResult.NotStarted, null);
                return;
            }
            LevelData levelData = gameData.GetLevelData(startedStoryLevelID);
            if (levelData == null)
            {
                clientService.RaiseReplyEndStoryLevelEvent(LevelResult.InvalidLevelID, null);
                return;
            }
            // Clearing the bonus first means a failed level leaves nothing for the
            // ClearLevelFailed ad. On success, AddStarNumberRewards refills it only when a new
            // star goal was reached.
            this.levelRewardFactor = 0;
            this.levelRewards.Clear();
            this.VerifyStoryLevelEndMessage(message);

            KPIConfig kpiConfig = null;
            // Each filtered value is posted twice: once under its own KPI type and once under the
            // RelatedType from its config.
            foreach (var value in message.valueDictionary)
            {
                objectiveManager.PostEvent(value.Key, value.Value);

                kpiConfig = gameData.GetKPIConfig(value.Key);
                objectiveManager.PostEvent(kpiConfig.RelatedType, value.Value);
            }

            LevelStarNumber starNumber = message.starNumber;
            LevelEndReplyMessage replyMessage = new LevelEndReplyMessage();
            if (starNumber == LevelStarNumber.None)
            {
                AnalyticsManager.Instance.FailLevel(startedStoryLevelID.ToString());
                objectiveManager.PostEvent(KPIType.FailLevelCount, 1);
            }
            else
            {
                string cardAssetName = string.Empty;
                CardItemData cardData = null;
                // A level with a card asset grants one fragment of that card's unlock fragment on
                // every successful clear. The first-time achievement check runs before the add so
                // that it can see whether the fragment was already held.
                if (!string.IsNullOrEmpty(levelData.CardAssetName))
                {
                    cardAssetName = levelData.CardAssetName;
                    cardData = GameDataSet.Instance.GetCardItemData(cardAssetName);
                    string fragmentAssetID = cardData.UnlockCardInfo.ItemID;
                    FragmentItemData fragmentItemData = GameDataSet.Instance.GetFragmentItemData(fragmentAssetID);
                    this.GetCollectFragmentCountForAchievement(fragmentAssetID,levelData);
                    this.AddFragmentItem(fragmentItemData);
                }

                LevelState levelState = state.GetLevelState(startedStoryLevelID);
                CardItem cardItem = inventory.GetCardItem(cardAssetName);
                LevelChapterState levelChapterState = state.GetLevelChapterState(levelData.ChapterID);
                LevelPageState levelPageState = state.GetLevelPageState(levelData.PageID);
                // Collected items are clamped to 0–MaxCollectionAmount, and only an improvement on
                // the best adds cards, by the difference. Example: best 2, maximum 5, reported 7 →
                // clamped to 5, so 3 cards are added and the best becomes 5.
                int collectItemCount = Mathf.Clamp(message.collectItemCount,
                    0, levelData.MaxCollectionAmount);
                if (levelState.BestCollectItemCount < collectItemCount)
                {
                    int addCount = collectItemCount - levelState.BestCollectItemCount;
                    levelState.BestCollectItemCount = collectItemCount;
                    if (cardData != null)
                    {
                        this.GetCardCountForAchievement(cardData, levelData);
                        this.AddCardItem(cardData, addCount);
                    }
                }
                this.AddStarNumberRewards(starNumber, levelState, levelData, message, ref replyMessage);
                this.CollectCardItemSuccess(starNumber, levelState, levelData, cardItem, cardData);
                this.AddGachaboxStarNumber((int)starNumber);
                // Counts stars gained against the previous result, not the best, and never below
                // 0. Example: last run Two, this run Three → 1; last Three, now One → −2, clamped
                // to 0.
                int addLevelStar = Mathf.Clamp((int)starNumber - (int)levelState.LastStarLevel, 0, 3);
                levelState.LastStarLevel = starNumber;

                // update level chapter star number
                levelChapterState.LevelChapterStarNumber -=
                    this.ConvertLevelStarNumber(levelState.BestStarLevel);
                // update level page star number
                levelPageState.LevelPageStarNumber -=
                    this.ConvertLevelStarNumber(levelState.BestStarLevel);
                // The chapter, page and global totals each subtract the old best's star value and
                // add the new best's, so they rise only by the improvement. Example: best Two, now
                // Three → −2 then +3 = +1; best Three, now One → −3 then +3 = 0.
                state.LevelStarAmount -= this.ConvertLevelStarNumber(levelState.BestStarLevel);
                levelState.BestStarLevel = this.Max(levelState.BestStarLevel, starNumber);
                levelChapterState.LevelChapterStarNumber +=
                    this.ConvertLevelStarNumber(levelState.BestStarLevel);
                levelPageState.LevelPageStarNumber +=
                    this.ConvertLevelStarNumber(levelState.BestStarLevel);
                state.LevelStarAmount += this.ConvertLevelStarNumber(levelState.BestStarLevel);
                // Unlocks are checked only after the totals are updated, because chapter and page
                // unlocking compares those star sums.
                this.UnlockLevelState(levelData);

                this.GetFullStarFinishLevelPageCount(levelData, levelPageState);

                // post objective event
                int levelThreeStarCount = this.GetLevelThreeStarNumber();
                // Posts the total count of three-star levels, not an increment.
                objectiveManager.PostEvent(KPIType.DoneThreeStarCount, levelThreeStarCount);
                objectiveManager.PostEvent(KPIType.DoneStoryLevelCount, 1);
                objectiveManager.PostEvent(KPIType.DoneSomeOneStoryLevel, this.startedStoryLevelID);
                // Like the three-star count, this posts the running total of best stars.
                objectiveManager.PostEvent(KPIType.TotalLevelStarCount, state.LevelStarAmount);
                objectiveManager.PostEvent(KPIType.CollectLevelStar, addLevelStar);

                // A newly unlocked level may be the endless chapter's unlock condition.
                this.CheckEndlessLockState();

                this.SaveInventory();
                this.SyncInventory();
                AnalyticsManager.Instance.CompleteLevel(startedStoryLevelID.ToString(), addLevelStar);
                objectiveManager.PostEvent(KPIType.FinishLevelCount, 1);

                // The leaderboard receives the ID of the level just cleared as the score.
                LeaderboardScoreReporter.Instance.ReportScore("StoryMode", levelData.LevelID);
            }
            SaveState();
            SavePlayer();

            SyncState();
            SyncPlayer();

            storyLevelStarted = false;
            startedStoryLevelID = 0;

            clientService.RaiseReplyEndStoryLevelEvent(LevelResult.Success, replyMessage);
        }

        /// <summary>
        /// Starting a paid-for or counted endless run. The UnlimitedChallenge package skips
        /// counting altogether. Otherwise the attempt needs ChallengeCount below MaxChallengeCount
        /// and uses one up. Example: Max 3 with 3 used → NotEnoughChallengeCount. DailyReset sets
        /// the counts back to zero.
        /// </summary>
        public void StartEndlessLevel(string levelID)
        {
            EndlessLevelData levelData = gameData.GetEndlessLevelData(levelID);
            if (levelData == null)
            {
                clientService.RaiseReplyStartEndlessLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            EndlessLevelState levelState = state.GetEndlessLevelState(levelID);
            if (levelState == null)
            {
                logger.Error("LevelState is null");
                clientService.RaiseReplyStartEndlessLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            PackageCategoryFlag packageFlag = player.PaymentState.PackageFlag;
            if ((packageFlag & PackageCategoryFlag.UnlimitedChallenge) != 0)
            {
                clientService.RaiseReplyStartEndlessLevelEvent(LevelResult.Success);
                return;
            }
            if (levelState.ChallengeCount >= levelData.MaxChallengeCount)
            {
                clientService.RaiseReplyStartEndlessLevelEvent(LevelResult.NotEnoughChallengeCount);
                return;
            }
            levelState.ChallengeCount++;

            this.SaveState();
            this.SavePlayer();

            this.SyncState();
            this.SyncPlayer();

            clientService.RaiseReplyStartEndlessLevelEvent(LevelResult.Success);
            AnalyticsManager.Instance.SendEvent("StartEndlessLevel");
        }

        /// <summary>
        /// Scores an endless run. A new best posts the improvement for its difficulty and reports
        /// the best to that difficulty's leaderboard. Every run then draws a reward factor and
        /// grants the endless chapter reward times LevelCount. The same reward is stored as
        /// levelRewards for the level-ad bonus. Example: reward Amount 5, LevelCount 4 → 20 now;
        /// with factor 2, a level ad later adds 40.
        /// </summary>
        public void EndEndlessLevel(EndlessEndMessage message)
        {
            EndlessLevelData levelData = gameData.GetEndlessLevelData(message.levelID);
            if (levelData == null)
            {
                clientService.RaiseReplyEndEndlessLevelEvent(LevelResult.InvalidLevelID, null);
                return;
            }
            EndlessLevelState levelState = state.GetEndlessLevelState(message.levelID);
            if (levelState == null)
            {
                logger.Error("LevelState is null");
                clientService.RaiseReplyEndEndlessLevelEvent(LevelResult.InvalidLevelID, null);
                return;
            }
            if(message.LevelCount > levelState.BestPassedLevel)
            {
                // Only the gain over the previous best is posted. Example: best 10, reached 14 →
                // 4.
                long currentIncrease = message.LevelCount - levelState.BestPassedLevel;
                levelState.BestPassedLevel = message.LevelCount;

                // post objective event
                switch (levelData.Difficulty)
                {
                    case EndlessDifficulty.Easy:
                        objectiveManager.PostEvent(KPIType.CompleteEasyEndlessLevel,
                            (int)currentIncrease);
                        LeaderboardScoreReporter.Instance.ReportScore("EasyEndlessMode",levelState.BestPassedLevel);
                        break;
                    case EndlessDifficulty.Normal:
                        objectiveManager.PostEvent(KPIType.CompleteNormalEndlessLevel,
                            (int)currentIncrease);
                        LeaderboardScoreReporter.Instance.ReportScore("NormalEndlessMode",levelState.BestPassedLevel);
                        break;
                    case EndlessDifficulty.Hard:
                        objectiveManager.PostEvent(KPIType.CompleteHardEndlessLevel,
                            (int)currentIncrease);
                        LeaderboardScoreReporter.Instance.ReportScore("HardEndlessMode",levelState.BestPassedLevel);
                        break;
                    default:
                        break;
                }
            }
            LevelEndReplyMessage replyMessage = new LevelEndReplyMessage();
            int random = this.random.Next(0, gameData.rewardFactorGachabox.TotalWeight);
            RewardFactorEntry entry = gameData.rewardFactorGachabox.DrawEntryItem(random);
            replyMessage.RewardFactor = entry.RewardFactor;
            this.levelRewardFactor = replyMessage.RewardFactor;
            this.levelRewards.Clear();
            Reward reward = gameData.endlessChapterData.Reward;
            Reward addReward = new Reward(reward.GetItemRef(), reward.Amount * message.LevelCount);
            this.levelRewards.Add(addReward);
            this.AddItem(reward.GetItemRef(), reward.Amount * message.LevelCount);

            this.SaveState();
            this.SavePlayer();

            this.SyncState();
            this.SyncPlayer();
            
            clientService.RaiseReplyEndEndlessLevelEvent(LevelResult.Success, replyMessage);
        }

        /// <summary>
        /// Buying a locked page. The page is set to RemoveAdUnlock rather than NormalUnlock, and
        /// UnlockLevelItem holds back PlayAd levels only on normally unlocked pages, so on a bought
        /// page those levels unlock like any other. The chapter's page count goes up, both level
        /// caches point at the page's first level, and that level is unlocked.
        /// </summary>
        public void UnlockLevelPage(int pageID)
        {
            LevelPageState pageState = state.GetLevelPageState(pageID);
            if (pageState == null)
            {
                clientService.RaiseReplyUnlockLevelPageEvent(LevelResult.InvalidPageID);
                return;
            }
            if (pageState.UnlockState != PageUnlockState.Lock)
            {
                clientService.RaiseReplyUnlockLevelPageEvent(LevelResult.ALreadyUnlockPage);
                return;
            }

            LevelPageData pageData = gameData.GetLevelPageData(pageID);
            Payment payment = pageData.UnlockPayment;
            if (!this.CanAfford(payment.Currency, payment.Price))
            {
                clientService.RaiseReplyUnlockLevelPageEvent(
                    GetLevelOutOfMoneyError(payment.Currency, payment.Price));
                return;
            }

            // Analytics sends the diamond event for diamond prices and the CNY event for any other
            // currency.
            if (payment.Currency == CurrencyType.Diamond)
            {
                AnalyticsManager.Instance.SendEvent(EventNameID.UnlockWithDiamond);
            }
            else
            {
                AnalyticsManager.Instance.SendEvent(EventNameID.UnlockWithCNY);
            }

            // Only a diamond price reduces the balance; Spend takes nothing for CNY.
            this.Spend(payment.Currency, payment.Price);
            pageState.UnlockState = PageUnlockState.RemoveAdUnlock;
            LevelChapterState chapterState = state.GetLevelChapterState(pageData.ChapterID);
            chapterState.UnlockedPages++;
            chapterState.CachedLevelID = pageData.LevelRange.MinValue;
            state.CacheLevelID = pageData.LevelRange.MinValue;
            LevelData unlockLevelData = gameData.GetLevelData(pageData.LevelRange.MinValue);
            this.UnlockLevelItem(unlockLevelData);
            this.CheckEndlessLockState();

            this.SaveState();
            this.SavePlayer();

            this.SyncPlayer();
            this.SyncState();

            clientService.RaiseReplyUnlockLevelPageEvent(LevelResult.Success);
        }

        /// <summary>
        /// Claims the full-star reward of an unlocked page once. Every level on the page needs
        /// three stars, so the required total is RangeSize × 3; example: six levels need 18 stars.
        /// A locked page and an already claimed page both reply ALreadyUnlockPage.
        /// </summary>
        public void ClaimLevelPageReward(int pageID)
        {
            LevelPageState pageState = state.GetLevelPageState(pageID);
            if (pageState == null)
            {
                clientService.RaiseReplyClaimLevelPageRewardEvent(LevelResult.InvalidPageID);
                return;
            }
            if (pageState.UnlockState == PageUnlockState.Lock || pageState.ClaimFlag)
            {
                clientService.RaiseReplyClaimLevelPageRewardEvent(LevelResult.ALreadyUnlockPage);
                return;
            }

            LevelPageData pageData = gameData.GetLevelPageData(pageID);
            int maxStarNumber = pageData.LevelRange.RangeSize() * 3;
            if (pageState.LevelPageStarNumber < maxStarNumber)
            {
                clientService.RaiseReplyClaimLevelPageRewardEvent(LevelResult.NotEnoughStarNumber);
                return;
            }

            this.AddItem(pageData.CompleteReward.GetItemRef(), pageData.CompleteReward.Amount);
            pageState.ClaimFlag = true;

            this.SavePlayer();
            this.SaveState();
            this.SaveInventory();

            this.SyncPlayer();
            this.SyncState();
            this.SyncInventory();
            
            clientService.RaiseReplyClaimLevelPageRewardEvent(LevelResult.Success);
        }

        /// <summary>
        /// Unlocks a locked level by watching an ad. It needs an unlocked chapter and page, and
        /// unless the level is first on its page, the previous level must have at least one star.
        /// The callback first runs HandleRewarded for UnlockLevelNode, which sends its own ViewAd
        /// reply and rewards. It then sends the unlock reply, and only a Finished result unlocks
        /// the level.
        /// </summary>
        public void UnlockLevelPlayAD(int levelID)
        {
            LevelData levelData = gameData.GetLevelData(levelID);
            LevelState levelState = state.GetLevelState(levelID);
            if (levelState == null)
            {
                clientService.RaiseReplyUnlockLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            if (levelState.UnlockState != LevelUnlockState.Locked)
            {
                clientService.RaiseReplyUnlockLevelEvent(LevelResult.ALreadyUnlockLevel);
                return;
            }
            LevelChapterState chapterState = state.GetLevelChapterState(levelData.ChapterID);
            if (chapterState.UnlockState == LevelUnlockState.Locked)
            {
                clientService.RaiseReplyUnlockLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            LevelPageState pageState = state.GetLevelPageState(levelData.PageID);
            if (pageState.UnlockState == PageUnlockState.Lock)
            {
                clientService.RaiseReplyUnlockLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            LevelPageData pageData = gameData.GetLevelPageData(levelData.PageID);
            if (levelID == pageData.LevelRange.MinValue)
            {
                // no case
            }
            else
            {
                int conditionLevelID = Mathf.Max(1, levelID - 1);
                LevelState conditionLevelState = state.GetLevelState(levelID - 1);
                if (conditionLevelState.BestStarLevel == LevelStarNumber.None)
                {
                    clientService.RaiseReplyUnlockLevelEvent(LevelResult.InvalidLevelID);
                    return;
                }
            }
            AdvertisementItem itemData = gameData.GetAdvertisementItemData(AdCategory.UnlockLevelNode);
           
            var _ads = AdvertisementManager.Instance;
            // The lambda keeps the page and level state objects fetched above and changes them
            // when the ad ends.
            _ads.Show(itemData.AdGroupItemID, AdsType.RewardedVideo, (result) =>
            {
                this.HandleRewarded(result, AdCategory.UnlockLevelNode);
                // Both not-ready and unreachable-network results report PlayAdNotReady. Any other
                // non-finished result reports PlayAdUnlockFailed.
                if (result == AdsResult.NotReady || result == AdsResult.NetworkNotReachable)
                {
                    clientService.RaiseReplyUnlockLevelEvent(LevelResult.PlayAdNotReady);
                    return;
                }
                if (result != AdsResult.Finished)
                {
                    clientService.RaiseReplyUnlockLevelEvent(LevelResult.PlayAdUnlockFailed);
                    return;
                }
                pageState.UnlockedLevels++;
                state.UnlockedLevels++;
                levelState.UnlockState = LevelUnlockState.Unlock;
                this.CheckEndlessLockState();

                this.SaveState();
                this.SavePlayer();

                this.SyncPlayer();
                this.SyncState();

                clientService.RaiseReplyUnlockLevelEvent(LevelResult.Success);
            });
        }

        /// <summary>
        /// Unlocks a level directly, with the same checks as UnlockLevelPlayAD but no ad. Example:
        /// page range 10–15, level 12 → level 11 needs at least one star; level 10 needs nothing.
        /// Both the page's and the global unlocked counters go up.
        /// </summary>
        public void UnlockLevel(int levelID)
        {
            LevelData levelData = gameData.GetLevelData(levelID);
            LevelState levelState = state.GetLevelState(levelID);
            if (levelState == null)
            {
                clientService.RaiseReplyUnlockLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            if (levelState.UnlockState != LevelUnlockState.Locked)
            {
                clientService.RaiseReplyUnlockLevelEvent(LevelResult.ALreadyUnlockLevel);
                return;
            }
            LevelChapterState chapterState = state.GetLevelChapterState(levelData.ChapterID);
            if (chapterState.UnlockState == LevelUnlockState.Locked)
            {
                clientService.RaiseReplyUnlockLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            LevelPageState pageState = state.GetLevelPageState(levelData.PageID);
            if (pageState.UnlockState == PageUnlockState.Lock)
            {
                clientService.RaiseReplyUnlockLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            LevelPageData pageData = gameData.GetLevelPageData(levelData.PageID);
            if (levelID == pageData.LevelRange.MinValue)
            {
                // no case
            }
            else
            {
                int conditionLevelID = Mathf.Max(1, levelID - 1);
                LevelState conditionLevelState = state.GetLevelState(levelID - 1);
                if (conditionLevelState.BestStarLevel == LevelStarNumber.None)
                {
                    clientService.RaiseReplyUnlockLevelEvent(LevelResult.InvalidLevelID);
                    return;
                }
            }

            pageState.UnlockedLevels++;
            state.UnlockedLevels++;
            levelState.UnlockState = LevelUnlockState.Unlock;
            this.CheckEndlessLockState();

            this.SaveState();
            this.SavePlayer();

            this.SyncPlayer();
            this.SyncState();

            clientService.RaiseReplyUnlockLevelEvent(LevelResult.Success);
        }

        /// <summary>
        /// Moves a chapter to UnlockDone. A missing chapter and one already UnlockDone are both
        /// refused with LockedLevelChapter.
        /// </summary>
        public void SetLevelChapterUnlockState(int chapterID)
        {
            LevelChapterState chapterState = state.GetLevelChapterState(chapterID);
            if (chapterState == null)
            {
                clientService.RaiseReplySetLevelChapterUnlockStateEvent(
                    LevelResult.LockedLevelChapter);
                return;
            }
            if (chapterState.UnlockState == LevelUnlockState.UnlockDone)
            {
                clientService.RaiseReplySetLevelChapterUnlockStateEvent(
                    LevelResult.LockedLevelChapter);
                return;
            }
            chapterState.UnlockState = LevelUnlockState.UnlockDone;
            SaveState();
            SyncState();
            clientService.RaiseReplySetLevelChapterUnlockStateEvent(LevelResult.Success);
        }

        /// <summary>
        /// Marks a story card slot as played. Only slots whose card was collected on this page
        /// (CardSlotFlag) are accepted. Once every card slot on the page has been played,
        /// ReadSomeStory is posted with the page ID, and this repeats on later calls. Example: a
        /// page with two cards, SlotA already played, now SlotB → both set, so the event is posted.
        /// </summary>
        public void SetOperaPlayFlag(int pageID, CardSlotItem item)
        {
            LevelPageState pageState = state.GetLevelPageState(pageID);
            if ((pageState.CardSlotFlag & item) == 0)
            {
                clientService.RaiseReplySetOperaPlayFlagEvent(LevelResult.InvalidPageID);
                return;
            }
            pageState.PlayFlag |= item;
            if (this.CheckOperaPlayed(pageState))
            {
                objectiveManager.PostEvent(KPIType.ReadSomeStory, pageID);
            }
            SaveState();
            SyncState();
            clientService.RaiseReplySetOperaPlayFlagEvent(LevelResult.Success);
        }
        
        /// <summary>
        /// Endless counterpart of SetOperaPlayFlag. It requires a collected slot and records it as
        /// played, but posts no objective.
        /// </summary>
        public void SetEndlessOperaPlayFlag(string levelID, CardSlotItem item)
        {
            EndlessLevelState levelState = state.GetEndlessLevelState(levelID);
            if ((levelState.CardSlotFlag & item) == 0)
            {
                clientService.RaiseReplySetEndlessOperaPlayFlagEvent(LevelResult.InvalidPageID);
                return;
            }
            levelState.PlayFlag |= item;
            SaveState();
            SyncState();
            clientService.RaiseReplySetEndlessOperaPlayFlagEvent(LevelResult.Success);
        }
        
        /// <summary>
        /// True when the flags share at least one bit with item.
        /// </summary>
        private bool CheckOperaPlayed(CardSlotItem playedFlag, CardSlotItem item)
        {
            return (playedFlag & item) != 0;
        }

        /// <summary>
        /// Unlocks a chapter with either currency. CNY starts a store purchase, and the unlock and
        /// its Success reply come from OnPurchaseSucceeded. Any other currency is checked against
        /// FragmentPrice; a shortfall sends only a payment notice. Failures raise the
        /// SetLevelChapterUnlockState reply, while success raises the UnlockChapter reply.
        /// </summary>
        public void UnlockChapter(int chapterID, CurrencyType currencyType)
        {
            LevelChapterState chapterState = state.GetLevelChapterState(chapterID);
            if (chapterState == null)
            {
                clientService.RaiseReplySetLevelChapterUnlockStateEvent(
                    LevelResult.InvalidChapterID);
                return;
            }
            if (chapterState.UnlockState == LevelUnlockState.UnlockDone)
            {
                clientService.RaiseReplySetLevelChapterUnlockStateEvent(
                    LevelResult.LockedLevelChapter);
                return;
            }
            LevelChapterData chapterData = gameData.GetLevelChapterData(chapterID);
            if (chapterData == null)
            {
                clientService.RaiseReplySetLevelChapterUnlockStateEvent(LevelResult.InvalidChapterID);
                return;
            }
            if (chapterData.IsComingSoon)
            {
                clientService.RaiseReplySetLevelChapterUnlockStateEvent(
                    LevelResult.InvalidChapterID);
                return;
            }
            if (currencyType == CurrencyType.CNY)
            {
                this.PurchaseProductItem(chapterData.ProductID);
                return;
            }
            if (!CanAfford(currencyType, chapterData.FragmentPrice))
            {
                this.NotifyPaymenError(currencyType, chapterData.FragmentPrice);
                return;
            }
            this.LocalUnlockChapter(chapterID, currencyType);
            clientService.RaiseReplyUnlockChapterEvent(LevelResult.Success, string.Empty);
        }

        /// <summary>
        /// Unlocks without replying; each failed check returns quietly. Only a Locked chapter
        /// changes. Diamonds are checked again and spent here, while CNY spends nothing because the
        /// store has already charged. The UnlockSomeBook objective receives the chapter ID.
        /// </summary>
        private void LocalUnlockChapter(int chapterID, CurrencyType currencyType)
        {
            LevelChapterState chapterState = state.GetLevelChapterState(chapterID);
            if (chapterState == null)
            {
                return;
            }
            if (chapterState.UnlockState != LevelUnlockState.Locked)
            {
                return;
            }
            LevelChapterData chapterData = gameData.GetLevelChapterData(chapterID);
            if (chapterData == null)
            {
                return;
            }
            if (currencyType == CurrencyType.Diamond)
            {
                if (!CanAfford(CurrencyType.Diamond, chapterData.FragmentPrice))
                {
                    return;
                }
                this.Spend(CurrencyType.Diamond, chapterData.FragmentPrice);
            }
            chapterState.UnlockState = LevelUnlockState.Unlock;
            objectiveManager.PostEvent(KPIType.UnlockSomeBook, chapterID);
            SavePlayer();
            SaveState();
            SyncPlayer();
            SyncState();
        }
        #endregion

        #region HintItem

        /// <summary>
        /// Spends hint items. Negative amounts are refused, and zero succeeds and posts 0. The
        /// affordability check must come first, because SpendHintItem does not stop the count going
        /// below zero. Analytics records one use per call, whatever the amount.
        /// </summary>
        public void UseHintItem(int amount)
        {
            if (amount < 0)
            {
                clientService.RaiseReplyUseHintItemEvent(HintItemResult.InvalidAmount);
                return;
            }
            if (!CanAffordHint(amount))
            {
                clientService.RaiseReplyUseHintItemEvent(HintItemResult.NotEnough);
                return;
            }

            this.SpendHintItem(amount);
            objectiveManager.PostEvent(KPIType.UseHintCount, amount);
            this.SavePlayer();
            this.SyncPlayer();

            AnalyticsManager.Instance.Use(EventNameID.UseHintItem,1, 0);
            clientService.RaiseReplyUseHintItemEvent(HintItemResult.Success);
        }

        /// <summary>
        /// Same flow as UseHintItem for step items.
        /// </summary>
        public void UseStepItem(int amount)
        {
            if (amount < 0)
            {
                clientService.RaiseReplyUseStepItemEvent(HintItemResult.InvalidAmount);
                return;
            }
            if (!CanAffordStep(amount))
            {
                clientService.RaiseReplyUseStepItemEvent(HintItemResult.NotEnough);
                return;
            }

            this.SpendStepItem(amount);
            AnalyticsManager.Instance.Use(EventNameID.UseStepItem, 1, 0);
            objectiveManager.PostEvent(KPIType.UseStepCount, amount);
            SavePlayer();
            SyncPlayer();
            clientService.RaiseReplyUseStepItemEvent(HintItemResult.Success);
        }

        /// <summary>
        /// Same flow as UseHintItem for hourglass items.
        /// </summary>
        public void UseStillItem(int amount)
        {
            if (amount < 0)
            {
                clientService.RaiseReplyUseStillItemEvent(HintItemResult.InvalidAmount);
                return;
            }
            if (!CanAffordStill(amount))
            {
                clientService.RaiseReplyUseStillItemEvent(HintItemResult.NotEnough);
                return;
            }

            this.SpendStillItem(amount);
            AnalyticsManager.Instance.Use(EventNameID.UseTimeItem, 1, 0);
            objectiveManager.PostEvent(KPIType.UseHourglassCount, amount);
            SavePlayer();
            SyncPlayer();
            clientService.RaiseReplyUseStillItemEvent(HintItemResult.Success);
        }
        #endregion

        #region Tutorial

        /// <summary>
        /// Stores the tutorial state and saves it. The value goes back in the reply rather than
        /// through a player push.
        /// </summary>
        public void SetTutorialState(int state)
        {
            player.TutorialState = state;
            SavePlayer();
            clientService.RaiseReplySetTutorialStateEvent(TutorialResult.Success,
                player.TutorialState);
        }

        /// <summary>
        /// Only sets the value in memory; it is written by the next SavePlayer from any other
        /// request.
        /// </summary>
        public void SetTriggerTutorialState(uint triggerStep)
        {
            player.TriggerTutorialState = triggerStep;
            clientService.RaiseReplySetTriggerTutorialStateEvent(TutorialResult.Success, player.TriggerTutorialState);
        }

        public void GetTutorialState()
        {
            clientService.RaiseReplyGetTutorialStateEvent(TutorialResult.Success,
                player.TutorialState);
        }

        /// <summary>
        /// Checks for a null player because this can be asked for before Init has loaded the
        /// records.
        /// </summary>
        public void GetTriggerTutorialState()
        {
            if (player == null)
            {
                return;
            }
            clientService.RaiseReplyGetTriggerTutorialStateEvent(
                player.TriggerTutorialState);
        }
        #endregion

        #region PopView

        /// <summary>
        /// Sets rating-prompt bits. An already set bit returns without saving or replying.
        /// </summary>
        public void SetRateGameFlag(PopItemFlag flag)
        {
            if ((player.RateGameFlag & flag) != 0)
            {
                return;
            }
            player.RateGameFlag |= flag;
            SavePlayer();
            SyncPlayer();
        }
        #endregion

        #region Dialy Reward

        /// <summary>
        /// Records the current time as FatherPackageTime, then saves and pushes.
        /// </summary>
        public void ViewFatherGift()
        {
            player.FatherPackageTime = TimeUtility.Now();
            SavePlayer();
            SyncPlayer();
        }

        /// <summary>
        /// Daily reward ladder. The reward for day DailyRewardCounter + 1 is granted. A normal
        /// claim is allowed once per calendar day and advances the counter. Ads does the same after
        /// an ad but doubles the reward and marks the day as doubled in DailyAdsCounter. AdsDelay
        /// skips the day check and, after an ad, grants the last claimed day's reward once more,
        /// but only while that day was not yet doubled. Example: counter 4, DailyAdsCounter 3 →
        /// AdsDelay grants day 4 again and DailyAdsCounter becomes 4.
        /// </summary>
        public void ClaimDailyReward(ClaimDailyRewardType type)
        {
            DateTime now = TimeUtility.Now();
            if(type != ClaimDailyRewardType.AdsDelay)
            {
                if (TimeUtility.IsSameDay(now, player.FreeRewardState.DailyRewardClaimTime))
                {
                    clientService.RaiseReplyClaimDailyRewardEvent(
                    MissionResult.AlreadyClaimed, type);
                    return;
                }
            }

            // Even AdsDelay needs an entry for the next day, since this lookup comes before the
            // type split.
            DailyRewardData itemData
                = gameData.GetDailyRewardItemData(player.FreeRewardState.DailyRewardCounter + 1);
            if(itemData == null)
            {
                clientService.RaiseReplyClaimDailyRewardEvent(
                    MissionResult.InvalidMissionID, type);
                return;
            }

            if(type == ClaimDailyRewardType.Ads || type == ClaimDailyRewardType.AdsDelay)
            {
                if(type == ClaimDailyRewardType.AdsDelay)
                {
                    if(player.FreeRewardState.DailyRewardCounter <= player.FreeRewardState.DailyAdsCounter)
                    {
                        clientService.RaiseReplyClaimDailyRewardEvent(
                        MissionResult.AlreadyClaimed, type);
                        return;
                    }
                }
                DailyRewardData itemData1
                    = gameData.GetDailyRewardItemData(player.FreeRewardState.DailyRewardCounter);
                if (type == ClaimDailyRewardType.AdsDelay && itemData1 == null)
                {
                    clientService.RaiseReplyClaimDailyRewardEvent(
                        MissionResult.InvalidMissionID, type);
                    return;
                }
                AdvertisementItem item
                    = gameData.GetAdvertisementItemData(AdCategory.DoubleDailyReward);

                var _ads = AdvertisementManager.Instance;
                _ads.Show(item.AdGroupItemID, AdsType.RewardedVideo, (result) =>
                {
                    // A not-ready ad reports AdsFailed; any other non-finished result reports
                    // UncompletedMission.
                    if (result == AdsResult.NotReady)
                    {
                        clientService.RaiseReplyClaimDailyRewardEvent(
                            MissionResult.AdsFailed, type);
                        return;
                    }
                    if (result != AdsResult.Finished)
                    {
                        clientService.RaiseReplyClaimDailyRewardEvent(
                            MissionResult.UncompletedMission, type);
                        return;
                    }
                    if (type == ClaimDailyRewardType.Ads)
                    {
                        // Factor 2 doubles each reward amount, and DailyAdsCounter is brought
                        // level with the new counter, so AdsDelay cannot double this day again.
                        this.AddItems(itemData.Rewards, 2);
                        player.FreeRewardState.DailyRewardCounter++;
                        player.FreeRewardState.DailyAdsCounter = player.FreeRewardState.DailyRewardCounter;
                        player.FreeRewardState.DailyRewardClaimTime = TimeUtility.Now();
                    }
                    else
                    {
                        this.AddItems(itemData1.Rewards, 1);
                        player.FreeRewardState.DailyAdsCounter = player.FreeRewardState.DailyRewardCounter;
                    }
                    
                    this.SavePlayer();
                    this.SaveInventory();
                    this.SaveState();

                    this.SyncPlayer();
                    this.SyncInventory();
                    this.SyncState();

                    clientService.RaiseReplyClaimDailyRewardEvent(
                        MissionResult.Success, type);
                });
            }
            else
            {
                this.AddItems(itemData.Rewards);
                player.FreeRewardState.DailyRewardCounter++;
                player.FreeRewardState.DailyRewardClaimTime = TimeUtility.Now();

                this.SavePlayer();
                this.SaveInventory();
                this.SaveState();

                this.SyncPlayer();
                this.SyncInventory();
                this.SyncState();

                clientService.RaiseReplyClaimDailyRewardEvent(
                    MissionResult.Success, type);
            }
        }
        #endregion

        #region DialyChallenge
        /// <summary>
        /// Picks the first uncompleted daily level in dictionary order and records it for
        /// EndDailyLevel. A 0 result means none is left.
        /// </summary>
        public void StartDailyLevel()
        {
            int levelID = 0;
            foreach (var item in state.DailyLevelStates)
            {
                if (item.Value.State == MissionState.Uncompleted)
                {
                    levelID = item.Key;
                    break;
                }
            }
            if(levelID == 0)
            {
                clientService.RaiseReplyStartDailyLevelEvent(LevelResult.InvalidLevelID, 0);
                return;
            }
            LevelData levelData = gameData.GetLevelData(levelID);
            if(levelData == null)
            {
                clientService.RaiseReplyStartDailyLevelEvent(LevelResult.InvalidLevelID, 0);
                return;
            }
            startDailyLevelID = levelID;
            clientService.RaiseReplyStartDailyLevelEvent(LevelResult.Success, levelID);
        }

        /// <summary>
        /// Finishing needs three stars. A lower result leaves the level uncompleted and keeps
        /// startDailyLevelID, so the same level can be ended again.
        /// </summary>
        public void EndDailyLevel(StoryLevelEndMessage message)
        {
            MissionMessage missionMsg = null;
            if (!state.DailyLevelStates.TryGetValue(startDailyLevelID, out missionMsg))
            {
                clientService.RaiseReplyEndDailyLevelEvent(LevelResult.InvalidLevelID);
                return;
            }
            if(message.starNumber != LevelStarNumber.Three)
            {
                clientService.RaiseReplyEndDailyLevelEvent(LevelResult.NotEnoughStarNumber);
                return;
            }
            missionMsg.State = MissionState.Completed;
            startDailyLevelID = 0;
            SaveState();
            SyncState();
            clientService.RaiseReplyEndDailyLevelEvent(LevelResult.Success);
        }

        /// <summary>
        /// Claims the set of daily levels. The scan stops at the first uncompleted entry (nothing
        /// can be claimed) or at the first claimed one. A normal claim marks every entry Claimed at
        /// once, so one claimed entry stands for the whole set. The double path needs every level
        /// completed and watches an ad. It grants the same rewards one more time and sets
        /// DailyLevelDouble, which ResetDailyLevelMission clears.
        /// </summary>
        public void ClaimDailyLevel(bool isDouble)
        {
            bool complete = true;
            bool isClaim = false;
            foreach (var item in state.DailyLevelStates)
            {
                if(item.Value.State == MissionState.Uncompleted)
                {
                    complete = false;
                    break;
                }
                if(item.Value.State == MissionState.Claimed)
                {
                    isClaim = true;
                    break;
                }
            }

            if (!complete)
            {
                clientService.RaiseReplyClaimDailyLevelEvent(MissionResult.UncompletedMission);
                return;
            }

            if (isDouble)
            {
                if (player.FreeRewardState.DailyLevelDouble)
                {
                    clientService.RaiseReplyClaimDailyLevelEvent(MissionResult.AlreadyClaimed);
                    return;
                }
                AdvertisementItem item
                    = gameData.GetAdvertisementItemData(AdCategory.DoubleDailyLevelReward);

                var _ads = AdvertisementManager.Instance;
                _ads.Show(item.AdGroupItemID, AdsType.RewardedVideo, (result) =>
                {
                    // Any result other than Finished reports AdsFailed here, with no separate
                    // not-ready case.
                    if (result != AdsResult.Finished)
                    {
                        clientService.RaiseReplyClaimDailyLevelEvent(
                            MissionResult.AdsFailed);
                        return;
                    }

                    DialyLevelRewardData rewardData = gameData.dailyLevelRewardData;
                    foreach (Reward reward in rewardData.Rewards)
                    {
                        this.AddItem(reward.GetItemRef(), reward.Amount);
                    }

                    player.FreeRewardState.DailyLevelDouble = true;

                    this.SaveState();
                    this.SavePlayer();
                    this.SaveInventory();

                    this.SyncState();
                    this.SyncPlayer();
                    this.SyncInventory();

                    clientService.RaiseReplyClaimDailyLevelEvent(
                        MissionResult.Success);
                });
            }
            else
            {
                if (isClaim)
                {
                    clientService.RaiseReplyClaimDailyLevelEvent(MissionResult.AlreadyClaimed);
                    return;
                }

                DialyLevelRewardData rewardData = gameData.dailyLevelRewardData;
                foreach (Reward reward in rewardData.Rewards)
                {
                    this.AddItem(reward.GetItemRef(), reward.Amount);
                }

                foreach (var item in state.DailyLevelStates)
                {
                    item.Value.State = MissionState.Claimed;
                }

                this.SaveState();
                this.SavePlayer();
                this.SaveInventory();

                this.SyncState();
                this.SyncPlayer();
                this.SyncInventory();

                clientService.RaiseReplyClaimDailyLevelEvent(MissionResult.Success);
            }
        }

        /// <summary>
        /// Rolls one level per group in dailyLevelDic, keyed by level ID. Every group needs at
        /// least one level ID, and the picks must differ across groups, because Dictionary.Add
        /// throws on a duplicate key.
        /// </summary>
        private Dictionary<int, MissionMessage> GenerateDailyLevels()
        {
            Dictionary<int, MissionMessage> missions = new Dictionary<int, MissionMessage>();
            foreach(var item in gameData.dailyLevelDic)
            {
                int random = this.random.Next(0, item.Value.levelIds.Count);
                int id = item.Value.levelIds[random];
                MissionMessage levelMsg = new MissionMessage()
                {
                    MissionID = id,
                    CurrentValue = 0,
                    State = MissionState.Uncompleted
                };
                missions.Add(levelMsg.MissionID, levelMsg);
            }
            return missions;
        }

        /// <summary>
        /// Replaces today's daily levels with a new roll and makes the doubled claim available
        /// again.
        /// </summary>
        private void ResetDailyLevelMission()
        {
            state.DailyLevelStates.Clear();
            player.FreeRewardState.DailyLevelDouble = false;
            Dictionary<int, MissionMessage> levelStates =
                GenerateDailyLevels();
            foreach (var item in levelStates)
            {
                state.DailyLevelStates.Add(item.Key, item.Value);
            }
        }
        #endregion

        #region RandomEntry

        /// <summary>
        /// Grants a random-entry reward by ID with no draw here. Nothing is saved or pushed; the
        /// next save writes the change.
        /// </summary>
        public void ClaimRandomEntry(string itemID)
        {
            RandomGachaboxEntry entry = gameData.GetRandomGachaboxEntry(itemID);
            if (entry == null)
            {
                this.clientService.RaiseReplyClaimRandomEntryEvent(GachaboxResult.InvalidItemID);
                return;
            }
            this.AddItem(entry.RewardItem.GetItemRef(), entry.RewardItem.Amount);
            this.clientService.RaiseReplyClaimRandomEntryEvent(GachaboxResult.Success);
        }
        #endregion

        #region Administrator
        /// <summary>
        /// Debug setter that changes a player property by name through reflection. It saves only
        /// when the setter reports success, and any exception is logged as a warning instead of
        /// being thrown.
        /// </summary>
        public void AdminSetPlayerProperty(string propertyName, ObjectWrapper wrapper)
        {
            try
            {
                bool success = Utility.SetPropertyValue(player, propertyName, wrapper.obj);
                if (success)
                {
                    SavePlayer();
                    logger.Debug("Set Player property {0} to {1}", propertyName, wrapper.obj);
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Set player property failed: {0}", ex.Message);
            }
        }

        public void AdminSetInventoryProperty(string propertyName, ObjectWrapper wrapper)
        {
        }

        /// <summary>
        /// Same as AdminSetPlayerProperty but for an inventory item looked up by ID; a successful
        /// change saves the inventory.
        /// </summary>
        public void AdminSetItemProperty(string itemID, string propertyName, ObjectWrapper wrapper)
        {
            INetworkObject item = inventory.GetItem(itemID);
            if (item == null)
            {
                logger.Warn("Failed to find item: {0}", item);
                return;
            }

            try
            {
                bool success = Utility.SetPropertyValue(item, propertyName, wrapper.obj);
                if (success)
                {
                    SaveInventory();
                    logger.Debug("Set item {0} property {1} to {2}", item, propertyName, wrapper.obj);
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Set inventory property failed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Runs the daily reset without saving or pushing.
        /// </summary>
        public void AdminDailyReset()
        {
            DailyReset();
        }

        public void AdminDisconnect()
        {
        }

        public void AdminInventoryReset()
        {
        }

        public void AdminStateReset()
        {
        }

        /// <summary>
        /// Grants one item through the IItemData path, then saves player and inventory without
        /// pushing.
        /// </summary>
        public void AdminAddItem(ItemType itemType, string itemID)
        {
            var itemData = new ItemReferenceData(itemType, itemID);
            logger.Debug("AdminAddItem ItemType: {0} ItemID: {1}", itemType, itemID);
            this.AddItem(itemData);
            this.SavePlayer();
            this.SaveInventory();
        }

        public void AdminSetMissionState(MissionType type, int missionID, MissionState state)
        {
        }

        public void AdminPostEvent(KPIType type, int value)
        {
        }

        /// <summary>
        /// Debug call of a method on this class by name with one argument. Exceptions thrown inside
        /// the target reach the catch wrapped in TargetInvocationException, so the logged message
        /// is the wrapper's.
        /// </summary>
        public void AdminRPC(string methodName, ObjectWrapper wrapper)
        {
            MethodInfo methodInfo = Utility.GetMethod(GetType(), methodName);
            if (methodInfo == null)
            {
                logger.Warn("Call method {0} failed", methodName);
                return;
            }
            try
            {
                methodInfo.Invoke(this, new object[] { wrapper.obj });
            }
            catch (Exception ex)
            {
                logger.Warn("Call method {0} failed: {1}", methodName, ex.Message);
            }
        }

        /// <summary>
        /// Two-argument form of AdminRPC.
        /// </summary>
        public void AdminRPC2(string methodName, ObjectWrapper valueA, ObjectWrapper valueB)
        {
            MethodInfo methodInfo = Utility.GetMethod(GetType(), methodName);
            if (methodInfo == null)
            {
                logger.Warn("Call method {0} failed", methodName);
                return;
            }
            try
            {
                methodInfo.Invoke(this, new object[] { valueA.obj, valueB.obj });
            }
            catch (Exception ex)
            {
                logger.Warn("Call method {0} failed: {1}", methodName, ex.Message);
            }
        }

        public void AdminSetLevelState(int levelID, LevelState newState)
        {
        }
        #endregion

        #region Inventory

        /// <summary>
        /// Buys a pet with currency. It checks the data and that the pet is not owned, then checks
        /// the price, spends, adds it and clears its new marker, since a bought pet is already
        /// seen. Everything is saved and pushed before the reply.
        /// </summary>
        private void BuyPet(string itemID)
        {
            PetItemData itemData = gameData.GetPetItemData(itemID);
            if (itemData == null)
            {
                clientService.RaiseReplyBuyItemEvent(InventoryResult.InvalidItemID, ItemType.Pet);
                return;
            }
            PetItem petItem = inventory.GetPetItem(itemID);
            if (petItem != null)
            {
                clientService.RaiseReplyBuyItemEvent(InventoryResult.AlreadyBought, ItemType.Pet);
                return;
            }
            Payment payment = itemData.Payment;
            if (!CanAfford(payment.Currency, payment.Price))
            {
                clientService.RaiseReplyBuyItemEvent(
                    GetInventoryOutOfMoneyError(payment.Currency, payment.Price), ItemType.Pet);
                return;
            }
            Spend(payment.Currency, payment.Price);
            AddPetItem(itemData);
            PetItem addItem = inventory.GetPetItem(itemID);
            addItem.IsNew = false;
            SavePlayer();
            SaveInventory();
            SaveState();
            SyncPlayer();
            SyncInventory();
            SyncState();
            clientService.RaiseReplyBuyItemEvent(InventoryResult.Success, ItemType.Pet);
        }

        /// <summary>
        /// Buys a character. Only characters whose unlock type is Unlock or PlayAD can be bought.
        /// The buy posts CollectAvaterCount on top of the GetRoleCount that AddCharacterItem posts.
        /// Diamond purchases also go to analytics.
        /// </summary>
        private void BuyCharacter(string itemID, int paymentIndex)
        {
            CharacterItemData itemData = gameData.GetCharacterItemData(itemID);
            if (itemData == null)
            {
                clientService.RaiseReplyBuyItemEvent(InventoryResult.InvalidItemID, ItemType.Character);
                return;
            }
            if (itemData.CharacterUnlockType != CharacterUnlockType.Unlock
                && itemData.CharacterUnlockType != CharacterUnlockType.PlayAD)
            {
                clientService.RaiseReplyBuyItemEvent(InventoryResult.InvalidItemType, ItemType.Character);
                return;
            }
            CharacterItem characterItem = inventory.GetCharacterItemByItemID(itemID);
            if (characterItem != null)
            {
                clientService.RaiseReplyBuyItemEvent(InventoryResult.AlreadyBought, ItemType.Character);
                return;
            }
            Payment payment = itemData.Payment;
            if (!CanAfford(payment.Currency, payment.Price))
            {
                clientService.RaiseReplyBuyItemEvent(
                    GetInventoryOutOfMoneyError(payment.Currency, payment.Price), ItemType.Character);
                return;
            }
            Spend(payment.Currency, payment.Price);
            AddCharacterItem(itemData);
            objectiveManager.PostEvent(KPIType.CollectAvaterCount, 1);
            CharacterItem addItem = inventory.GetCharacterItemByItemID(itemID);
            addItem.IsNew = false;
            SavePlayer();
            SaveInventory();
            SaveState();
            SyncPlayer();
            SyncInventory();
            SyncState();
            clientService.RaiseReplyBuyItemEvent(InventoryResult.Success, ItemType.Character);
            if (payment.Currency == CurrencyType.Diamond)
            {
                AnalyticsManager.Instance.Buy(itemID, 1, payment.Price);
            }
        }

        /// <summary>
        /// Opens the endless chapter once its unlock-condition level is out of the Locked state.
        /// Only a still locked chapter changes. It is called after every unlock path and at Init.
        /// </summary>
        private void CheckEndlessLockState()
        {
            int unlockID = GameDataSet.Instance.endlessChapterData.UnlockCondition;
            LevelState levelState = state.GetLevelState(unlockID);
            if (levelState == null)
            {
                return;
            }
            if (levelState.UnlockState == LevelUnlockState.Locked)
            {
                return;
            }
            LevelChapterState chapterState = state.GetLevelChapterState(
                GameDataSet.Instance.endlessChapterData.ChapterID);
            if (chapterState.UnlockState != LevelUnlockState.Locked)
            {
                return;
            }
            chapterState.UnlockState = LevelUnlockState.Unlock;
        }
        #endregion

        #region Level

        /// <summary>
        /// Owning the GoldCharacter package returns 1, otherwise 0. AddStarNumberRewards adds this
        /// to 1, so the package doubles first-time star rewards.
        /// </summary>
        private int GetAvatarReward()
        {
            bool state = (player.PaymentState.PackageFlag & PackageCategoryFlag.GoldCharacter) != 0;
            return state ? 1 : 0;
        }

        /// <summary>
        /// Rebuilds the global star total at session start. It sums best stars over LevelStates in
        /// enumeration order, stopping at the first level with no stars, and can only raise the
        /// stored total. The sum uses the enum's numeric value as the star count. Example: bests
        /// Three, Two, None, Three → 5, with the last level never reached.
        /// </summary>
        private void CheckStarAmountLevelItems()
        {
            int starAmount = 0;
            foreach (var item in state.LevelStates)
            {
                if (item.Value.BestStarLevel == LevelStarNumber.None)
                {
                    break;
                }
                starAmount += (int)item.Value.BestStarLevel;
            }
            if (state.LevelStarAmount < starAmount)
            {
                state.LevelStarAmount = starAmount;
                this.CheckLevelChapterState();
            }
        }

        private void CheckLevelChapterState()
        {
            LevelChapterData chapterData = null;
            LevelChapterState levelChapterState = null;
            foreach (var item in state.LevelChapterStates)
            {
                chapterData = gameData.GetLevelChapterData(item.Key);
            }
        }

        /// <summary>
        /// Grants star-goal rewards once per level. Each tier (one, two, three stars) sets its goal
        /// flag the first time it is reached. Example: first clear with Two → first- and
        /// second-star rewards; a later Three → only the third-star rewards. When something new is
        /// earned, a reward factor is drawn for the level ad and the rewards are granted × (1 +
        /// GetAvatarReward()). The later ad bonus does not include the avatar multiplier.
        /// </summary>
        private void AddStarNumberRewards(LevelStarNumber newStarNumber,
            LevelState levelState, LevelData levelData,
            StoryLevelEndMessage storyEndMsg,
            ref LevelEndReplyMessage msg)
        {
            msg.RewardFactor = 0;
            List<Reward> rewards = new List<Reward>();
            if (newStarNumber >= LevelStarNumber.One
                && (levelState.GoalFlag & LevelGoalFlag.LevelGoalA) == 0)
            {
                levelState.GoalFlag |= LevelGoalFlag.LevelGoalA;
                rewards.AddRange(levelData.FirstStarRewards);
            }
            if (newStarNumber >= LevelStarNumber.Two
                && (levelState.GoalFlag & LevelGoalFlag.LevelGoalB) == 0)
            {
                levelState.GoalFlag |= LevelGoalFlag.LevelGoalB;
                rewards.AddRange(levelData.SecondStarRewards);
            }
            if (newStarNumber >= LevelStarNumber.Three
                && (levelState.GoalFlag & LevelGoalFlag.LevelGoalC) == 0)
            {
                levelState.GoalFlag |= LevelGoalFlag.LevelGoalC;
                rewards.AddRange(levelData.ThirdStarRewards);
            }
            // Always emptied, so a run with no new goal leaves nothing for the level ad.
            this.levelRewards.Clear();
            if (rewards.Count > 0)
            {
                int random = this.random.Next(0, gameData.rewardFactorGachabox.TotalWeight);
                RewardFactorEntry entry = gameData.rewardFactorGachabox.DrawEntryItem(random);
                msg.RewardFactor = entry.RewardFactor;
                this.levelRewardFactor = msg.RewardFactor;
                this.levelRewards.AddRange(rewards);
                this.AddItems(rewards, 1 + this.GetAvatarReward());
            }
        }

        /// <summary>
        /// Collects a card's story slot. It needs a card level, a three-star result, a slot not yet
        /// collected on the page and at least the required card count. It then sets the level's
        /// slot bit in the page's CardSlotFlag and posts CollectCardCount once per slot. The page
        /// indexer requires the page state to exist.
        /// </summary>
        private void CollectCardItemSuccess(
            LevelStarNumber newStarNumber, LevelState levelState,
            LevelData levelData, CardItem cardItem, CardItemData cardData)
        {
            if (string.IsNullOrEmpty(levelData.CardAssetName))
            {
                return;
            }
            if (newStarNumber != LevelStarNumber.Three)
            {
                return;
            }
            LevelPageState pageState = state.LevelPageStates[levelData.PageID];
            if ((levelData.CardSlotFlag & pageState.CardSlotFlag) != 0
                || cardItem.Count < cardData.UnlockCardInfo.Amount)
            {
                return;
            }
            pageState.CardSlotFlag |= levelData.CardSlotFlag;
            objectiveManager.PostEvent(KPIType.CollectCardCount, 1);
        }

        /// <summary>
        /// Chapters 1, 2 and 3 each post their own collect-all event. Cards from any other chapter
        /// post nothing.
        /// </summary>
        private void GetCardCountForAchievement(CardItemData cardData, LevelData levelData)
        {
            // This runs before AddCardItem, so only a card not yet in the inventory counts as a new
            // collection.
            if (!inventory.CardItems.ContainsKey(cardData.ItemID))
            {
                if (levelData.ChapterID == 1)
                {
                    objectiveManager.PostEvent(KPIType.CollectAllCardA, 1);
                }
                else if(levelData.ChapterID == 2)
                {
                    objectiveManager.PostEvent(KPIType.CollectAllCardB, 1);
                }
                else if(levelData.ChapterID == 3)
                {
                    objectiveManager.PostEvent(KPIType.CollectAllCardC, 1);
                }
            }
        }

        /// <summary>
        /// Each new fragment posts CollectFragmentCount, plus a chapter event for chapters 1–3.
        /// </summary>
        private void GetCollectFragmentCountForAchievement(string assetID, LevelData levelData)
        {
            // This runs before AddFragmentItem, so only a fragment not yet held counts.
            if(!inventory.FragmentItems.ContainsKey(assetID))
            {
                objectiveManager.PostEvent(KPIType.CollectFragmentCount, 1);
                if (levelData.ChapterID == 1)
                {
                    objectiveManager.PostEvent(KPIType.CollectAllFragmentA, 1);
                }
                else if (levelData.ChapterID == 2)
                {
                    objectiveManager.PostEvent(KPIType.CollectAllFragmentB, 1);
                }
                else if (levelData.ChapterID == 3)
                {
                    objectiveManager.PostEvent(KPIType.CollectAllFragmentC, 1);
                }
            }
        }

        /// <summary>
        /// Posts when the page holds every possible star (levels × 3). This runs after every
        /// successful clear, so replaying a level on a full page posts again.
        /// </summary>
        private void GetFullStarFinishLevelPageCount(
            LevelData levelData, LevelPageState levelPageState)
        {
            LevelPageData pageData = gameData.GetLevelPageData(levelData.PageID);
            int maxStarNumber = pageData.LevelRange.RangeSize() * 3;
            if (levelPageState.LevelPageStarNumber == maxStarNumber)
            {
                objectiveManager.PostEvent(KPIType.FullStarFinishPageCount, 1);
            }
        }
     
        /// <summary>
        /// A page counts as read when SlotA is played plus one more slot for each extra card, up to
        /// SlotE. Example: three cards → A, B and C must all be set. Cards beyond the fifth are not
        /// checked.
        /// </summary>
        private bool CheckOperaPlayed(LevelPageState levelPageState)
        {
            bool isPlayed = (levelPageState.PlayFlag & CardSlotItem.SlotA) != 0;
            LevelPageData pageData = gameData.GetLevelPageData(levelPageState.LevelPageID);
            if (pageData.CardList.Count > 1)
                isPlayed = isPlayed && (levelPageState.PlayFlag & CardSlotItem.SlotB) != 0;
            if (pageData.CardList.Count > 2)
                isPlayed = isPlayed && (levelPageState.PlayFlag & CardSlotItem.SlotC) != 0;
            if (pageData.CardList.Count > 3)
                isPlayed = isPlayed && (levelPageState.PlayFlag & CardSlotItem.SlotD) != 0;
            if (pageData.CardList.Count > 4)
                isPlayed = isPlayed && (levelPageState.PlayFlag & CardSlotItem.SlotE) != 0;
            return isPlayed;
        }
        #endregion

        #region Mission
        /// <summary>
        /// Pushes the state record so that objective progress shows at once; the record is saved by
        /// the next save.
        /// </summary>
        private void HandleObjectiveStateChanged()
        {
            this.SyncState();
        }

        /// <summary>
        /// Drops the objectives of the old daily set, found by their MissionMessage tag. It then
        /// rolls one mission per mission group and registers a Mission objective for each. Each
        /// objective's completion runs HandleDailyMissionCompleted with that mission's ID.
        /// </summary>
        private void ResetDailyMission()
        {
            foreach (var item in state.DailyMissions)
            {
                IObjective objective = this.objectiveManager.FindWithTag(item.Value);
                objectiveManager.RemoveObjective(objective);
            }

            state.DailyMissions =
                GenerateDailyMissions(new List<DailyMissionType>());
            foreach (var item in state.DailyMissions)
            {
                MissionMessage missionMsg = item.Value;
                DailyMissionData data = gameData.GetDailyMissionData(missionMsg.MissionID);
                KPIConfig kpiConfig = gameData.GetKPIConfig(data.Type);

                Mission mission = new Mission(
                    missionMsg, kpiConfig.Type, kpiConfig.Operation,
                    kpiConfig.Function, data.TargetValue);
                this.objectiveManager.AddObjective(mission);

                mission.MissionCompleted += () =>
                {
                    this.HandleDailyMissionCompleted(data.MissionID);
                };
            }
        }

        /// <summary>
        /// Zeroes the activity points and sets every activity mission back to uncompleted with zero
        /// progress. No objectives are added here; BeginMission registers the uncompleted ones at
        /// the next session start.
        /// </summary>
        private void ResetActivityMissions()
        {
            player.ActivityValue = 0;
            foreach (var item in state.ActivityMissions)
            {
                MissionMessage missionMsg = item.Value;
                missionMsg.State = MissionState.Uncompleted;
                missionMsg.CurrentValue = 0;
            }
        }

        /// <summary>
        /// Brings stored missions in line with the data tables. Missing activity missions and
        /// achievements are added, and entries whose ID no longer exists in the data are dropped.
        /// Missing endless missions are added, but none are removed. Keys are collected into lists
        /// first, because removing from a Dictionary while enumerating it throws
        /// InvalidOperationException.
        /// </summary>
        private void CheckMission()
        {
            List<int> removeKeys = new List<int>();
            foreach (var item in this.gameData.activityMissionDataDictionary)
            {
                if (state.ActivityMissions.ContainsKey(item.Key))
                {
                    continue;
                }
                ActivityMissionData data = item.Value;
                MissionMessage msg = new MissionMessage()
                {
                    MissionID = data.MissionID
                };
                state.ActivityMissions.Add(item.Key, msg);
            }
            removeKeys.Clear();
            foreach (var item in state.ActivityMissions)
            {
                if (this.gameData.activityMissionDataDictionary.ContainsKey(item.Value.MissionID))
                {
                    continue;
                }
                removeKeys.Add(item.Value.MissionID);
            }
            foreach (var item in removeKeys)
            {
                state.ActivityMissions.Remove(item);
            }

            foreach (var item in gameData.achievementDataDictionary)
            {
                if (state.Achievements.ContainsKey(item.Key))
                {
                    continue;
                }
                AchievementData data = item.Value;
                AchievementMessage msg = new AchievementMessage()
                {
                    AchievementID = data.ID,
                };
                state.Achievements.Add(item.Key, msg);
            }
            List<string> removeKeys2 = new List<string>();
            foreach (var item in state.Achievements)
            {
                if (gameData.achievementDataDictionary.ContainsKey(item.Value.AchievementID))
                {
                    continue;
                }
                removeKeys2.Add(item.Key);
            }
            foreach (var item in removeKeys2)
            {
                state.Achievements.Remove(item);
            }

            foreach (var item in gameData.endlessMissionDataDictionary)
            {
                if (state.EndlessMissions.ContainsKey(item.Key))
                {
                    continue;
                }
                MissionMessage missionMsg = new MissionMessage()
                {
                    MissionID = item.Key,
                    CurrentValue = 0,
                    State = MissionState.Uncompleted,
                };
                state.EndlessMissions.Add(item.Key, missionMsg);
            }
        }

        /// <summary>
        /// Starts mission tracking for a session. It clears all objectives, reconciles the stored
        /// missions and registers one objective per open entry: achievements not Completed, and
        /// activity, endless and daily missions still Uncompleted. A missing or empty daily set is
        /// rolled here. Only daily missions get the completion handler.
        /// </summary>
        private void BeginMission()
        {
            this.objectiveManager.Reset();
            this.CheckMission();
            foreach (var item in state.Achievements)
            {
                AchievementMessage missionMsg = item.Value;
                AchievementData data = gameData.GetAchievementData(missionMsg.AchievementID);
                KPIConfig kpiConfig = gameData.GetKPIConfig(data.Type);
                if (missionMsg.State == AchievementState.Completed)
                {
                    continue;
                }
                var objective = new AchievementObjective(
                    missionMsg,
                    kpiConfig.Type, kpiConfig.Operation,
                    kpiConfig.Function, data.TargetValue);
                this.objectiveManager.AddObjective(objective);
                
            }
            foreach (var item in state.ActivityMissions)
            {
                MissionMessage missionMsg = item.Value;
                ActivityMissionData data = gameData.GetActivityMissionData(missionMsg.MissionID);
                KPIConfig kpiConfig = gameData.GetKPIConfig(data.Type);
                if (missionMsg.State == MissionState.Uncompleted)
                {
                    Mission mission = new Mission(
                        missionMsg, kpiConfig.Type, kpiConfig.Operation,
                        kpiConfig.Function, data.TargetValue);
                    this.objectiveManager.AddObjective(mission);
                   
                }
            }
            foreach(var item in state.EndlessMissions)
            {
                MissionMessage missionMsg = item.Value;
                EndlessMissionData data
                    = gameData.GetEndlessMissionData(missionMsg.MissionID);
                KPIConfig kpiConfig = gameData.GetKPIConfig(data.Type);
                if (missionMsg.State == MissionState.Uncompleted)
                {
                    Mission mission = new Mission(
                        missionMsg, kpiConfig.Type, kpiConfig.Operation,
                        kpiConfig.Function, data.TargetValue);
                    this.objectiveManager.AddObjective(mission);
                }
            }

            if ((state.DailyMissions == null) || (state.DailyMissions.Count < 1))
            {
                state.DailyMissions =
                    GenerateDailyMissions(new List<DailyMissionType>());
            }
            foreach (var item in state.DailyMissions)
            {
                MissionMessage missionMsg = item.Value;
                DailyMissionData data = gameData.GetDailyMissionData(missionMsg.MissionID);
                KPIConfig kpiConfig = gameData.GetKPIConfig(data.Type);
                if (missionMsg.State == MissionState.Uncompleted)
                {
                    Mission mission = new Mission(
                        missionMsg, kpiConfig.Type, kpiConfig.Operation,
                        kpiConfig.Function, data.TargetValue);
                    this.objectiveManager.AddObjective(mission);

                    mission.MissionCompleted += () =>
                    {
                        this.HandleDailyMissionCompleted(data.MissionID);
                    };
                }
            }
        }

        /// <summary>
        /// Drops every registered objective at session end.
        /// </summary>
        private void EndMission()
        {
            objectiveManager.Reset();
        }

        private void HandleAchievementMissionCompleted(int missionID)
        {
            objectiveManager.PostEvent(KPIType.DoneAchievementTaskCount, 1);
        }

        /// <summary>
        /// Counts a finished daily mission toward DoneDailyMissionCount, which other objectives may
        /// track, then saves and pushes all records.
        /// </summary>
        private void HandleDailyMissionCompleted(int missionID)
        {
            objectiveManager.PostEvent(KPIType.DoneDailyMissionCount, 1);

            SaveState();
            SavePlayer();
            SaveInventory();

            SyncState();
            SyncPlayer();
            SyncInventory();
        }

        /// <summary>
        /// Rolls one mission from each DailyMissionType group, skipping the excluded types, and
        /// keys each by MissionID. An empty group throws on the index, because Next(0, 0) returns
        /// 0.
        /// </summary>
        private Dictionary<int, MissionMessage> GenerateDailyMissions(
            List<DailyMissionType> excludeTypes)
        {
            Dictionary<int, MissionMessage> missions = new Dictionary<int, MissionMessage>();
            foreach (var item in gameData.dailyMissionGroupDictionary)
            {
                if (excludeTypes.Contains(item.Key))
                {
                    continue;
                }

                int random = this.random.Next(0, item.Value.Count);
                DailyMissionData mission = item.Value[random];
                
                MissionMessage missionMsg = new MissionMessage()
                {
                    MissionID = mission.MissionID
                };
                missions.Add(missionMsg.MissionID, missionMsg);
            }
            return missions;
        }
        #endregion

        #region CompleteMission

        /// <summary>
        /// Claims several daily missions at once. Each ID is checked and granted before the next is
        /// looked at, so an invalid, uncompleted or already claimed ID stops the loop. Missions
        /// earlier in the list are then already marked Claimed and rewarded in memory, without a
        /// save or push in this call. A fully valid batch adds each mission's activity score and
        /// rewards, then saves, pushes and replies Success.
        /// </summary>
        public void ClaimDailyMissionReward(MissionMessageArgs args)
        {
            if (args.missionIDs.Count < 1)
            {
                clientService.RaiseReplyClaimDailyMissionRewardEvent(
                    MissionResult.InvalidMissionID);
                return;
            }
            foreach (var item in args.missionIDs)
            {
                // An ID that is not present, such as one refreshed away, gives null and is refused.
                MissionMessage missionMsg = null;
                state.DailyMissions.TryGetValue(item, out missionMsg);
                if (missionMsg == null)
                {
                    clientService.RaiseReplyClaimDailyMissionRewardEvent(
                        MissionResult.InvalidMissionID);
                    return;
                }
                if (missionMsg.State == MissionState.Uncompleted)
                {
                    clientService.RaiseReplyClaimDailyMissionRewardEvent(
                        MissionResult.UncompletedMission);
                    return;
                }
                if (missionMsg.State == MissionState.Claimed)
                {
                    clientService.RaiseReplyClaimDailyMissionRewardEvent(
                        MissionResult.AlreadyClaimed);
                    return;
                }
                DailyMissionData missionData = gameData.GetDailyMissionData(item);
                if (missionData == null)
                {
                    logger.Error("StorylineMissionData is null");
                    clientService.RaiseReplyClaimDailyMissionRewardEvent(
                        MissionResult.InvalidMissionID);
                    return;
                }
                missionMsg.State = MissionState.Claimed;

                // Activity points come only from daily missions and feed the Activity objective.
                this.AddActivityValue(missionData.ActivityScore);
                // give rewards
                foreach(Reward r in missionData.Rewards)
                {
                    ItemReferenceData itemFef = r.GetItemRef();
                    this.AddItem(itemFef.ItemType, itemFef.ItemID, r.Amount);
                }
            }

            SavePlayer();
            SaveState();
            SaveInventory();

            SyncPlayer();
            SyncState();
            SyncInventory();

            clientService.RaiseReplyClaimDailyMissionRewardEvent(
                MissionResult.Success);
        }

        /// <summary>
        /// Claims one completed activity mission and grants its rewards. No activity points are
        /// added here.
        /// </summary>
        public void ClaimActivityMission(int missionID)
        {
            MissionMessage missionMsg = state.ActivityMissions[missionID];
            if (missionMsg == null)
            {
                clientService.RaiseReplyClaimActivityMissionEvent(
                    MissionResult.InvalidMissionID);
                return;
            }
            if (missionMsg.State == MissionState.Uncompleted)
            {
                clientService.RaiseReplyClaimActivityMissionEvent(
                    MissionResult.UncompletedMission);
                return;
            }
            if (missionMsg.State == MissionState.Claimed)
            {
                clientService.RaiseReplyClaimActivityMissionEvent(
                    MissionResult.AlreadyClaimed);
                return;
            }
            ActivityMissionData missionData = gameData.GetActivityMissionData(missionID);
            if (missionData == null)
            {
                logger.Error("ActivityMissionData is null");
                return;
            }
            missionMsg.State = MissionState.Claimed;

            // give reward
            foreach (Reward r in missionData.Rewards)
            {
                ItemReferenceData itemFef = r.GetItemRef();
                this.AddItem(itemFef.ItemType, itemFef.ItemID, r.Amount);
            }

            SavePlayer();
            SaveInventory();
            SaveState();

            SyncPlayer();
            SyncState();
            SyncInventory();

            clientService.RaiseReplyClaimActivityMissionEvent(
                MissionResult.Success);
        }

        /// <summary>
        /// Claims an endless mission and may complete a card. After this claim, every mission in
        /// the same config group must be Claimed. The config must also appear in the level's
        /// Missions list, and its position there picks both the card in CardList and the slot bit.
        /// Example: position 2 → bit 1 &lt;&lt; 2 = 4 and the third card. The new-card event
        /// follows the claim reply.
        /// </summary>
        public void ClaimEndlessMission(int missionID)
        {
            MissionMessage missionMsg = null;
            if (!state.EndlessMissions.TryGetValue(missionID, out missionMsg))
            {
                clientService.RaiseReplyClaimEndlessMissionEvent(
                    MissionResult.InvalidMissionID, missionID);
                return;
            }

            EndlessMissionData missionData = gameData.GetEndlessMissionData(missionID);
            if (missionData == null)
            {
                logger.Error("EndlessMissionData is null");
                clientService.RaiseReplyClaimEndlessMissionEvent(
                    MissionResult.InvalidMissionID, missionID);
                return;
            }
            EndlessLevelData endlessData
                = gameData.GetEndlessLevelData(missionData.EndlessLevelID);
            if (endlessData == null)
            {
                logger.Error("Mission's endless level id is invalid");
                clientService.RaiseReplyClaimEndlessMissionEvent(
                    MissionResult.InvalidMissionID, missionID);
                return;
            }
            if (missionMsg.State == MissionState.Uncompleted)
            {
                clientService.RaiseReplyClaimEndlessMissionEvent(
                    MissionResult.UncompletedMission, missionID);
                return;
            }
            if (missionMsg.State == MissionState.Claimed)
            {
                clientService.RaiseReplyClaimEndlessMissionEvent(
                    MissionResult.AlreadyClaimed, missionID);
                return;
            }
            missionMsg.State = MissionState.Claimed;
            bool newCard = true;
            int cardIndex = endlessData.Missions.IndexOf(missionData.MissionConfigID);
            string cardAssetName = null;
            EndlessMissonConfigData configData =
                gameData.GetEndlessMissionConfigData(missionData.MissionConfigID);
            if (configData != null)
            {
                foreach(int r in configData.Missions)
                {
                    if(!this.state.EndlessMissions.ContainsKey(r))
                    {
                        newCard = false;
                        break;
                    }
                    MissionMessage subMission = state.EndlessMissions[r];
                    if(subMission.State != MissionState.Claimed)
                    {
                        newCard = false;
                        break;
                    }
                }
                if(newCard && cardIndex != -1)
                {
                    cardAssetName = endlessData.CardList[cardIndex];
                    CardSlotItem pageCardFlag = (CardSlotItem)(1 << cardIndex);
                    EndlessLevelState endlessState
                        = this.state.GetEndlessLevelState(missionData.EndlessLevelID);
                    if (endlessState != null)
                    {
                        endlessState.CardSlotFlag |= pageCardFlag;
                    }

                    CardItemData cardItemData
                        = GameDataSet.Instance.GetCardItemData(cardAssetName);
                    if(cardItemData != null)
                    {
                        this.AddCardItem(cardItemData,1);
                    }
                }
            }
            
            // give reward
            foreach (Reward r in missionData.Rewards)
            {
                ItemReferenceData itemFef = r.GetItemRef();
                this.AddItem(itemFef, r.Amount);
            }

            this.SavePlayer();
            this.SaveInventory();
            this.SaveState();

            this.SyncPlayer();
            this.SyncState();
            this.SyncInventory();

            clientService.RaiseReplyClaimEndlessMissionEvent(
                MissionResult.Success, missionID);
            if(newCard)
            {
                clientService.RaiseReplyGotEndlessNewCardEvent(cardAssetName);
            }
        }

        /// <summary>
        /// Swaps today's unfinished daily missions for new ones after an ad. Missions no longer
        /// Uncompleted are kept, and their types are excluded from the new roll, so the new
        /// missions come only from the other groups.
        /// </summary>
        public void RefreshDailyMission()
        {
            List<DailyMissionType> completedMissionTypes = new List<DailyMissionType>();
            List<int> removeIDs = new List<int>();
            Dictionary<int, MissionMessage> unCompletedMissions
                = new Dictionary<int, MissionMessage>();

            bool all = false;
            foreach (var item in state.DailyMissions)
            {
                if (item.Value.State != MissionState.Uncompleted)
                {
                    DailyMissionData data = gameData.GetDailyMissionData(item.Key);
                    completedMissionTypes.Add(data.MissionType);
                }
                else
                {
                    unCompletedMissions.Add(item.Key, item.Value);
                }
                all = all && (item.Value.State != MissionState.Uncompleted);
            }

            if (all)
            {
                clientService.RaiseReplyRefreshDailyMissionEvent(
                    MissionResult.AlreadyClaimed);
                return;
            }

            AdvertisementItem adItem = gameData.GetAdvertisementItemData(AdCategory.RefreshDailyMission);

            var _ads = AdvertisementManager.Instance;
            _ads.Show(adItem.AdGroupItemID, AdsType.RewardedVideo, (result) =>
            {
                if (result == AdsResult.NotReady)
                {
                    clientService.RaiseReplyRefreshDailyMissionEvent(
                        MissionResult.AdsFailed);
                    return;
                }
                if (result != AdsResult.Finished)
                {
                    clientService.RaiseReplyRefreshDailyMissionEvent(
                        MissionResult.UncompletedMission);
                    return;
                }
                // The old entries are removed before the new ones are added. A group can roll the
                // same ID it just lost, and Dictionary.Add would throw on the leftover key.
                var dailyMsgs = GenerateDailyMissions(completedMissionTypes);

                foreach (var daily in unCompletedMissions)
                {
                    if (state.DailyMissions.ContainsKey(daily.Key))
                    {
                        state.DailyMissions.Remove(daily.Key);
                    }
                    IObjective objective = this.objectiveManager.FindWithTag(daily.Value);
                    this.objectiveManager.RemoveObjective(objective);
                }
                unCompletedMissions.Clear();

                foreach (var daily in dailyMsgs)
                {
                    state.DailyMissions.Add(daily.Key, daily.Value);
                    MissionMessage missionMsg = daily.Value;
                    DailyMissionData data = gameData.GetDailyMissionData(missionMsg.MissionID);
                    KPIConfig kpiConfig = gameData.GetKPIConfig(data.Type);
                    Mission mission = new Mission(
                        missionMsg, kpiConfig.Type, kpiConfig.Operation,
                        kpiConfig.Function, data.TargetValue);
                    this.objectiveManager.AddObjective(mission);

                    mission.MissionCompleted += () =>
                    {
                        this.HandleDailyMissionCompleted(data.MissionID);
                    };
                }

                SaveState();

                SyncState();

                clientService.RaiseReplyRefreshDailyMissionEvent(MissionResult.Success);
            });
        }

        #endregion

        #region BuyItem

        /// <summary>
        /// Buys a character or pet with in-game currency. It checks the type, the data and
        /// ownership, and refuses CNY prices, which have no store path for these items.
        /// LocalBuyItem then sends the request to BuyCharacter or BuyPet, which check again and
        /// pay.
        /// </summary>
        public void BuyItem(ItemType itemType, string itemID, int paymentIndex)
        {
            Payment payment = null;
            if (itemType == ItemType.Character)
            {
                CharacterItemData itemData = gameData.GetCharacterItemData(itemID);
                if (itemData == null)
                {
                    clientService.RaiseReplyBuyItemEvent(InventoryResult.InvalidItemID, itemType);
                    return;
                }
                CharacterItem characterItem = inventory.GetCharacterItemByItemID(itemID);
                if (characterItem != null)
                {
                    clientService.RaiseReplyBuyItemEvent(InventoryResult.AlreadyBought, itemType);
                    return;
                }
                payment = itemData.Payment;
            }
            else if (itemType == ItemType.Pet)
            {
                PetItemData itemData = gameData.GetPetItemData(itemID);
                if (itemData == null)
                {
                    clientService.RaiseReplyBuyItemEvent(InventoryResult.InvalidItemID, itemType);
                    return;
                }
                PetItem petItem = inventory.GetPetItem(itemID);
                if (petItem != null)
                {
                    clientService.RaiseReplyBuyItemEvent(InventoryResult.AlreadyBought, itemType);
                    return;
                }
                payment = itemData.Payment;
            }
            else
            {
                clientService.RaiseReplyBuyItemEvent(InventoryResult.InvalidItemType, itemType);
                return;
            }

            if (payment.Currency == CurrencyType.CNY)
            {
                clientService.RaiseReplyBuyItemEvent(InventoryResult.InvalidPayment, itemType);
                return;
            }
            this.LocalBuyItem(itemType, itemID, paymentIndex);
        }

        /// <summary>
        /// Buys a shop item. Affordability is checked first. A package is refused if its flag is
        /// already owned or if it has an enabled period and now falls outside it; an empty or
        /// reversed period is always refused. CNY items go through the store. AdHint items reply
        /// later from BuyAdsPowerUpItem or from ViewAd's failure reply, so only the other items
        /// reply Success here.
        /// </summary>
        public void BuyShopItem(int id)
        {
            ShopItemData itemData = gameData.GetShopItemData(id);
            if (itemData == null)
            {
                clientService.RaiseReplyBuyShopItemEvent(
                    InventoryResult.InvalidItemID, id, string.Empty);
                return;
            }
            int amount = itemData.IntPrice;
            if (!this.CanAfford(itemData.Currency, amount))
            {
                clientService.RaiseReplyBuyShopItemEvent(
                    this.GetInventoryOutOfMoneyError(
                        itemData.Currency, itemData.IntPrice),
                    id, string.Empty);
                return;
            }
            if (itemData.Category == ItemType.Package)
            {
                PackageItemData packageData = gameData.GetPackageItemData(itemData.ItemRef.ItemID);
                if (this.CheckPackageFlag(packageData.ItemCategory))
                {
                    clientService.RaiseReplyBuyShopItemEvent(
                        InventoryResult.AlreadyBought, id, string.Empty);
                    return;
                }
                if (packageData.EnablePeriod)
                {
                    if (packageData.Period.EndDate <= packageData.Period.StartDate)
                    {
                        clientService.RaiseReplyBuyShopItemEvent(
                            InventoryResult.AlreadyBought, id, string.Empty);
                        return;
                    }
                    DateTime nowTime = TimeUtility.Now();
                    if (nowTime < packageData.Period.StartDate
                        || nowTime > packageData.Period.EndDate)
                    {
                        clientService.RaiseReplyBuyShopItemEvent(
                            InventoryResult.AlreadyBought, id, string.Empty);
                        return;
                    }
                }
            }

            if (itemData.Currency == CurrencyType.CNY)
            {
                this.PurchaseProductItem(itemData.ProductID);
                return;
            }
            this.LocalAddShopItem(id);
            if (itemData.Category == ItemType.AdHint)
            {
                return;
            }
            clientService.RaiseReplyBuyShopItemEvent(InventoryResult.Success, id, string.Empty);
        }

        /// <summary>
        /// Starts buying a subscription that has expired. The Success reply only means the purchase
        /// was started. The store result arrives later through OnPurchaseSucceeded or
        /// OnPurchaseFailed, and UnlockSubscriptionItem applies the rewards.
        /// </summary>
        public void StartSubscriptionItem(string itemID)
        {
            SubscriptionItemData itemData = gameData.GetSubscriptionItemData(itemID);
            if (itemData == null)
            {
                clientService.RaiseReplyStartSubscriptionItemEvent(
                    itemID, SubscriptionResult.InvalidID);
                return;
            }

            SubscriptionItemState itemState = null;
            if(!state.SubscriptionItems.TryGetValue(itemID, out itemState))
            {
                clientService.RaiseReplyStartSubscriptionItemEvent(
                    itemID, SubscriptionResult.InvalidID);
                return;
            }
            if(!itemState.IsExpire)
            {
                clientService.RaiseReplyStartSubscriptionItemEvent(
                    itemID, SubscriptionResult.AlreadySubscribe);
                return;
            }
            this.PurchaseProductItem(itemData.ProductID);
            
            SaveState();
            SyncState();
            clientService.RaiseReplyStartSubscriptionItemEvent(itemID,
                SubscriptionResult.Success);
        }

        /// <summary>
        /// Applies a purchased or restored subscription. The expiry is parsed with
        /// DateTime.TryParse under the current culture; unparseable text gives DateTime.MinValue.
        /// An expiry no later than the stored one, while still active, is refused, so restoring the
        /// same period grants nothing twice. A later expiry is stored: if it has already passed,
        /// the reply is ExpireSubscribe; otherwise the item's rewards are granted and the reply is
        /// Success.
        /// </summary>
        private void UnlockSubscriptionItem(int itemIDRef, string expireTime)
        {
            SubscriptionItemData itemData = gameData.GetSubscriptionItemData(itemIDRef);
            string itemID = itemData.ItemID;
            if (itemData == null)
            {
                clientService.RaiseReplyStartSubscriptionItemEvent(
                    itemID, SubscriptionResult.InvalidID);
                return;
            }

            SubscriptionItemState itemState = null;
            if (!state.SubscriptionItems.TryGetValue(itemID, out itemState))
            {
                clientService.RaiseReplyStartSubscriptionItemEvent(
                    itemID, SubscriptionResult.InvalidID);
                return;
            }

            DateTime expire = DateTime.MinValue;
            DateTime.TryParse(expireTime, out expire);
            if (itemState.ExpireTime >= expire
                && !itemState.IsExpire)
            {
                clientService.RaiseReplyStartSubscriptionItemEvent(
                    itemID, SubscriptionResult.AlreadySubscribe);
                return;
            }
            itemState.ExpireTime = expire;
            itemState.IsExpire = TimeUtility.Now() > itemState.ExpireTime;
            if (itemState.IsExpire)
            {
                // time expire
                SaveState();
                SyncState();
                clientService.RaiseReplyStartSubscriptionItemEvent(itemID,
                    SubscriptionResult.ExpireSubscribe);
                return;
            }

            // give rewards;
            foreach(Reward r in itemData.RewardList)
            {
                this.AddItem(r.GetItemRef(), r.Amount);
            }

            SavePlayer();
            SaveInventory();
            SaveState();
            SyncPlayer();
            SyncInventory();
            SyncState();
            clientService.RaiseReplyStartSubscriptionItemEvent(itemID,
                SubscriptionResult.Success);
        }

        /// <summary>
        /// Brings subscription states in line with the data. Entries no longer in the table are
        /// dropped. New items start expired with DateTime.MinValue. Every IsExpire is then
        /// recomputed from the current time.
        /// </summary>
        private void BeginSubscriptionItems()
        {
            List<string> removeKeys = new List<string>();
            foreach(var item in state.SubscriptionItems)
            {
                if(!gameData.SubscriptionItemDic.ContainsKey(item.Key))
                {
                    removeKeys.Add(item.Key);
                }
            }
            foreach(string key in removeKeys)
            {
                state.SubscriptionItems.Remove(key);
            }
            foreach(var item in gameData.SubscriptionItemDic)
            {
                if(!state.SubscriptionItems.ContainsKey(item.Key))
                {
                    SubscriptionItemState itemState = new SubscriptionItemState()
                    {
                        ItemID = item.Key,
                        IsExpire = true,
                        ExpireTime = DateTime.MinValue
                    };
                    state.SubscriptionItems.Add(item.Key, itemState);
                }
            }

            foreach (var item in state.SubscriptionItems)
            {
                item.Value.IsExpire = TimeUtility.Now() > item.Value.ExpireTime;
            }
        }

        /// <summary>
        /// Passes the request to BuyCharacter or BuyPet; paymentIndex reaches BuyCharacter but is
        /// not read there.
        /// </summary>
        private void LocalBuyItem(ItemType itemType, string itemID, int payment)
        {
            if (itemType == ItemType.Character)
            {
                this.BuyCharacter(itemID, payment);
            }
            else if (itemType == ItemType.Pet)
            {
                this.BuyPet(itemID);
            }
            else
            {
                clientService.RaiseReplyBuyItemEvent(InventoryResult.InvalidItemType, itemType);
            }
        }

        /// <summary>
        /// Completes a shop purchase. Category steps run first. A package out of period, or a
        /// non-repeatable one already flagged, returns before any spend. A month card package
        /// starts the card and its initial rewards. Hint items post the buy-count objective for
        /// their type, and a GachaboxB special item draws a NormalB box. AdHint items leave to the
        /// ad flow. The rest spends the price (nothing for CNY), adds the item, posts BuySomeItem,
        /// saves, pushes and sends analytics.
        /// </summary>
        private void LocalAddShopItem(int id)
        {
            ShopItemData itemData = gameData.GetShopItemData(id);
            if (itemData.ItemRef.ItemType == ItemType.Currency)
            {
                CurrencyItemData currencyItemData
                    = gameData.GetCurrencyItemData(itemData.ItemRef.ItemID);
            }
            else if(itemData.Category == ItemType.Package)
            {
                PackageItemData packageItemData
                    = gameData.GetPackageItemData(itemData.ItemRef.ItemID);

                if(packageItemData.EnablePeriod)
                {
                    if (packageItemData.Period.EndDate <= packageItemData.Period.StartDate)
                    {
                        return;
                    }
                    DateTime nowTime = TimeUtility.Now();
                    if (nowTime < packageItemData.Period.StartDate
                        || nowTime > packageItemData.Period.EndDate)
                    {
                        return;
                    }
                }
                // The flag is set only for non-repeatable packages, so repeatable ones can be
                // bought any number of times.
                if (!packageItemData.IsRepeatBuy)
                {
                    if(this.CheckPackageFlag(packageItemData.ItemCategory))
                    {
                        return;
                    }
                    this.SetPackageFlag(packageItemData.ItemCategory);
                }
                if(packageItemData.ItemCategory == PackageCategoryFlag.MonthlyCard)
                {
                    this.AddMonthCard();
                    this.AddMonthCardInitReward();
                }
            }
            else if(itemData.Category == ItemType.Hint)
            {
                HintItemData hintItemData
                    = gameData.GetHintItemData(itemData.ItemRef.ItemID);

                if(hintItemData.PropType == PowerUpType.Hint)
                {
                    objectiveManager.PostEvent(KPIType.BuySomeHintItem, hintItemData.Amount);
                }
                else if(hintItemData.PropType == PowerUpType.Step)
                {
                    objectiveManager.PostEvent(KPIType.BuySomeStepItem, hintItemData.Amount);
                }
                else if(hintItemData.PropType == PowerUpType.Still)
                {
                    objectiveManager.PostEvent(KPIType.BuySomeHourglassItem, hintItemData.Amount);
                }
            }
            else if(itemData.ItemRef.ItemType == ItemType.SpecialItem)
            {
                SpecialItemData specialItemData
                    = gameData.GetSpecialItemData(itemData.ItemRef.ItemID);
                if(specialItemData.ItemCategory == SpecialItemData.Category.GachaboxB)
                {
                    this.LocalDrawGachaboxItem(GachaboxType.NormalB);
                }
            }

            // An AdHint is paid with an ad instead of currency. The item is stored for
            // BuyAdsPowerUpItem, and nothing below runs.
            if (itemData.Category == ItemType.AdHint)
            {
                this.adCacheShopData = itemData;
                this.adCacheShopID = id;
                this.ViewAd(AdCategory.RewardShopItem);
                return;
            }
           
            int amount = itemData.IntPrice;
            this.Spend(itemData.Currency, amount);
            this.AddItem(itemData.ItemRef);
            this.objectiveManager.PostEvent(KPIType.BuySomeItem, 1);

            SaveInventory();
            SavePlayer();
            SaveState();
            SyncInventory();
            SyncPlayer();
            SyncState();
            AnalyticsManager.Instance.Buy(itemData.ItemRef.ItemID, 1, (double)itemData.Price);
        }

        /// <summary>
        /// Grants the shop item stored for an AdHint ad. Views are counted per power-up ID; a count
        /// above viewAdCount refuses and drops the stored item, and DailyReset sets the counts back
        /// to zero. Example: viewAdCount 3 → views 1–3 grant and the 4th replies PurchaseFailed. A
        /// granted view posts the buy objectives for a single item, then saves, pushes and replies
        /// Success.
        /// </summary>
        private void BuyAdsPowerUpItem()
        {
            ShopItemData itemData = this.adCacheShopData;
            if (itemData == null)
            {
                return;
            }
            AdsPowerUpItemData powerUpData = gameData.GetAdsPowerUpData(itemData.AdsPowerUpID);
            if (powerUpData == null || this.adCacheShopData == null)
            {
                return;
            }

            AdsPowerUpItem powerUpItem = null;
            if(!inventory.AdsPowerUpItems.TryGetValue(itemData.AdsPowerUpID,out powerUpItem))
            {
                powerUpItem = new AdsPowerUpItem()
                {
                    ItemID = itemData.AdsPowerUpID,
                    AdViewCount = 0
                };
                inventory.AdsPowerUpItems.Add(powerUpItem.ItemID, powerUpItem);
            }
            powerUpItem.AdViewCount++;
            if(powerUpItem.AdViewCount > powerUpData.viewAdCount)
            {
                clientService.RaiseReplyBuyShopItemEvent(InventoryResult.PurchaseFailed,
                    this.adCacheShopID, string.Empty);
                this.adCacheShopData = null;
                return;
            }

            this.AddItem(itemData.ItemRef);
            AnalyticsManager.Instance.Buy(itemData.ItemRef.ItemID + "_AD", 1, (double)itemData.Price);
            HintItemData hintItemData
                    = gameData.GetHintItemData(itemData.ItemRef.ItemID);
            if(hintItemData != null)
            {
                switch(hintItemData.PropType)
                {
                    case PowerUpType.Hint:
                        objectiveManager.PostEvent(KPIType.BuySomeHintItem, 1);
                        break;
                    case PowerUpType.Step:
                        objectiveManager.PostEvent(KPIType.BuySomeStepItem, 1);
                        break;
                    case PowerUpType.Still:
                        objectiveManager.PostEvent(KPIType.BuySomeHourglassItem, 1);
                        break;
                    default:
                        break;
                }
            }
            
            objectiveManager.PostEvent(KPIType.BuySomeItem, 1);

            SaveInventory();
            SavePlayer();
            SaveState();
            SyncInventory();
            SyncPlayer();
            SyncState();
            clientService.RaiseReplyBuyShopItemEvent(InventoryResult.Success,
                this.adCacheShopID, string.Empty);
            this.adCacheShopData = null;
        }

        /// <summary>
        /// True when any bit of flag is already in the player's package flags.
        /// </summary>
        private bool CheckPackageFlag(PackageCategoryFlag flag)
        {
            return (player.PaymentState.PackageFlag & flag) != 0;
        }

        /// <summary>
        /// Adds the package bits; nothing here ever removes them.
        /// </summary>
        private void SetPackageFlag(PackageCategoryFlag flag)
        {
            player.PaymentState.PackageFlag |= flag;
        }
        #endregion

        #region Push Events

        /// <summary>
        /// Each Sync method pushes a full serialized buffer of one record. Callers save first, so
        /// the client sees what was stored.
        /// </summary>
        public void SyncPlayer()
        {
            clientService.RaisePushPlayerDataEvent(player.GetMessageBuffer());
        }

        public void SyncInventory()
        {
            clientService.RaisePushInventoryDataEvent(inventory.GetMessageBuffer());
        }

        public void SyncState()
        {
            clientService.RaisePushStateDataEvent(state.GetMessageBuffer());
        }

        #endregion

        #region Database Operation

        /// <summary>
        /// Each Save method writes one whole record through database.Update.
        /// </summary>
        public void SavePlayer()
        {
            database.Update(player);
        }

        public void SaveInventory()
        {
            database.Update(inventory);
        }

        public void SaveState()
        {
            database.Update(state);
        }

        /// <summary>
        /// The Add and Spend helpers for hints, steps, hourglasses and diamonds pass the amount
        /// through CheckAmount, so a negative value changes nothing. The Spend helpers do not check
        /// the balance, so callers run the matching CanAfford check first.
        /// </summary>
        private void AddHintItem(int amount)
        {
            int realAmount = CheckAmount(amount);
            player.Hint += realAmount;
        }

        private void AddStepItem(int amount)
        {
            int realAmount = CheckAmount(amount);
            player.Step += realAmount;
        }

        private void AddStillItem(int amount)
        {
            int realAmount = CheckAmount(amount);
            player.Still += realAmount;
        }

        private void SpendHintItem(int amount)
        {
            int realAmount = CheckAmount(amount);
            player.Hint -= realAmount;
        }

        private void SpendStepItem(int amount)
        {
            int realAmount = CheckAmount(amount);
            player.Step -= realAmount;
        }

        private void SpendStillItem(int amount)
        {
            int realAmount = CheckAmount(amount);
            player.Still -= realAmount;
        }

        /// <summary>
        /// Adds diamonds and posts CollectDiamondCount with the amount as passed in.
        /// </summary>
        public void AddRuble(int amount)
        {
            int realAmount = CheckAmount(amount);
            player.Diamond += realAmount;
            this.objectiveManager.PostEvent(KPIType.CollectDiamondCount, amount);
        }

        public void SpendRuble(int amount)
        {
            int realAmount = CheckAmount(amount);
            player.Diamond -= realAmount;
        }

        /// <summary>
        /// Only diamonds are deducted, and each deduction posts UseDiamondCount. CNY takes nothing
        /// because the store charges it. Any other currency logs an error and changes nothing.
        /// </summary>
        public void Spend(CurrencyType currency, int amount)
        {
            if (currency == CurrencyType.Diamond)
            {
                this.SpendRuble(amount);
                this.objectiveManager.PostEvent(KPIType.UseDiamondCount, amount);
            }
            else if (currency == CurrencyType.CNY)
            {
                // not support now
            }
            else
            {
                logger.Error("Invalid currency type {0}", currency);
            }
        }

        /// <summary>
        /// Diamonds are compared with the balance. CNY is always treated as affordable, since the
        /// store decides. Any other currency logs an error and returns false.
        /// </summary>
        public bool CanAfford(CurrencyType currency, int price)
        {
            if (currency == CurrencyType.Diamond)
            {
                return player.Diamond >= price;
            }
            else if (currency == CurrencyType.CNY)
            {
                // not support now
                return true;
            }
            logger.Error("Invalid currency type {0}", currency);
            return false;
        }

        public bool CanAffordHint(int amount)
        {
            return player.Hint >= amount;
        }

        public bool CanAffordStep(int amount)
        {
            return player.Step >= amount;
        }

        public bool CanAffordStill(int amount)
        {
            return player.Still >= amount;
        }

        /// <summary>
        /// Clamps negative amounts to 0 and logs a warning. Example: −5 → 0; 7 → 7.
        /// </summary>
        private int CheckAmount(int amount)
        {
            if (amount < 0)
            {
                logger.Warn("Value is negative");
            }
            return Math.Max(amount, 0);
        }

        /// <summary>
        /// Rejects null data or data whose ItemType is not the expected one, with a warning in both
        /// cases.
        /// </summary>
        private bool CheckItemData(IItemData data, ItemType itemType)
        {
            if (data == null)
            {
                logger.Warn("ItemData is null");
                return false;
            }

            if (data.ItemType != itemType)
            {
                logger.Warn("Invalid ItemType {0}, required {1}", data.ItemType, itemType);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the unlocked level count, clamped to 0–the number of levels in the data. Example:
        /// 500 with 120 levels → 120.
        /// </summary>
        private void UnlockStoryLevels(int count)
        {
            int realValue = Mathf.Clamp(count, 0, gameData.levelDataDictionary.Count);
            state.UnlockedLevels = realValue;
        }

        public void NotifyFragmentError(string fragmentID, int amount)
        {
            if (string.IsNullOrEmpty(fragmentID))
            {
                return;
            }
            clientService.RaiseNotifyUseFragmentErrorEvent(fragmentID, amount);
        }

        /// <summary>
        /// Tells the client how much is missing. For diamonds it sends the shortfall: price 100
        /// with 60 held → 40. For CNY it sends the full price.
        /// </summary>
        public void NotifyPaymenError(CurrencyType currency, int price)
        {
            if (currency == CurrencyType.Diamond)
            {
                int needAmount = (int)(price - player.Diamond);
                clientService.RaiseNotifyPaymentErrorEvent(currency, needAmount);
            }
            else if (currency == CurrencyType.CNY)
            {
                logger.Debug("Afford CNY(Test only)");
                clientService.RaiseNotifyPaymentErrorEvent(currency, price);
            }
            else
            {
                logger.Error("Invalid currency type {0}", currency);
            }
        }

        /// <summary>
        /// The Get…OutOfMoneyError helpers each send the payment notice, then map diamonds to their
        /// NotEnoughRuble or NotEnoughDiamond result. Any other currency logs an error and falls
        /// back to the NotEnoughGold result.
        /// </summary>
        private InventoryResult GetInventoryOutOfMoneyError(CurrencyType currency, int price)
        {
            this.NotifyPaymenError(currency, price);
            if (currency == CurrencyType.Diamond)
            {
                return InventoryResult.NotEnoughRuble;
            }
            logger.Error("Unsupported currency type {0}", currency);
            return InventoryResult.NotEnoughGold;
        }

        private HeartResult GetHeartOutOfMoneyError(CurrencyType currency, int price)
        {
            this.NotifyPaymenError(currency, price);
            if (currency == CurrencyType.Diamond)
            {
                return HeartResult.NotEnoughRuble;
            }
            logger.Error("Unsupported currency type {0}", currency);
            return HeartResult.NotEnoughGold;
        }

        private GachaboxResult GetGachaboxOutOfMoneyError(CurrencyType currency, int price)
        {
            this.NotifyPaymenError(currency, price);
            if (currency == CurrencyType.Diamond)
            {
                return GachaboxResult.NotEnoughRuble;
            }
            logger.Error("Unsupported currency type {0}", currency);
            return GachaboxResult.NotEnoughGold;
        }

        private LevelResult GetLevelOutOfMoneyError(CurrencyType currency, int price)
        {
            this.NotifyPaymenError(currency, price);
            if (currency == CurrencyType.Diamond)
            {
                return LevelResult.NotEnoughRuble;
            }
            logger.Error("Unsupported currency type {0}", currency);
            return LevelResult.NotEnoughGold;
        }

        private ReviveResult GetReviveOutOfMoneyError(CurrencyType currency, int price)
        {
            this.NotifyPaymenError(currency, price);
            if (currency == CurrencyType.Diamond)
            {
                return ReviveResult.NotEnoughDiamond;
            }
            logger.Error("Unsupported currency type {0}", currency);
            return ReviveResult.NotEnoughGold;
        }

        /// <summary>
        /// Grants every reward multiplied by amountFactor. Example: Amounts 5 and 2 with factor 2 →
        /// 10 and 4.
        /// </summary>
        private void AddItems(IList<Reward> rewards, int amountFactor)
        {
            foreach (Reward reward in rewards)
            {
                this.AddItem(reward.GetItemRef(), reward.Amount * amountFactor);
            }
        }

        private void AddItems(IList<Reward> rewards)
        {
            foreach (Reward reward in rewards)
            {
                this.AddItem(reward.GetItemRef(), reward.Amount);
            }
        }

        private void AddItem(ItemReferenceData itemRef, int amount)
        {
            this.AddItem(itemRef.ItemType, itemRef.ItemID, amount);
        }

        /// <summary>
        /// Grants an item count. A currency item adds its unit Amount × count: a 50-diamond item ×
        /// 3 → 150. Fragments add one per call whatever the count. Special items get the count
        /// passed on. Any other type runs the single-item path count times, so three of a 5-hint
        /// pack give 15 hints, while a second character is refused as a duplicate. A count of 0 or
        /// less grants nothing on that last path.
        /// </summary>
        private void AddItem(ItemType itemType, string itemID, int amount)
        {
            if (itemType == ItemType.Currency)
            {
                CurrencyItemData currencyItemData = GameDataSet.Instance.GetCurrencyItemData(itemID);
                if (currencyItemData == null)
                {
                    logger.Error("Invalid currency item {0}", itemID);
                    return;
                }
                int realAmount = currencyItemData.Amount * amount;
                this.AddCurrency(currencyItemData.CurrencyType, realAmount);
                return;
            }
            else if (itemType == ItemType.Fragment)
            {
                FragmentItemData fragmentItemData = gameData.GetFragmentItemData(itemID);
                this.AddFragmentItem(fragmentItemData);
                return;
            }
            else if (itemType == ItemType.SpecialItem)
            {
                SpecialItemData specialItemData = gameData.GetSpecialItemData(itemID);
                if (specialItemData == null)
                {
                    logger.Error("Invalid special item {0}", itemID);
                    return;
                }
                this.AddSpecialItem(specialItemData, amount);
                return;
            }

            var itemRef = new ItemReferenceData(itemType, itemID);
            for (int i = 0; i < amount; i++)
            {
                this.AddItem(itemRef);
            }
        }

        /// <summary>
        /// Grants one item by type. The lookup uses the item's ID and the handler for its type.
        /// Hints add their data Amount to the hint, step or hourglass count chosen by PropType.
        /// Types with no case here log an error.
        /// </summary>
        public void AddItem(IItemData itemData)
        {
            if (itemData == null)
            {
                logger.Warn("ItemData is null");
                return;
            }

            switch (itemData.ItemType)
            {
                case ItemType.None:
                    break;
                case ItemType.Currency:
                    CurrencyItemData currencyItemData = 
                        gameData.GetCurrencyItemData(itemData.ItemID);
                    this.AddCurrency(currencyItemData);
                    break;
                case ItemType.Character:
                    CharacterItemData characterItemData =
                        gameData.GetCharacterItemData(itemData.ItemID);
                    this.AddCharacterItem(characterItemData);
                    break;
                case ItemType.Pet:
                    PetItemData petItemData =
                        gameData.GetPetItemData(itemData.ItemID);
                    this.AddPetItem(petItemData);
                    break;
                case ItemType.Package:
                    PackageItemData packageItemData =
                        gameData.GetPackageItemData(itemData.ItemID);
                    this.AddPackage(packageItemData);
                    break;
                case ItemType.Hint:
                    HintItemData hintItemData =
                        gameData.GetHintItemData(itemData.ItemID);
                    if (hintItemData.PropType == PowerUpType.Hint)
                    {
                        this.AddHintItem(hintItemData.Amount);
                    }
                    else if (hintItemData.PropType == PowerUpType.Step)
                    {
                        this.AddStepItem(hintItemData.Amount);
                    }
                    else if (hintItemData.PropType == PowerUpType.Still)
                    {
                        this.AddStillItem(hintItemData.Amount);
                    }
                    break;
                case ItemType.Fragment:
                    FragmentItemData fragmentItemData =
                        gameData.GetFragmentItemData(itemData.ItemID);
                    this.AddFragmentItem(fragmentItemData);
                    break;
                case ItemType.SpecialItem:
                    SpecialItemData specialItemData =
                        gameData.GetSpecialItemData(itemData.ItemID);
                    this.AddSpecialItem(specialItemData);
                    break;
                default:
                    logger.Error("Unhandled item type {0}", itemData.ItemType);
                    break;
            }
        }

        /// <summary>
        /// Adds a currency item's Amount, then follows its Extra reference to the next currency
        /// item. A chain A → B grants both, and the chain stops where Extra is null.
        /// </summary>
        private void AddCurrency(CurrencyItemData currencyItemData)
        {
            if (!this.CheckItemData(currencyItemData, ItemType.Currency))
            {
                return;
            }
            if (currencyItemData.CurrencyType == CurrencyType.Diamond)
            {
                this.AddRuble(currencyItemData.Amount);
            }
            else
            {
                logger.Warn("Invalid currency type {0}", currencyItemData.CurrencyType);
            }
            if (currencyItemData.Extra != null)
            {
                CurrencyItemData dataRef = GameDataSet.Instance.GetCurrencyItemData(currencyItemData.Extra);
                this.AddCurrency(dataRef);
            }
        }

        private void AddCurrency(CurrencyType currencyType, int amount)
        {
            if (currencyType == CurrencyType.Diamond)
            {
                this.AddRuble(amount);
            }
            else
            {
                logger.Warn("Invalid currency type {0}", currencyType);
            }
        }

        /// <summary>
        /// Grants each entry of the package with its own amount through the counted AddItem path.
        /// </summary>
        public void AddPackage(PackageItemData packageItemData)
        {
            if (!this.CheckItemData(packageItemData, ItemType.Package))
            {
                return;
            }
            foreach (var item in packageItemData.Data)
            {
               this.AddItem(item.GetItemRef(), item.Amount);
            }
        }

        public void AddSpecialItem(SpecialItemData specialItemData, int amount = 1)
        {
            if (!this.CheckItemData(specialItemData, ItemType.SpecialItem))
            {
                return;
            }
            switch (specialItemData.ItemCategory)
            {
                default:
                    logger.Warn("Invalid category {0}", specialItemData.ItemCategory);
                    break;
            }
        }

        /// <summary>
        /// Adds a character only if it is not already owned; a duplicate logs a warning. Only a
        /// real addition posts GetRoleCount.
        /// </summary>
        private void AddCharacterItem(CharacterItemData characterItemData)
        {
            if (!this.CheckItemData(characterItemData, ItemType.Character))
            {
                return;
            }

            CharacterItem characterItem = 
                inventory.GetCharacterItemByItemID(characterItemData.ItemID);
            if (characterItem != null)
            {
                logger.Warn("Character {0} already added.", characterItemData.ItemID);
                return;
            }

            inventory.AddCharacter(characterItemData);
            objectiveManager.PostEvent(KPIType.GetRoleCount, 1);
        }

        /// <summary>
        /// Adds a pet only if it is not already owned; a duplicate logs a warning.
        /// </summary>
        private void AddPetItem(PetItemData itemData)
        {
            if (!this.CheckItemData(itemData, ItemType.Pet))
            {
                return;
            }

            PetItem petItem = inventory.GetPetItem(itemData.ItemID);
            if (petItem != null)
            {
                logger.Warn("pet {0} already added.", itemData.ItemID);
                return;
            }

            inventory.AddPet(itemData);
        }

        /// <summary>
        /// Validates the data, then has the inventory add amount fragments, 1 by default.
        /// </summary>
        private void AddFragmentItem(FragmentItemData fragmentData, int amount = 1)
        {
            if (!this.CheckItemData(fragmentData, ItemType.Fragment))
            {
                return;
            }
            inventory.AddFragment(fragmentData, amount);
        }

        /// <summary>
        /// Validates the data as a CardItem, then has the inventory add amount cards.
        /// </summary>
        private void AddCardItem(CardItemData cardData, int amount = 1)
        {
            if (!this.CheckItemData(cardData, ItemType.CardItem))
            {
                return;
            }
            inventory.AddCardItem(cardData, amount);
        }

        /// <summary>
        /// Grants the item linked to the receipt's product ID through the single-item path.
        /// </summary>
        public void AddInAppPurchase(IReceipt receipt)
        {
            IAPData iapData = gameData.GetIAPData(receipt.ProductID);
            this.AddItem(iapData.Item);
        }

        /// <summary>
        /// Adds activity points. A value of 0 or less logs a warning and counts as 0, and the total
        /// never goes below 0. The Activity objective receives the clamped amount.
        /// </summary>
        private void AddActivityValue(int amount)
        {
            if (amount <= 0)
            {
                logger.Warn("Invalid ActivityValue {0}", amount);
            }
            amount = Math.Max(0, amount);
            int value = Math.Max(player.ActivityValue + amount, 0);
            player.ActivityValue = value;
            objectiveManager.PostEvent(KPIType.Activity, amount);
        }

        /// <summary>
        /// Brings chapter and level states in line with the data tables. Missing entries are
        /// created, and entries without data are removed, except the endless chapter's state, which
        /// has no entry in the chapter table. Keys to remove are collected first, because changing
        /// a Dictionary while enumerating it throws InvalidOperationException.
        /// </summary>
        private void BeginLevel()
        {
            List<int> removeLevelChapterKeys = new List<int>();
            foreach (var item in gameData.levelChapterDataDictionary)
            {
                if (state.LevelChapterStates.ContainsKey(item.Key))
                {
                    continue;
                }
                LevelChapterState temp = new LevelChapterState()
                {
                    LevelChapterID = item.Value.ChapterID,
                    LevelChapterStarNumber = 0
                };
                state.LevelChapterStates.Add(item.Value.ChapterID, temp);
            }
            foreach (var item in state.LevelChapterStates)
            {
                if (gameData.levelChapterDataDictionary.ContainsKey(item.Key))
                {
                    continue;
                }
                if (item.Key == gameData.endlessChapterData.ChapterID)
                {
                    continue;
                }
                removeLevelChapterKeys.Add(item.Key);
            }
            foreach (var item in removeLevelChapterKeys)
            {
                state.LevelChapterStates.Remove(item);
            }
            removeLevelChapterKeys.Clear();

            
            List<int> removeLevelKeys = new List<int>();
            foreach (var item in gameData.levelDataDictionary)
            {
                if (state.LevelStates.ContainsKey(item.Key))
                {
                    continue;
                }
                LevelState temp = new LevelState()
                {
                    LevelID = item.Value.LevelID,
                };
                state.LevelStates.Add(item.Value.LevelID, temp);
            }
            foreach (var item in state.LevelStates)
            {
                if (gameData.levelDataDictionary.ContainsKey(item.Key))
                {
                    continue;
                }
                removeLevelKeys.Add(item.Key);
            }
            foreach (var item in removeLevelKeys)
            {
                state.LevelStates.Remove(item);
            }
            removeLevelKeys.Clear();

        }

        /// <summary>
        /// True when the level's chapter ID is no higher than the count of unlocked chapters. This
        /// treats chapter IDs as 1, 2, 3 and so on.
        /// </summary>
        private bool CheckLevelChapterUnlocked(int levelID)
        {
            LevelData levelData = gameData.GetLevelData(levelID);
            if (levelData.ChapterID <= state.UnlockedLevelChapters)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the level's page with the page of the level whose ID equals the unlocked-level
        /// count.
        /// </summary>
        private bool CheckLevelPageUnlocked(int levelID)
        {
            LevelData currentData = gameData.GetLevelData(levelID);
            LevelData unlockedData = gameData.GetLevelData(state.UnlockedLevels);
            if (currentData.PageID <= unlockedData.PageID)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Runs unlocks after a story clear. It walks the chapters in table order: each needs its
        /// predecessor's star total to reach its own UnlockStarNumber, and the walk stops at the
        /// first chapter that fails. Chapter 1 clamps its predecessor to itself.
        /// UnlockedLevelChapters becomes the number of chapters that passed. Then every page is
        /// checked, and finally the next level on the same page. Example: page range 10–15, cleared
        /// 12 → try 13; cleared 15 → stop here, since the next page opens through its own check.
        /// </summary>
        private void UnlockLevelState(LevelData currentLevelData)
        {
            // unlock level chapter
            int unlockChapter = 0;
            LevelChapterState chapterState = null;
            foreach (LevelChapterData chapterData in 
                gameData.levelChapterDataDictionary.Values)
            {
                int preChapter = Mathf.Clamp(chapterData.ChapterID - 1, 1, chapterData.ChapterID);
                LevelChapterState preChapterState = state.GetLevelChapterState(preChapter);
                chapterState = state.GetLevelChapterState(chapterData.ChapterID);
                if (chapterData.UnlockStarNumber > preChapterState.LevelChapterStarNumber)
                {
                    break;
                }
                if (chapterState.UnlockState == LevelUnlockState.Locked)
                {
                    chapterState.UnlockState = LevelUnlockState.Unlock;
                }
                unlockChapter++;
            }
            state.UnlockedLevelChapters = unlockChapter;

            // unlock level page
            foreach (LevelPageData pageData in gameData.levelPageDataDictionary.Values)
            {
                this.UnlockLevelPage(pageData);
            }

            // unlock level
            LevelPageData currentPageData = gameData.GetLevelPageData(currentLevelData.PageID);
            if (currentPageData.LevelRange.MaxValue == currentLevelData.LevelID)
            {
                return;
            }
            
            LevelData unlockLevelData = gameData.GetLevelData(currentLevelData.LevelID + 1);
            this.UnlockLevelItem(unlockLevelData);
        }

        /// <summary>
        /// Opens a page automatically. The chapter must be unlocked and the page still locked.
        /// Pages with ConditionPageID below 1 never open here. A chapter's first page opens at
        /// once, and any other page opens when its condition page's stars reach UnlockStarNumber,
        /// which also tries to unlock that page's first level.
        /// </summary>
        private void UnlockLevelPage(LevelPageData pageData)
        {
            LevelChapterState chapterState = state.LevelChapterStates[pageData.ChapterID];
            if (chapterState.UnlockState == LevelUnlockState.Locked)
            {
                return;
            }
            LevelPageState pageState = state.LevelPageStates[pageData.PageID];
            if (pageState.UnlockState != PageUnlockState.Lock)
            {
                return;
            }
            LevelChapterData chapterData = gameData.GetLevelChapterData(pageData.ChapterID);
            if (pageData.ConditionPageID < 1)
            {
                return;
            }
            if (pageData.PageID == chapterData.PageRange.MinValue)
            {
                chapterState.UnlockedPages++;
                pageState.UnlockState = PageUnlockState.NormalUnlock;
                return;
            }

            LevelPageState conditionPageState = state.LevelPageStates[pageData.ConditionPageID];
            if (conditionPageState.LevelPageStarNumber < pageData.UnlockStarNumber)
            {
                return;
            }
            chapterState.UnlockedPages++;
            pageState.UnlockState = PageUnlockState.NormalUnlock;

            LevelData unlockLevelData = gameData.GetLevelData(pageData.LevelRange.MinValue);
            this.UnlockLevelItem(unlockLevelData);
        }

        /// <summary>
        /// Unlocks one level if allowed. Its chapter and page must be unlocked and the level itself
        /// locked. On normally unlocked pages, PlayAd levels are left for UnlockLevelPlayAD. The
        /// first level of a page unlocks at once; any other needs the previous level unlocked and
        /// starred. Each unlock raises both the page's and the global unlocked counters.
        /// </summary>
        private void UnlockLevelItem(LevelData levelData)
        {
            LevelChapterState chapterState = state.GetLevelChapterState(levelData.ChapterID);
            if (chapterState.UnlockState == LevelUnlockState.Locked)
            {
                return;
            }
            LevelPageState pageState = state.GetLevelPageState(levelData.PageID);
            if (pageState.UnlockState == PageUnlockState.Lock)
            {
                return;
            }
            LevelState currentLevState = state.GetLevelState(levelData.LevelID);
            if (currentLevState.UnlockState != LevelUnlockState.Locked)
            {
                return;
            }

            if (pageState.UnlockState == PageUnlockState.NormalUnlock
                || pageState.UnlockState == PageUnlockState.NormalUnlockDone)
            {
                if (levelData.UnlockType == UnlockType.PlayAd)
                {
                    return;
                }
            }

            LevelPageData pageData = gameData.GetLevelPageData(levelData.PageID);
            if (levelData.LevelID == pageData.LevelRange.MinValue)
            {
                pageState.UnlockedLevels++;
                currentLevState.UnlockState = LevelUnlockState.Unlock;
                state.UnlockedLevels ++;
                return;
            }

            int lastLevelID = levelData.LevelID - 1;
            LevelState lastLevState = state.GetLevelState(lastLevelID);
            if (lastLevState.UnlockState == LevelUnlockState.Locked)
            {
                return;
            }
            if (lastLevState.BestStarLevel == LevelStarNumber.None)
            {
                return;
            }
            currentLevState.UnlockState = LevelUnlockState.Unlock;
            pageState.UnlockedLevels++;
            state.UnlockedLevels ++;
        }

        /// <summary>
        /// Filters the reported KPI values in place. Only Common-category types are kept, and
        /// negative values become 0. Example: a Common A of 5, a Common B of −2 and a non-Common C
        /// of 9 → A 5 and B 0.
        /// </summary>
        private void VerifyStoryLevelEndMessage(StoryLevelEndMessage message)
        {
            Dictionary<KPIType, int> newValues = new Dictionary<KPIType, int>();
            foreach (var item in message.valueDictionary)
            {
                KPIConfig kpiConfig = gameData.GetKPIConfig(item.Key);
                if (kpiConfig.Category != KPICategory.Common)
                {
                    continue;
                }
                int safeValue = Math.Max(0, item.Value);
                newValues.Add(item.Key, safeValue);
            }
            message.valueDictionary = newValues;
        }

        /// <summary>
        /// Checks one value against a target using the comparison named in the KPI config. Example:
        /// GreaterEqual with 7 against 5 → true. An unknown comparison logs an error and returns
        /// false.
        /// </summary>
        private bool CheckLevelStarMissionDone(KPIType type, int currentValue, int targetValue)
        {
            KPIConfig config = gameData.GetKPIConfig(type);
            switch (config.Function)
            {
                case KPICompleteFunction.Never:
                    return false;
                case KPICompleteFunction.Less:
                    return currentValue < targetValue;
                case KPICompleteFunction.LessEqual:
                    return currentValue <= targetValue;
                case KPICompleteFunction.Greater:
                    return currentValue > targetValue;
                case KPICompleteFunction.GreaterEqual:
                    return currentValue >= targetValue;
                case KPICompleteFunction.Equal:
                    return currentValue == targetValue;
                case KPICompleteFunction.NotEqual:
                    return currentValue != targetValue;
                case KPICompleteFunction.Always:
                    return true;
                default:
                    logger.Error("Unsupported function {0}", config.Function);
                    return false;
            }
        }

        /// <summary>
        /// Maps the star result to 0–3 explicitly, so the star totals do not rely on the enum's
        /// numeric values.
        /// </summary>
        private int ConvertLevelStarNumber(LevelStarNumber level)
        {
            int value = 0;
            switch (level)
            {
                case LevelStarNumber.None:
                    break;
                case LevelStarNumber.One:
                    value = 1;
                    break;
                case LevelStarNumber.Two:
                    value = 2;
                    break;
                case LevelStarNumber.Three:
                    value = 3;
                    break;
                default:
                    break;
            }
            return value;
        }

        /// <summary>
        /// Counts levels whose best result is three stars.
        /// </summary>
        private int GetLevelThreeStarNumber()
        {
            int value = 0;
            foreach (var item in state.LevelStates)
            {
                if (item.Value.BestStarLevel == LevelStarNumber.Three)
                {
                    value++;
                }
            }
            return value;
        }

        /// <summary>
        /// Picks the larger result by numeric value. This relies on the enum values rising with the
        /// star count.
        /// </summary>
        private LevelStarNumber Max(LevelStarNumber lhs, LevelStarNumber rhs)
        {
            int max = Math.Max((int)lhs, (int)rhs);
            return (LevelStarNumber)max;
        }
        #endregion
    }
}
