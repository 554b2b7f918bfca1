/*
 * Holds two price types and a container class for each configuration table, grouping its rows into
 * lists. Only the shop container keys its rows by integer in a dictionary. Payment holds a
 * whole-number price and FloatPayment a fractional one. The containers hold no logic, so whatever
 * fills or reads them decides how each list is ordered and looked up.
 */
using System;
using System.Collections.Generic;
using Gravity.ExcelSerializer;
using Newtonsoft.Json;

namespace Gravity.DOB
{
    /// <summary>
    /// A currency and an integer price; character, pet and gacha box configs in these files use it.
    /// </summary>
    public class Payment
    {
        public CurrencyType Currency;
        public int Price;
    }

    /// <summary>
    /// Same pairing as Payment, but with a float price, so fractional amounts fit.
    /// </summary>
    public class FloatPayment
    {
        public CurrencyType Currency;
        public float Price;
    }

    public class ShopItemContainer
    {
        /// <summary>
        /// Keyed by int; AdsPowerUpItemData.shopItemID is an int that can name an entry here.
        /// </summary>
        public Dictionary<int, ShopItemData> ShopItems;
		public List<AdsPowerUpItemData> AdsItems;
    }

    public class CurrencyItemContainer
	{
		public List<CurrencyItemData> CurrencyItems;
	}

	public class PackageItemContainer
    {
        public List<PackageItemData> PackageItems;
    }

    public class HintItemContainer
    {
        public List<HintItemData> HintItems;
    }

    public class CardItemContainer
    {
        public List<CardItemData> CardItems;
        public List<StoryDescItemData> StoryDescItems;
        public List<StoryItemData> StoryItems;
        public List<ScriptItemData> ScriptItems;
    }

    public class CharacterItemContainer
    {
        public List<CharacterItemData> CharacterItems;
    }

    public class PetItemContainer
    {
        public List<PetItemData> PetItems;
    }

    public class FragmentItemContainer
    {
        public List<FragmentItemData> FragmentItems;
    }

    /// <summary>
    /// Daily and activity missions are kept in separate lists.
    /// </summary>
    public class MissionContainer
    {
        public List<DailyMissionData> DailyMissions;
        public List<ActivityMissionData> ActivityMissions;
    }

    public class KPIContainer
    {
        public List<KPIConfig> Configs;
    }

    public class LevelContainer{
      	public List<LevelData> Levels;
      	public List<LevelPageData> LevelPages;
      	public List<LevelChapterData> LevelChapters;
      	public List<RewardFactorEntry> RewardFactorEntrys;
    }

    public class PaymentMissionContainer
    {
    	public List<VipData> VipConfigs;
    }

    public class SpecialItemContainer
    {
        public List<SpecialItemData> SpecialItems;
    }

    public class ProductContainer
    {
        public List<ProductData> Products;
    }

    /// <summary>
    /// Holds both the ad definitions and the scene ID groups that AdvertisementItem.AdGroupItemID
    /// can name.
    /// </summary>
    public class AdvertisementContainer
    {
        public List<AdvertisementItem> AdvertisementItems;
		  public List<AdSceneGroupItem> AdSceneItems;
    }

    public class FreeRewardContainer
    {
        public List<FreeRewardItem> FreeRewardItems;
    }

    /// <summary>
    /// Seven separate Translation lists, one per text area: menu, game, tutorial, hint, enum, data
    /// and store.
    /// </summary>
    public class LanguageContainer
    {
        public List<Translation> Menu;
        public List<Translation> Game;
        public List<Translation> Tutorial;
        public List<Translation> Hint;
        public List<Translation> Enum;
        public List<Translation> Data;
        public List<Translation> Store;
    }

	public class TranslationKeyContainer
    {
        public List<TranslationKey> Keys;
    }

	public class TranslationValueContainer
    {
        public List<TranslationValue> Values;
    }
    public class SocialContainer
    {
        public List<AchievementData> Achievements;
        public List<LeaderboardData> Leaderboards;
    }

    public class FacebookContainer
    {
        public List<FacebookReward> FacebookRewards;
        public List<FacebookFriendData> FacebookFriends;
    }

    public class SubscriptionContainer
    {
        public List<SubscriptionItemData> SubscriptionItems;
    }

    /// <summary>
    /// Daily reward rows and month card rows share one container.
    /// </summary>
    public class DailyRewardContainer
    {
        public List<DailyRewardData> DailyRewardItems;
        public List<MonthCardData> MonthCardItems;
    }

	/// <summary>
	/// Endless-mode tables: level data, mission configs, chapters, missions and level configs.
	/// </summary>
	public class EndlessDataContainer
	{
		public List<EndlessLevelData> LevelDataItems;
		public List<EndlessMissonConfigData> MissionConfigItems;
		public List<EndlessChapterData> ChapterDataItems;
		public List<EndlessMissionData> MissionItems;
		public List<EndlessLevelConfigData> LevelConfigItems;
	}

	/// <summary>
	/// Configs give each box type a star number and a price; NormalA and NormalB are entry lists
	/// that a Gachabox can be built from.
	/// </summary>
	public class GachaboxContainer
	{
		public List<GachaboxConfig> Configs;
		public List<GachaboxEntry> NormalA;
		public List<GachaboxEntry> NormalB;
		public List<RandomGachaboxEntry> RandomEntry;
	}

	public class DailyLevelContainer
	{
		public List<DailyLevelData> DailyLevelItems;
		public List<DialyLevelRewardData> DailyLevelRewards;
		public List<DailyLevelItem> DailyLevelDescription;
	}
}
