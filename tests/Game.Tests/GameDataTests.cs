/*
 * Checks the shipped game data as a whole: GameDataSet.Instance.Init() fills the shared data
 * tables, then one long test asserts that each table is present and that ids held in one table
 * resolve in the tables they point to. It also checks the translation files and the starting save
 * template that DataManager loads. Item references that carry an ItemType go through Find, which
 * picks the matching table and uses Get for a lookup that yields null instead of throwing. Every
 * check runs on the same GameDataSet singleton, after Init and in the order written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gravity.DOB;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Putting the class in the "Engine" collection stops xUnit from running it in parallel with
    /// other classes in that collection, which matters because GameDataSet and DataManager are
    /// shared singletons.
    /// </summary>
    [Collection("Engine")]
    public class GameDataTests
    {
        [Fact]
        public void InitBuildsEveryTableAndTheReferencesResolve()
        {
            var data = GameDataSet.Instance;
            data.Init();

            // GetFields() returns public fields only; each one except the three named here must be
            // non-null after Init, and the field name becomes the failure message.
            foreach (var field in typeof(GameDataSet).GetFields().Where(f => f.Name != "channelID"
                && f.Name != "iapDataDictionary" && f.Name != "achievementMissionDataDictionary"))
            {
                Assert.True(field.GetValue(data) != null, field.Name);
            }

            // Maps each translation key to its numeric id; every later text(...) check looks only
            // at this key file.
            var keys = DataManager.Instance.Load<TranslationKeyContainer>("Client/Languages_Key").Keys
                .ToDictionary(k => k.key, k => k.id);
            foreach (var language in Enum.GetNames(typeof(Language)))
            {
                var ids = DataManager.Instance.Load<TranslationValueContainer>("Client/Languages_" + language).Values
                    .Select(v => v.id).ToList();
                // Each language file must contain every id from the key file; extra ids in a
                // language file are allowed.
                Assert.True(keys.Values.All(ids.Contains), language);
            }
            // These three helpers only assert; text needs a key in the key file, reward needs the
            // referenced item to resolve through Find with the matching ItemType.
            Action<string> text = key => Assert.True(keys.ContainsKey(key), "text " + key);
            Action<Reward> reward = r => Assert.True(Find(data, r.ItemType, r.ItemID), r.ItemType + " " + r.ItemID);
            Action<IEnumerable<Reward>> rewards = list => { foreach (var r in list) reward(r); };

            foreach (var item in data.currencyItemDataDictionary.Values)
            {
                // An empty Extra is allowed; otherwise it must name another currency row.
                Assert.True(string.IsNullOrEmpty(item.Extra) || data.currencyItemDataDictionary.ContainsKey(item.Extra));
                text(item.Name);
            }
            foreach (var item in data.characterItemDataDictionary.Values)
            {
                Assert.True(string.IsNullOrEmpty(item.AdItemID) || data.advertisementItemDictionary.ContainsKey(item.AdItemID));
                text(item.Name);
            }
            foreach (var item in data.packageItemDataDictionary.Values)
            {
                rewards(item.Data);
            }
            foreach (var card in data.cardItemDataDictionary.Values)
            {
                // The card's unlock item must be a fragment row; the card id labels the failure.
                Assert.True(data.fragmentItemDataDictionary.ContainsKey(card.UnlockCardInfo.ItemID), card.ItemID);
                text(card.Name);
            }
            foreach (var story in data.storyItemDataDictionary.Values)
            {
                Assert.True(data.cardItemDataDictionary.ContainsKey(story.CardID));
                // The indexer throws KeyNotFoundException when DescriptionID is absent, so a
                // broken description reference also fails the test.
                text(data.storyDescItemDataDictionary[story.DescriptionID].Description);
            }

            foreach (var pair in data.shopItemDataDictionary)
            {
                var shop = pair.Value;
                Assert.True(Find(data, shop.ItemRef.ItemType, shop.ItemRef.ItemID), "shop " + pair.Key);
                // Items priced in CNY need a product entry; other currencies skip that check.
                Assert.True(shop.Currency != CurrencyType.CNY || data.productDataDictionary.ContainsKey(shop.ProductID), "shop " + pair.Key);
                Assert.True(shop.Category != ItemType.AdHint || data.adsPowerUpDataDictionary.ContainsKey(shop.AdsPowerUpID));
            }
            foreach (var id in new[] { 12, 13, 21, 22 })
            {
                Assert.True(data.shopItemDataDictionary.ContainsKey(id), "shop " + id);
            }
            foreach (var product in data.productDataDictionary.Values)
            {
                var target = product.itemRef;
                // The product's category selects the table: ShopItem and LevelChapter have their
                // own tables, and any other category is looked up in SubscriptionItemRefDic.
                Assert.True(target.category == ProductDataRef.Category.ShopItem ? data.shopItemDataDictionary.ContainsKey(target.itemID)
                    : target.category == ProductDataRef.Category.LevelChapter ? data.levelChapterDataDictionary.ContainsKey(target.itemID)
                    : data.SubscriptionItemRefDic.ContainsKey(target.itemID), product.productID);
            }
            foreach (var item in data.SubscriptionItemDic.Values)
            {
                Assert.True(data.productDataDictionary.ContainsKey(item.ProductID));
                rewards(item.RewardList);
            }

            // Level 1 must exist, because the save template checked at the end reads
            // LevelStates[1].
            Assert.Contains(1, data.levelDataDictionary.Keys);
            foreach (var level in data.levelDataDictionary.Values)
            {
                // A level whose PageID is missing fails here with KeyNotFoundException, before any
                // of the asserts below run.
                var page = data.levelPageDataDictionary[level.PageID];
                Assert.Equal(page.ChapterID, level.ChapterID);
                // InRange is inclusive at both ends, so with a page range of 1 to 10, level 10
                // passes and level 11 fails.
                Assert.InRange(level.LevelID, page.LevelRange.MinValue, page.LevelRange.MaxValue);
                Assert.True(level.TaskType == KPIType.None || data.kpiConfigDictionary.ContainsKey(level.TaskType));
                // Each level's map must exist on disk as LevelConfig/<AssetName>.json under
                // EngineHost.ResourcesPath.
                Assert.True(File.Exists(Path.Combine(EngineHost.ResourcesPath, "LevelConfig", level.AssetName + ".json")), level.AssetName);
                // A level that names a card must list it on its page and set some CardSlotFlag
                // other than None.
                Assert.True(string.IsNullOrEmpty(level.CardAssetName)
                    || (page.CardList.Contains(level.CardAssetName) && level.CardSlotFlag != CardSlotItem.None), "level " + level.LevelID);
                text(level.TaskTypeDescription);
                rewards(level.FirstStarRewards.Concat(level.SecondStarRewards).Concat(level.ThirdStarRewards));
            }
            foreach (var page in data.levelPageDataDictionary.Values)
            {
                var chapter = data.levelChapterDataDictionary[page.ChapterID];
                Assert.InRange(page.PageID, chapter.PageRange.MinValue, chapter.PageRange.MaxValue);
                Assert.True(page.CardList.All(data.cardItemDataDictionary.ContainsKey) && page.StoryList.All(data.storyItemDataDictionary.ContainsKey));
                Assert.True(data.scriptItemDictionary.ContainsKey(page.StageID));
                // Enumerable.Range takes a start and a count, so with MinValue 6 and RangeSize() 5
                // the page needs levels 6 to 10 with no gaps.
                Assert.True(Enumerable.Range(page.LevelRange.MinValue, page.LevelRange.RangeSize()).All(data.levelDataDictionary.ContainsKey));
                text(page.PageName);
                reward(page.CompleteReward);
            }
            Assert.True(data.rewardFactorGachabox.TotalWeight > 0);

            foreach (var ad in data.advertisementItemDictionary.Values)
            {
                Assert.Equal(ad.Category.ToString(), ad.ItemID);
                // The fill rates of an ad's items must add up to exactly 100.
                Assert.Equal(100, ad.AdItems.Sum(a => a.FillRate));
                // Only the first reward of each ad is resolved.
                reward(ad.RewardItems[0]);
            }
            foreach (var category in new[] { AdCategory.FreeDiamond, AdCategory.ClearLevelSuccess, AdCategory.UnlockLevelNode,
                AdCategory.DoubleDailyReward, AdCategory.DoubleDailyLevelReward, AdCategory.RefreshDailyMission, AdCategory.RewardShopItem })
            {
                Assert.True(data.advertisementItemCategoryDictionary.ContainsKey(category), category.ToString());
            }

            // The mission types of all four mission tables are combined so that one check covers
            // every KPI they use.
            var missionKpis = data.dailyMissionDataDictionary.Values.Select(m => m.Type)
                .Concat(data.activityMissionDataDictionary.Values.Select(m => m.Type))
                .Concat(data.endlessMissionDataDictionary.Values.Select(m => m.Type))
                .Concat(data.achievementDataDictionary.Values.Select(m => m.Type));
            Assert.True(missionKpis.All(data.kpiConfigDictionary.ContainsKey));
            Assert.True(data.kpiConfigDictionary.Values.All(k => k.Category == KPICategory.Common));
            // The config table must hold exactly one entry fewer than the number of values
            // Enum.GetValues reports for KPIType.
            Assert.Equal(Enum.GetValues(typeof(KPIType)).Length - 1, data.kpiConfigDictionary.Count);
            rewards(data.dailyMissionDataDictionary.Values.SelectMany(m => m.Rewards)
                .Concat(data.activityMissionDataDictionary.Values.SelectMany(m => m.Rewards))
                .Concat(data.endlessMissionDataDictionary.Values.SelectMany(m => m.Rewards))
                .Concat(data.DailyRewardItemDic.Values.SelectMany(d => d.Rewards))
                .Concat(data.monthCardData.InitRewards).Concat(data.monthCardData.Rewards)
                .Concat(data.FreeRewardItemData.RewardList).Concat(data.dailyLevelRewardData.Rewards)
                .Concat(data.randomEntryDic.Values.Select(e => e.RewardItem))
                .Concat(data.FacebookRewardList.Select(f => f.RewardItem))
                .Concat(new[] { data.FacebookFriendItem.RewardItem, data.FacebookFriendItem.ShareRewardItem, data.endlessChapterData.Reward }));
            // Dictionary keys are unique, so with n entries this forces the key set to be exactly
            // 1..n; for 7 entries that is days 1 to 7.
            Assert.True(Enumerable.Range(1, data.DailyRewardItemDic.Count).All(data.DailyRewardItemDic.ContainsKey));

            var endless = data.endlessChapterData;
            Assert.True(data.levelDataDictionary.ContainsKey(endless.UnlockCondition));
            Assert.True(endless.LevelIDs.All(data.endlessLevelDataDictionary.ContainsKey));
            foreach (var level in data.endlessLevelDataDictionary.Values)
            {
                Assert.True(level.CardList.All(data.cardItemDataDictionary.ContainsKey));
                // Each mission config id of an endless level is resolved with the indexer, which
                // throws if the id is absent, and every mission it lists must exist.
                Assert.True(level.Missions.SelectMany(m => data.endlessMissionConfigDictionary[m].Missions)
                    .All(data.endlessMissionDataDictionary.ContainsKey));
            }
            foreach (var mission in data.endlessMissionDataDictionary.Values)
            {
                // This is the reverse link: each endless mission's config id must appear in its
                // own level's list.
                Assert.Contains(mission.MissionConfigID, data.endlessLevelDataDictionary[mission.EndlessLevelID].Missions);
            }
            Assert.True(data.endlessLevelConfigData.SelectMany(c => c.EasyLevelIDs.Concat(c.NormalLevelIDs).Concat(c.HardLevelIDs))
                .All(data.levelDataDictionary.ContainsKey));

            foreach (var box in data.gachaboxDictionary.Values)
            {
                Assert.NotNull(box.Config);
                Assert.True(box.TotalWeight > 0 && box.EntryList.All(e => Find(data, e.ItemType, e.ItemID)));
            }
            foreach (var daily in data.dailyLevelDic.Values)
            {
                Assert.NotEmpty(daily.levelIds);
                Assert.True(daily.levelIds.All(id => data.levelDataDictionary.ContainsKey(id) && data.dailyLevelDescDic.ContainsKey(id)));
            }

            // The template that a new player's save starts from; its defaults must point at real
            // data rows.
            var save = DataManager.Instance.Load<NewUserData>("Local/NewUserData");
            Assert.Equal("1.0.3", save.version.saveVersion);
            Assert.True(data.characterItemDataDictionary.ContainsKey(save.player.SelectedCharacter));
            Assert.True(data.levelPageDataDictionary.Keys.All(save.state.LevelPageStates.ContainsKey));
            Assert.True(data.endlessLevelDataDictionary.Keys.All(save.state.EndlessLevelStates.ContainsKey));
            Assert.True(save.state.LevelChapterStates.ContainsKey(endless.ChapterID));
            Assert.Equal(LevelUnlockState.Unlock, save.state.LevelStates[1].UnlockState);
            // Every card that a level can award must already have an entry in the starting
            // inventory.
            Assert.True(data.levelDataDictionary.Values.Where(l => !string.IsNullOrEmpty(l.CardAssetName))
                .All(l => save.inventory.CardItems.ContainsKey(l.CardAssetName)));
        }

        /// <summary>
        /// Resolves an item reference by its type; types with no branch here, such as Wallet-style
        /// or unknown types, produce null and so return false.
        /// </summary>
        static bool Find(GameDataSet data, ItemType type, string id)
        {
            IItemData row = type == ItemType.Currency ? Get(data.currencyItemDataDictionary, id)
                : type == ItemType.Character ? Get(data.characterItemDataDictionary, id)
                : type == ItemType.Pet ? Get(data.petItemDataDic, id)
                : type == ItemType.Package ? Get(data.packageItemDataDictionary, id)
                : type == ItemType.Hint ? Get(data.hintItemDictionary, id)
                : type == ItemType.CardItem ? Get(data.cardItemDataDictionary, id)
                : type == ItemType.Fragment ? Get(data.fragmentItemDataDictionary, id)
                : type == ItemType.SpecialItem ? Get(data.specialItemDataDictionary, id) : null;
            // The item code skips rows whose ItemType differs from their table's.
            return row != null && row.ItemType == type;
        }

        /// <summary>
        /// Returns null for an absent id instead of throwing, so Find can test the result; the
        /// class constraint is what allows that null.
        /// </summary>
        static IItemData Get<T>(Dictionary<string, T> table, string id) where T : class, IItemData
        {
            T row;
            return table.TryGetValue(id, out row) ? row : null;
        }
    }
}
