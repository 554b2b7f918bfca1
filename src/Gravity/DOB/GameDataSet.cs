/*
 * Loads the game's static configuration tables once through DataManager and indexes them into
 * lookup dictionaries held by a single shared object. Instance creates that object lazily through
 * a nested holder class. Init must then run before any getter is used, because it stores the
 * DataManager and LoadData builds the tables in one pass. Most tables get one dictionary entry per
 * row, keyed by an ID or an enum value, and a few rows are indexed twice, with both dictionaries
 * sharing the same row objects. Most Get methods look up one key, log a warning on a miss and
 * return the default value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gravity.DOB
{
    public class GameDataSet
    {
        public string channelID;

        /// <summary>
        /// Keyed by each row's ItemID; like the other tables, it is null until Init has run
        /// LoadData.
        /// </summary>
        public Dictionary<string, CurrencyItemData> currencyItemDataDictionary;

        public Dictionary<string, CardItemData> cardItemDataDictionary;
        public Dictionary<string, StoryDescItemData> storyDescItemDataDictionary;
        public Dictionary<string, StoryItemData> storyItemDataDictionary;
        public Dictionary<string, PackageItemData> packageItemDataDictionary;
        public Dictionary<string, SpecialItemData> specialItemDataDictionary;
        public Dictionary<string, FragmentItemData> fragmentItemDataDictionary;
        public Dictionary<string, ScriptItemData> scriptItemDictionary;

        public Dictionary<string, IAPData> iapDataDictionary;

        /// <summary>
        /// Assigned straight from the shop container's ShopItems, so it is the container's own
        /// dictionary object rather than a copy built here.
        /// </summary>
        public Dictionary<int, ShopItemData> shopItemDataDictionary;
        public Dictionary<string, AdsPowerUpItemData> adsPowerUpDataDictionary;

        /// <summary>
        /// Filled together with characterItemEnumDictionary from the same rows, so the string key
        /// and the enum key reach the same CharacterItemData object.
        /// </summary>
        public Dictionary<string, CharacterItemData> characterItemDataDictionary;
        /// <summary>
        /// Allows one row per CharacterEnum value, since two rows with the same Character value
        /// make Add throw during loading.
        /// </summary>
        public Dictionary<CharacterEnum, CharacterItemData> characterItemEnumDictionary;

        /// <summary>
        /// Pet rows indexed by ItemID, built in the same loop as petItemEnumDic and sharing its row
        /// objects.
        /// </summary>
        public Dictionary<string, PetItemData> petItemDataDic;
        public Dictionary<PetEnum, PetItemData> petItemEnumDic;


        public Dictionary<KPIType, KPIConfig> kpiConfigDictionary;

        public Dictionary<int, AchievementMissionData> achievementMissionDataDictionary;

        public Dictionary<int, LevelChapterData> levelChapterDataDictionary;
        public Dictionary<int, LevelData> levelDataDictionary;
        public Dictionary<int, LevelPageData> levelPageDataDictionary;
        /// <summary>
        /// Built from the level container's reward factor entries before the chapter, level and
        /// page tables are indexed.
        /// </summary>
        public RewardFactorGachabox rewardFactorGachabox;

        public Dictionary<string, ProductData> productDataDictionary;
        public Dictionary<string, AdvertisementItem> advertisementItemDictionary;
        /// <summary>
        /// Holds one advertisement item per AdCategory, and it shares its objects with
        /// advertisementItemDictionary.
        /// </summary>
        public Dictionary<AdCategory, AdvertisementItem> advertisementItemCategoryDictionary;
        /// <summary>
        /// Private; outside code reaches it only through GetAdSceneItem.
        /// </summary>
        Dictionary<string, AdSceneGroupItem> AdSceneItemDictionary;

        public Dictionary<string, HintItemData> hintItemDictionary;

        /// <summary>
        /// The first row of the free reward table, or the default value when that table is empty.
        /// </summary>
        public FreeRewardItem FreeRewardItemData;

        public Dictionary<string, AchievementData> achievementDataDictionary;
        public Dictionary<string, LeaderboardData> leaderboardDataDictionary;

        public List<FacebookReward> FacebookRewardList;
        public FacebookFriendData FacebookFriendItem;

        public Dictionary<string, SubscriptionItemData> SubscriptionItemDic;
        /// <summary>
        /// The same subscription rows as SubscriptionItemDic, but keyed by each row's
        /// ProductItemRef.
        /// </summary>
        public Dictionary<int, SubscriptionItemData> SubscriptionItemRefDic;

        /// <summary>
        /// Daily reward rows keyed by their Day number.
        /// </summary>
        public Dictionary<int, DailyRewardData> DailyRewardItemDic;
        public MonthCardData monthCardData;

        /// <summary>
        /// Daily missions grouped by MissionType, with each list keeping the order in which the
        /// missions appear in the loaded table.
        /// </summary>
        public Dictionary<DailyMissionType, List<DailyMissionData>> dailyMissionGroupDictionary;
        public Dictionary<int, DailyMissionData> dailyMissionDataDictionary;

        public Dictionary<int, ActivityMissionData> activityMissionDataDictionary;

        public Dictionary<string, EndlessLevelData> endlessLevelDataDictionary;
        /// <summary>
        /// Set only when the endless container has exactly one chapter row; otherwise it keeps its
        /// earlier value.
        /// </summary>
        public EndlessChapterData endlessChapterData;
        public Dictionary<string, EndlessMissonConfigData> endlessMissionConfigDictionary;
        public Dictionary<int, EndlessMissionData> endlessMissionDataDictionary;
        /// <summary>
        /// The endless level config list as loaded, held by reference and not indexed.
        /// </summary>
        public List<EndlessLevelConfigData> endlessLevelConfigData;

        /// <summary>
        /// LoadData adds exactly two entries here, NormalA and NormalB.
        /// </summary>
        public Dictionary<GachaboxType, Gachabox> gachaboxDictionary;
        public Dictionary<string, RandomGachaboxEntry> randomEntryDic;

        public Dictionary<LevelDifficulty, DailyLevelData> dailyLevelDic;
        public Dictionary<int, DailyLevelItem> dailyLevelDescDic;
        public DialyLevelRewardData dailyLevelRewardData;

        /// <summary>
        /// Set by Init before LoadData runs; LoadData calls Load through both this field and
        /// DataManager.Instance.
        /// </summary>
        private DataManager dm;

        /// <summary>
        /// One logger for the class, named from the declaring type found by reflection when the
        /// static field is initialized.
        /// </summary>
        static readonly ILogger logger = new UnityLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The empty static constructor keeps the runtime from initializing Nested early, so the
        /// GameDataSet is built only on the first read of instance, which happens through Instance.
        /// Type initialization runs once and is thread-safe in the CLR.
        /// </summary>
        class Nested
        {
            static Nested()
            {
            }

            internal static readonly GameDataSet instance = new GameDataSet();
        }

        /// <summary>
        /// Returns the same object on every call; that object holds no table data until Init has
        /// been called on it.
        /// </summary>
        public static GameDataSet Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Call once at startup before any getter. The order matters: dm must be assigned first,
        /// because LoadData calls dm.Load and would fail with a null reference without it. Calling
        /// Init again replaces the dictionaries with new ones, and callers that kept a reference to
        /// an old dictionary keep seeing the old data.
        /// </summary>
        public void Init()
        {
            dm = DataManager.Instance;
            LoadData();
        }

        /// <summary>
        /// Runs top to bottom with no error handling. Dictionary.Add throws ArgumentException on a
        /// duplicate key, so a repeated ID in any table stops loading at that row. Tables earlier
        /// in the method are then filled, while later ones keep their previous value, which is null
        /// on the first run.
        /// </summary>
        void LoadData()
        {
            // Currency rows keyed by ItemID; a second row with the same ItemID throws here.
            var currencyItemContainer = DataManager.Instance.Load<CurrencyItemContainer>("Common/CurrencyItemData");
            currencyItemDataDictionary = new Dictionary<string, CurrencyItemData>();
            foreach (var itemData in currencyItemContainer.CurrencyItems)
            {
                currencyItemDataDictionary.Add(itemData.ItemID, itemData);
            }

            var characterItemContainer = DataManager.Instance.Load<CharacterItemContainer>("Common/CharacterItemData");
            characterItemDataDictionary = new Dictionary<string, CharacterItemData>();
            characterItemEnumDictionary = new Dictionary<CharacterEnum, CharacterItemData>();
            // Each row goes into both character indexes. A repeated ItemID or a repeated Character
            // value throws partway through, which can leave the two indexes with different
            // contents.
            foreach (var itemData in characterItemContainer.CharacterItems)
            {
                characterItemDataDictionary.Add(itemData.ItemID, itemData);
                characterItemEnumDictionary.Add(itemData.Character, itemData);
            }

            var petItemContainer = dm.Load<PetItemContainer>("Common/PetItemData");
            petItemDataDic = new Dictionary<string, PetItemData>();
            petItemEnumDic = new Dictionary<PetEnum, PetItemData>();
            // Same two-index scheme as characters, keyed by ItemID and by the Pet enum value.
            foreach(var itemData in petItemContainer.PetItems)
            {
                petItemDataDic.Add(itemData.ItemID, itemData);
                petItemEnumDic.Add(itemData.Pet, itemData);
            }

            // One card container feeds four tables (cards, story descriptions, stories and
            // scripts), each indexed by its rows' ItemID.
            var cardItemContainer = DataManager.Instance.Load<CardItemContainer>("Common/CardItemData");
            cardItemDataDictionary = new Dictionary<string, CardItemData>();
            foreach (var itemData in cardItemContainer.CardItems)
            {
                cardItemDataDictionary.Add(itemData.ItemID, itemData);
            }
            storyDescItemDataDictionary = new Dictionary<string, StoryDescItemData>();
            foreach (var itemData in cardItemContainer.StoryDescItems)
            {
                storyDescItemDataDictionary.Add(itemData.ItemID, itemData);
            }
            storyItemDataDictionary = new Dictionary<string, StoryItemData>();
            foreach (var itemData in cardItemContainer.StoryItems)
            {
                storyItemDataDictionary.Add(itemData.ItemID, itemData);
            }
            scriptItemDictionary = new Dictionary<string, ScriptItemData>();
            foreach (var itemData in cardItemContainer.ScriptItems)
            {
                scriptItemDictionary.Add(itemData.ItemID, itemData);
            }

            var packageItemDataContainer = DataManager.Instance.Load<PackageItemContainer>("Common/PackageItemData");
            packageItemDataDictionary = new Dictionary<string, PackageItemData>();
            foreach (var itemData in packageItemDataContainer.PackageItems)
            {
                packageItemDataDictionary.Add(itemData.ItemID, itemData);
            }

            var specialItemContainer = DataManager.Instance.Load<SpecialItemContainer>("Common/SpecialItemData");
            specialItemDataDictionary = new Dictionary<string, SpecialItemData>();
            foreach (var itemData in specialItemContainer.SpecialItems)
            {
                specialItemDataDictionary.Add(itemData.ItemID, itemData);
            }

            var shopItemContainer = DataManager.Instance.Load<ShopItemContainer>("Common/ShopItemData");
            // No dictionary is built for shop items: the container already exposes ShopItems as an
            // int-keyed dictionary, and it is used as is.
            shopItemDataDictionary = shopItemContainer.ShopItems;
            adsPowerUpDataDictionary = new Dictionary<string, AdsPowerUpItemData>();
            // Ads power-up rows are keyed by AdsPowerUpID rather than by ItemID.
            foreach (var itemData in shopItemContainer.AdsItems)
            {
                adsPowerUpDataDictionary.Add(itemData.AdsPowerUpID, itemData);
            }

            var kpiContainer = DataManager.Instance.Load<KPIContainer>("Common/KPIData");
            kpiConfigDictionary = new Dictionary<KPIType, KPIConfig>();
            foreach (var item in kpiContainer.Configs)
            {
                kpiConfigDictionary.Add(item.Type, item);
            }

            var levelContainer = DataManager.Instance.Load<LevelContainer>("Common/LevelData");
            levelChapterDataDictionary = new Dictionary<int, LevelChapterData>();
            levelDataDictionary = new Dictionary<int, LevelData>();
            levelPageDataDictionary = new Dictionary<int, LevelPageData>();
            // The reward factor entries go to the RewardFactorGachabox constructor in one piece
            // instead of being indexed here.
            rewardFactorGachabox = new RewardFactorGachabox(levelContainer.RewardFactorEntrys);

            foreach (var item in levelContainer.LevelChapters)
            {
                levelChapterDataDictionary.Add(item.ChapterID, item);
            }
            foreach (var item in levelContainer.Levels)
            {
                levelDataDictionary.Add(item.LevelID, item);
            }
            foreach (var item in levelContainer.LevelPages)
            {
                levelPageDataDictionary.Add(item.PageID, item);
            }

            var productDataContainer = DataManager.Instance.Load<ProductContainer>("Common/ProductData");
            productDataDictionary = new Dictionary<string, ProductData>();
            foreach (var itemData in productDataContainer.Products)
            {
                // Products are keyed by their productID field.
                productDataDictionary.Add(itemData.productID, itemData);
            }

            var hintItemContainer = dm.Load<HintItemContainer>("Common/HintItemData");
            hintItemDictionary = new Dictionary<string, HintItemData>();
            foreach (var itemData in hintItemContainer.HintItems)
            {
                hintItemDictionary.Add(itemData.ItemID, itemData);
            }

            var fragmentItemContainer = DataManager.Instance.Load<FragmentItemContainer>("Common/FragmentItemData");
            fragmentItemDataDictionary = new Dictionary<string, FragmentItemData>();
            foreach (var itemData in fragmentItemContainer.FragmentItems)
            {
                fragmentItemDataDictionary.Add(itemData.ItemID, itemData);
            }

            var advertisementContainer = dm.Load<AdvertisementContainer>("Common/AdvertisementData");
            advertisementItemDictionary = new Dictionary<string, AdvertisementItem>();
            advertisementItemCategoryDictionary = new Dictionary<AdCategory, AdvertisementItem>();
            AdSceneItemDictionary = new Dictionary<string, AdSceneGroupItem>();
            // AdItemsRandom is set on each item before it is indexed, so both advertisement
            // dictionaries return an item whose AdItemsRandom is already built from its AdItems.
            // Two items with the same Category make the category Add throw, even when their
            // ItemIDs differ.
            foreach (var itemData in advertisementContainer.AdvertisementItems)
            {
                itemData.AdItemsRandom = new AdTypeRandom(itemData.AdItems);
                advertisementItemDictionary.Add(itemData.ItemID, itemData);
                advertisementItemCategoryDictionary.Add(itemData.Category, itemData);
            }

            foreach (var itemData in advertisementContainer.AdSceneItems)
            {
                AdSceneItemDictionary.Add(itemData.ItemID, itemData);
            }

            var freeRewardContainer = dm.Load<FreeRewardContainer>("Common/FreeRewardData");
            // Only the first free reward row is kept and any other rows are ignored; an empty
            // table yields the default value.
            FreeRewardItemData = freeRewardContainer.FreeRewardItems.FirstOrDefault();

            var socialContainer = DataManager.Instance.Load<SocialContainer>("Common/SocialData");
            achievementDataDictionary = new Dictionary<string, AchievementData>();
            foreach (var itemData in socialContainer.Achievements)
            {
                achievementDataDictionary.Add(itemData.ID, itemData);
            }
            leaderboardDataDictionary = new Dictionary<string, LeaderboardData>();
            foreach (var itemData in socialContainer.Leaderboards)
            {
                leaderboardDataDictionary.Add(itemData.ID, itemData);
            }

            var facebookContainer = dm.Load<FacebookContainer>("Common/FacebookData");
            FacebookRewardList = facebookContainer.FacebookRewards;
            // Facebook rewards are kept as the loaded list, while only the first Facebook friend
            // row is used.
            FacebookFriendItem = facebookContainer.FacebookFriends.FirstOrDefault();

            var subscriptionContainer = dm.Load<SubscriptionContainer>("Common/SubscriptionData");
            SubscriptionItemDic = new Dictionary<string, SubscriptionItemData>();
            SubscriptionItemRefDic = new Dictionary<int, SubscriptionItemData>();
            // Each subscription row is indexed by ItemID and by ProductItemRef, so both values
            // must be unique across the table.
            foreach (var itemData in subscriptionContainer.SubscriptionItems)
            {
                SubscriptionItemDic.Add(itemData.ItemID, itemData);
                SubscriptionItemRefDic.Add(itemData.ProductItemRef, itemData);
            }

            // Unlike the other tables, this one loads from a path under Client rather than Common.
            var dailyRewardContainer = dm.Load<DailyRewardContainer>("Client/DailyRewardData");
            DailyRewardItemDic = new Dictionary<int, DailyRewardData>();
            foreach (var itemData in dailyRewardContainer.DailyRewardItems)
            {
                DailyRewardItemDic.Add(itemData.Day, itemData);
            }

            // The month card comes from the daily reward container, and only its first row is
            // used.
            monthCardData = dailyRewardContainer.MonthCardItems.FirstOrDefault();

            var missionContainer = DataManager.Instance.Load<MissionContainer>("Common/MissionData");
            dailyMissionDataDictionary = new Dictionary<int, DailyMissionData>();
            // First pass: index every daily mission by MissionID, which throws on a repeated ID
            // before the grouping pass runs.
            foreach (var i in missionContainer.DailyMissions)
            {
                dailyMissionDataDictionary.Add(i.MissionID, i);
            }
            dailyMissionGroupDictionary = new Dictionary<DailyMissionType, List<DailyMissionData>>();
            // Second pass: append each mission to the list for its type, creating the list on
            // first sight. For missions A (type X), B (type Y) and C (type X) in that order, the
            // result is X → [A, C] and Y → [B].
            foreach (var i in missionContainer.DailyMissions)
            {
                if (!dailyMissionGroupDictionary.ContainsKey(i.MissionType))
                {
                    List<DailyMissionData> li = new List<DailyMissionData>();
                    dailyMissionGroupDictionary.Add(i.MissionType, li);
                }
                dailyMissionGroupDictionary[i.MissionType].Add(i);
            }

            activityMissionDataDictionary = new Dictionary<int, ActivityMissionData>();
            foreach (var i in missionContainer.ActivityMissions)
            {
                activityMissionDataDictionary.Add(i.MissionID, i);
            }

            var endlessDataContainer = DataManager.Instance.Load<EndlessDataContainer>("Common/EndlessLevelData");
            // Exactly one endless chapter row is expected. With zero or several rows, an error is
            // logged, endlessChapterData is left unchanged and loading goes on with the remaining
            // endless tables.
            if (endlessDataContainer.ChapterDataItems.Count != 1)
            {
                logger.Error("Endless chapter data error");
            }
            else
            {
                endlessChapterData = endlessDataContainer.ChapterDataItems[0];
            }
            // Endless level rows are keyed by ItemID, mission configs by ItemID and missions by
            // MissionID.
            endlessLevelConfigData = endlessDataContainer.LevelConfigItems;
            endlessLevelDataDictionary = new Dictionary<string, EndlessLevelData>();
            foreach (var item in endlessDataContainer.LevelDataItems)
            {
                endlessLevelDataDictionary.Add(item.ItemID, item);
            }
            endlessMissionConfigDictionary = new Dictionary<string, EndlessMissonConfigData>();
            foreach (var item in endlessDataContainer.MissionConfigItems)
            {
                endlessMissionConfigDictionary.Add(item.ItemID, item);
            }
            endlessMissionDataDictionary = new Dictionary<int, EndlessMissionData>();
            foreach (var item in endlessDataContainer.MissionItems)
            {
                endlessMissionDataDictionary.Add(item.MissionID, item);
            }

            var gachaboxData = dm.Load<GachaboxContainer>("Common/GachaboxData");
            gachaboxDictionary = new Dictionary<GachaboxType, Gachabox>();
            // Each of the two box types looks up its config with FirstOrDefault. If no config row
            // has that ItemType, the default value is passed to the Gachabox constructor, and the
            // box is still added.
            var normalAConfig = gachaboxData.Configs.FirstOrDefault(x => x.ItemType == GachaboxType.NormalA);
            gachaboxDictionary.Add(GachaboxType.NormalA, new Gachabox(gachaboxData.NormalA, normalAConfig));
            var normalBConfig = gachaboxData.Configs.FirstOrDefault(x => x.ItemType == GachaboxType.NormalB);
            gachaboxDictionary.Add(GachaboxType.NormalB, new Gachabox(gachaboxData.NormalB, normalBConfig));

            randomEntryDic = new Dictionary<string, RandomGachaboxEntry>();
            // Random gachabox entries are keyed by EntryItemID; a repeated ID throws.
            foreach (var i in gachaboxData.RandomEntry)
            {
                randomEntryDic.Add(i.EntryItemID, i);
            }

            var dailyLevelContainer = dm.Load<DailyLevelContainer>("Common/DailyLevelData");
            // Only the first daily level reward row is kept, or the default value when the table
            // is empty.
            dailyLevelRewardData = dailyLevelContainer.DailyLevelRewards.FirstOrDefault();
            dailyLevelDic = new Dictionary<LevelDifficulty, DailyLevelData>();
            // One daily level per LevelDifficulty, so a second row with the same Difficulty
            // throws.
            foreach (var level in dailyLevelContainer.DailyLevelItems)
            {
                dailyLevelDic.Add(level.Difficulty, level);
            }
            dailyLevelDescDic = new Dictionary<int, DailyLevelItem>();
            // Daily level descriptions are keyed by their levelId field.
            foreach (var level in dailyLevelContainer.DailyLevelDescription)
            {
                dailyLevelDescDic.Add(level.levelId, level);
            }
        }

        /// <summary>
        /// TryGetValue sets the out variable to its default value on a miss, so an unknown ID logs
        /// a warning and returns null instead of throwing. A null itemID still throws
        /// ArgumentNullException from the dictionary. Most getters below follow this same pattern,
        /// each on its own dictionary.
        /// </summary>
        public CurrencyItemData GetCurrencyItemData(string itemID)
        {
            CurrencyItemData currencyItemData;
            if (!currencyItemDataDictionary.TryGetValue(itemID, out currencyItemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return currencyItemData;
        }

        /// <summary>
        /// ItemID lookup into the package table; see GetPackageItemData(PackageCategoryFlag) for
        /// the lookup by category.
        /// </summary>
        public PackageItemData GetPackageItemData(string itemID)
        {
            PackageItemData packageItemData;
            if (!packageItemDataDictionary.TryGetValue(itemID, out packageItemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return packageItemData;
        }

        /// <summary>
        /// Scans every package and returns the first one whose ItemCategory equals category, with a
        /// warning and null when none matches. The comparison is exact equality, so a combined flag
        /// value matches only a package with that same combination. If several packages share a
        /// category, which one is returned depends on the dictionary's enumeration order.
        /// </summary>
        public PackageItemData GetPackageItemData(PackageCategoryFlag category)
        {
            PackageItemData packageItemData = packageItemDataDictionary.Values.FirstOrDefault(x => x.ItemCategory == category);
            if (packageItemData == null)
            {
                logger.Warn("Invalid PackageCategoryFlag {0}", category);
            }
            return packageItemData;
        }

        public CardItemData GetCardItemData(string itemID)
        {
            CardItemData cardItemData;
            if (!cardItemDataDictionary.TryGetValue(itemID, out cardItemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return cardItemData;
        }

        public StoryDescItemData GetStoryDescItemData(string itemID)
        {
            StoryDescItemData storyDescItemData;
            if (!storyDescItemDataDictionary.TryGetValue(itemID, out storyDescItemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return storyDescItemData;
        }

        public StoryItemData GetStoryItemData(string itemID)
        {
            StoryItemData storyItemData;
            if (!storyItemDataDictionary.TryGetValue(itemID, out storyItemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return storyItemData;
        }

        public ScriptItemData GetScriptItemData(string itemID)
        {
            ScriptItemData itemData;
            if (!scriptItemDictionary.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return itemData;
        }

        public IAPData GetIAPData(string iapID)
        {
            IAPData iapData;
            if (!iapDataDictionary.TryGetValue(iapID, out iapData))
            {
                logger.Warn("Invalid IAP ID {0}", iapID);
            }
            return iapData;
        }

        /// <summary>
        /// Reads the dictionary that belongs to the shop container, keyed by the int shop item ID.
        /// </summary>
        public ShopItemData GetShopItemData(int id)
        {
            ShopItemData shopItemData;
            if (!shopItemDataDictionary.TryGetValue(id, out shopItemData))
            {
                logger.Warn("Invalid ShopItem ID {0}", id);
            }
            return shopItemData;
        }

        public AdsPowerUpItemData GetAdsPowerUpData(string id)
        {
            AdsPowerUpItemData adsPowerUpItemData;
            if (!adsPowerUpDataDictionary.TryGetValue(id, out adsPowerUpItemData))
            {
                logger.Warn("Invalid AdsPowerUp ID {0}", id);
            }
            return adsPowerUpItemData;
        }

        public CharacterItemData GetCharacterItemData(string itemID)
        {
            CharacterItemData itemData;
            if (!characterItemDataDictionary.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return itemData;
        }

        /// <summary>
        /// Enum lookup into characterItemEnumDictionary; it returns the same object that
        /// GetCharacterItemData(string) returns for that row's ItemID.
        /// </summary>
        public CharacterItemData GetCharacterItemData(CharacterEnum type)
        {
            CharacterItemData itemData;
            if (!characterItemEnumDictionary.TryGetValue(type, out itemData))
            {
                logger.Warn("Invalid CharacterEnum {0}", type);
            }
            return itemData;
        }

        public PetItemData GetPetItemData(string itemID)
        {
            PetItemData itemData;
            if (!petItemDataDic.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return itemData;
        }

        /// <summary>
        /// Enum lookup into petItemEnumDic; it shares row objects with the ItemID lookup above.
        /// </summary>
        public PetItemData GetPetItemData(PetEnum type)
        {
            PetItemData itemData;
            if (!petItemEnumDic.TryGetValue(type, out itemData))
            {
                logger.Warn("Invalid CharacterEnum {0}", type);
            }

            return itemData;
        }

        public FragmentItemData GetFragmentItemData(string itemID)
        {
            FragmentItemData itemData;
            if (!fragmentItemDataDictionary.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return itemData;
        }

        public AchievementMissionData GetAchievementMissionData(int missionID)
        {
            AchievementMissionData achievementMissionData;
            if (!achievementMissionDataDictionary.TryGetValue(missionID, out achievementMissionData))
            {
                logger.Warn("Invalid mission ID {0}", missionID);
            }
            return achievementMissionData;
        }

        /// <summary>
        /// Keyed by KPIType, so there is at most one config for each type.
        /// </summary>
        public KPIConfig GetKPIConfig(KPIType type)
        {
            KPIConfig itemData;
            if (!kpiConfigDictionary.TryGetValue(type, out itemData))
            {
                logger.Warn("Invalid kpi type {0}", type);
            }
            return itemData;
        }

        public LevelChapterData GetLevelChapterData(int chapterID)
        {
            LevelChapterData itemData;
            if (!levelChapterDataDictionary.TryGetValue(chapterID, out itemData))
            {
                logger.Warn("Invalid page ID {0}", chapterID);
            }
            return itemData;
        }

        public LevelPageData GetLevelPageData(int pageID)
        {
            LevelPageData itemData;
            if (!levelPageDataDictionary.TryGetValue(pageID, out itemData))
            {
                logger.Warn("Invalid level ID {0}", pageID);
            }
            return itemData;
        }

        /// <summary>
        /// Level IDs come from each LevelData row's LevelID.
        /// </summary>
        public LevelData GetLevelData(int levelID)
        {
            LevelData itemData;
            if (!levelDataDictionary.TryGetValue(levelID, out itemData))
            {
                logger.Warn("Invalid level ID {0}", levelID);
            }
            return itemData;
        }

        public SpecialItemData GetSpecialItemData(string itemID)
        {
            SpecialItemData itemData;
            if (!specialItemDataDictionary.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return itemData;
        }

        public ProductData GetProductData(string productID)
        {
            ProductData itemData;
            if (!productDataDictionary.TryGetValue(productID, out itemData))
            {
                logger.Warn("Invalid product ID {0}", productID);
            }
            return itemData;
        }

        /// <summary>
        /// Uses the same dictionary as GetLevelData, but on a miss it writes the warning through
        /// Unity's Debug.LogWarningFormat instead of the class logger.
        /// </summary>
        public LevelData GetLeveData(int levelID)
        {
            LevelData itemData;
            if (!levelDataDictionary.TryGetValue(levelID, out itemData))
            {
                Debug.LogWarningFormat("Invalid levelID {0}", levelID);
            }
            return itemData;
        }

        /// <summary>
        /// Category lookup; it returns the same object that GetAdvertisementItemData(string)
        /// returns for that item's ItemID.
        /// </summary>
        public AdvertisementItem GetAdvertisementItemData(AdCategory category)
        {
            AdvertisementItem itemData;
            if (!advertisementItemCategoryDictionary.TryGetValue(category, out itemData))
            {
                logger.Warn("Invalid AdCategory {0}", category);
            }
            return itemData;
        }

        public AdvertisementItem GetAdvertisementItemData(string itemID)
        {
            AdvertisementItem itemData;
            if (!advertisementItemDictionary.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return itemData;
        }

        /// <summary>
        /// The only way to read AdSceneItemDictionary from outside this class.
        /// </summary>
        public AdSceneGroupItem GetAdSceneItem(string itemID)
        {
            AdSceneGroupItem itemData;
            if (!AdSceneItemDictionary.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return itemData;
        }

        public HintItemData GetHintItemData(string itemID)
        {
            HintItemData itemData;
            if (!hintItemDictionary.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid itemID {0}", itemID);
            }
            return itemData;
        }

        public AchievementData GetAchievementData(string achievementID)
        {
            AchievementData itemData;
            if (!achievementDataDictionary.TryGetValue(achievementID, out itemData))
            {
                logger.Warn("Invalid achievement ID {0}", achievementID);
            }
            return itemData;
        }

        public LeaderboardData GetLeaderboardData(string leaderboardID)
        {
            LeaderboardData itemData;
            if (!leaderboardDataDictionary.TryGetValue(leaderboardID, out itemData))
            {
                logger.Warn("Invalid leaderboard ID {0}", leaderboardID);
            }
            return itemData;
        }

        public SubscriptionItemData GetSubscriptionItemData(string itemID)
        {
            SubscriptionItemData itemData;
            if (!SubscriptionItemDic.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid subscription item id {0}", itemID);
            }
            return itemData;
        }

        /// <summary>
        /// Looks up by ProductItemRef, not by ItemID: a row whose ProductItemRef is 3 is found by
        /// GetSubscriptionItemData(3) even though its ItemID is a string.
        /// </summary>
        public SubscriptionItemData GetSubscriptionItemData(int itemID)
        {
            SubscriptionItemData itemData;
            if (!SubscriptionItemRefDic.TryGetValue(itemID, out itemData))
            {
                logger.Warn("Invalid subscription item id {0}", itemID);
            }
            return itemData;
        }

        public DailyRewardData GetDailyRewardItemData(int day)
        {
            // The null initializer has no effect on the result, because TryGetValue always assigns
            // the out value.
            DailyRewardData itemData = null;
            if (!DailyRewardItemDic.TryGetValue(day, out itemData))
            {
                logger.Warn("Invalid daily reward item day {0}", day);
            }
            return itemData;
        }

        public DailyMissionData GetDailyMissionData(int missionID)
        {
            DailyMissionData dailyMissionData;
            if (!dailyMissionDataDictionary.TryGetValue(missionID, out dailyMissionData))
            {
                logger.Warn("Invalid mission ID {0}", missionID);
            }
            return dailyMissionData;
        }

        public ActivityMissionData GetActivityMissionData(int missionID)
        {
            ActivityMissionData dailyMissionData;
            if (!activityMissionDataDictionary.TryGetValue(missionID, out dailyMissionData))
            {
                logger.Warn("Invalid mission ID {0}", missionID);
            }
            return dailyMissionData;
        }

        public EndlessLevelData GetEndlessLevelData(string itemID)
        {
            EndlessLevelData data;
            if (!endlessLevelDataDictionary.TryGetValue(itemID, out data))
            {
                logger.Warn("Invalid endless data ID {0}", itemID);
            }
            return data;
        }

        /// <summary>
        /// Scans the endless levels and returns the first with a matching Difficulty, in dictionary
        /// enumeration order. Unlike the keyed getters, it returns null without logging anything
        /// when no level matches.
        /// </summary>
        public EndlessLevelData GetEndlessLevelData(EndlessDifficulty difficulty)
        {
            foreach (var data in endlessLevelDataDictionary)
            {
                if (data.Value.Difficulty == difficulty)
                {
                    return data.Value;
                }
            }
            return null;
        }

        public EndlessMissionData GetEndlessMissionData(int missionID)
        {
            EndlessMissionData dailyMissionData;
            if (!endlessMissionDataDictionary.TryGetValue(missionID, out dailyMissionData))
            {
                logger.Warn("Invalid endless mission data ID {0}", missionID);
            }
            return dailyMissionData;
        }

        public EndlessMissonConfigData GetEndlessMissionConfigData(string itemID)
        {
            EndlessMissonConfigData data;
            if (!endlessMissionConfigDictionary.TryGetValue(itemID, out data))
            {
                logger.Warn("Invalid endless mission config ID {0}", itemID);
            }
            return data;
        }

        /// <summary>
        /// Only NormalA and NormalB are ever added, so any other GachaboxType logs a warning and
        /// returns null.
        /// </summary>
        public Gachabox GetGachabox(GachaboxType type)
        {
            Gachabox item;
            if (!gachaboxDictionary.TryGetValue(type, out item))
            {
                logger.Warn("Invalid GachaboxType {0}", type);
            }
            return item;
        }

        public RandomGachaboxEntry GetRandomGachaboxEntry(string itemID)
        {
            RandomGachaboxEntry item;
            if (!randomEntryDic.TryGetValue(itemID, out item))
            {
                logger.Warn("Invalid random gachabox entry {0}", itemID);
            }
            return item;
        }

        /// <summary>
        /// One entry per difficulty, filled from the daily level table.
        /// </summary>
        public DailyLevelData GetDailyLevelData(LevelDifficulty difficulty)
        {
            DailyLevelData item;
            if (!dailyLevelDic.TryGetValue(difficulty, out item))
            {
                logger.Warn("Invalid LevelDifficulty {0}", difficulty);
            }
            return item;
        }

        /// <summary>
        /// The id is matched against each description's levelId field.
        /// </summary>
        public DailyLevelItem GetDailyLevelDescription(int id)
        {
            DailyLevelItem item;
            if (!dailyLevelDescDic.TryGetValue(id, out item))
            {
                logger.Warn("Invalid level id {0}", id);
            }
            return item;
        }
    }
}
