/*
 * Declares configuration records for levels, book pages, endless mode, missions, achievements, VIP
 * tiers, mail templates, social rewards, leaderboards and ladder tournaments, with a DisplayName
 * label on most fields. Apart from one read-only property on LeaderboardData, the record classes
 * hold only fields. GachaboxTemplate is the one class with real logic. Its constructor turns each
 * entry's Weight into a running total stored on that entry, and DrawEntryItem later walks the
 * entries in list order to find the first whose running total exceeds a number supplied by the
 * caller. RewardFactorGachabox binds that pool to RewardFactorEntry rows, each holding an item ID
 * and a multiplier.
 */
using System;
using Gravity.ExcelSerializer;
using System.Collections.Generic;
using Gravity;
using Object = UnityEngine.Object;
using UnityEngine;

namespace Gravity.DOB {

    //书籍配置
    public class LevelPageData {
        [DisplayName("书页ID")]
        public int PageID;

        [DisplayName("章节ID")]
        public int ChapterID;

        [DisplayName("书页名称")]
        public string PageName;

        [DisplayName("书页描述")]
        public string PageDesc;

        [DisplayName("卡牌")]
        public List<string> CardList;

        [DisplayName("故事")]
        public List<string> StoryList;

        [DisplayName("舞台剧配置ID")]
        public string StageID;

        [DisplayName("关卡区间")]
        public IntRange LevelRange;

        [DisplayName("解锁需要的页数ID")]
        public int ConditionPageID;

        [DisplayName("解锁需要的星数")]
        public int UnlockStarNumber;

        [DisplayName("解锁花费")]
        public Payment UnlockPayment;

        [DisplayName("解锁描述")]
        public string UnlockDescription;

        [DisplayName("章节奖励Icon")]
        public string CompleteRewardIcon;
        
        [DisplayName("章节奖励")]
        public Reward CompleteReward;
    }
    
    //关卡配置
    public class LevelData
    {
        [DisplayName("关卡ID")]
        public int LevelID;

        [DisplayName("章节ID")]
        public int ChapterID;

        [DisplayName("页数ID")]
        public int PageID;

        [DisplayName("关卡名")]
        public int LevelName;

        [DisplayName("场景资源")]
        public string SceneAssetName;

        [DisplayName("资源")]
        public string AssetName;

        [DisplayName("关卡分类")]
        public LevelCategory LevelCategory;

        [DisplayName("解锁类型")]
        public UnlockType UnlockType;

        [DisplayName("卡牌ID")]
        public string CardAssetName;

        [DisplayName("卡牌位置")]
        public CardSlotItem CardSlotFlag;

        [DisplayName("收集物最大数量")]
        public int MaxCollectionAmount;

        [DisplayName("KPI任务类型")]
        public KPIType TaskType;

        [DisplayName("KPI任务Icon")]
        public string TaskTypeIconName;

        [DisplayName("KPI任务描述")]
        public string TaskTypeDescription;

        [DisplayName("最佳步数")]
        public int BestStepTarget;

        [DisplayName("一星目标")]
        public int FirstStarTarget;

        [DisplayName("二星目标")]
        public int SecondStarTarget;

        [DisplayName("三星目标")]
        public int ThirdStarTarget;

        [DisplayName("一星奖励")]
        public List<Reward> FirstStarRewards;

        [DisplayName("二星奖励")]
        public List<Reward> SecondStarRewards;

        [DisplayName("三星奖励")]
        public List<Reward> ThirdStarRewards;
    }
    
    public class LevelPickUp {
        public ItemType ItemType;
        public string ItemID;
        public int Amount;
    }

    /// <summary>
    /// Weight comes from BaseGachaboxEntry, so a RewardFactorGachabox built from these rows draws
    /// by that weight and hands back the whole entry, with ItemID and RewardFactor together.
    /// </summary>
    public class RewardFactorEntry : BaseGachaboxEntry {
        public string ItemID;
        [DisplayName("倍率")]
        public int RewardFactor;
    }

    /// <summary>
    /// Adds nothing to the template beyond fixing its entry type, so the constructor's
    /// running-total pass and the drawing rules apply unchanged.
    /// </summary>
    public class RewardFactorGachabox : GachaboxTemplate<RewardFactorEntry> {
        public RewardFactorGachabox(List<RewardFactorEntry> entryList) : base(entryList) {
        }
    }
    
    public class BaseGachaboxEntry {
        [DisplayName("概率")]
        public int Weight;

        /// <summary>
        /// Not filled from the row itself. The pool constructor overwrites it with the sum of
        /// Weight up to and including this entry, and DrawEntryItem compares against it, so the
        /// value means something only after a pool has been built over this entry.
        /// </summary>
        internal int NormalWeight;
    }

    //抽卡概率池
    public class GachaboxTemplate<T> where T : BaseGachaboxEntry
    {
        /// <summary>
        /// Keeps a reference to the caller's list, not a copy. Entries appended afterwards get no
        /// running total and are not counted in TotalWeight.
        /// </summary>
        private List<T> entryList;

        /// <summary>
        /// Sum of every Weight seen at construction; it stays 0 for an empty list.
        /// </summary>
        private int totalWeight;

        /// <summary>
        /// A single pass in list order builds the cumulative table. For example, weights 10, 30 and
        /// 60 give NormalWeight values of 10, 40 and 100, and a TotalWeight of 100. With a null
        /// list, the field is assigned first and then the foreach throws NullReferenceException.
        /// </summary>
        public GachaboxTemplate(List<T> entryList)
        {
            this.entryList = entryList;
            totalWeight = 0;

            foreach (var entry in entryList)
            {
                totalWeight += entry.Weight;
                // Writes into the shared entry object. Building a second pool over the same
                // entries, in another order or as a subset, replaces the totals the first pool
                // relies on.
                entry.NormalWeight = totalWeight;
            }
        }

        /// <summary>
        /// Any number below this value makes DrawEntryItem return an entry, because the last
        /// entry's running total equals it.
        /// </summary>
        public int TotalWeight
        {
            get
            {
                return totalWeight;
            }
        }

        /// <summary>
        /// Returns the first entry, in list order, whose running total is strictly greater than
        /// frequence. With totals 10, 40 and 100, the values 0 to 9 pick the first entry, 35 picks
        /// the second, and 40 to 99 pick the third. A value of 100 or more returns null, as does
        /// any value on an empty pool, and negative values pick the first entry. The scan is linear
        /// in the number of entries.
        /// </summary>
        public T DrawEntryItem(int frequence)
        {
            foreach (var entry in entryList)
            {
                // The strict comparison gives each entry the half-open span from the previous
                // total up to its own. An entry with weight 0 has an empty span, so it is never
                // returned for any frequence of 0 or more.
                if (frequence < entry.NormalWeight)
                {
                    return entry;
                }
            }

            return null;
        }
    }

    public class EndlessLevelData
    {
        public string ItemID;

        [DisplayName("关卡名")]
        public string LevelName;

        [DisplayName("关卡描述")]
        public string LevelDesc;

        [DisplayName("难度描述")]
        public string DifficultyDesc;

        [DisplayName("关卡难度")]
        public EndlessDifficulty Difficulty;

        [DisplayName("关卡任务")]
        public List<string> Missions;

        [DisplayName("卡牌")]
        public List<string> CardList;

        [DisplayName("故事")]
        public List<string> StoryList;

        [DisplayName("舞台剧配置ID")]
        public string StageID;
        
        public int MaxChallengeCount;

        public int PageID;
    }
    
    public class EndlessMissonConfigData
    {
        public string ItemID;

        public List<int> Missions;
    }

    public class EndlessMissionData
    {
        [DisplayName("任务ID")]
        public int MissionID;

        public string IconName;

        [DisplayName("任务描述")]
        public string Description;

        [DisplayName("KPI类型")]
        public KPIType Type;

        [DisplayName("目标数值")]
        public int TargetValue;

        [DisplayName("奖励列表")]
        public List<Reward> Rewards;       

        public string EndlessLevelID;

        public string MissionConfigID;
    }

    public class EndlessChapterData
    {
        [DisplayName("章节ID")]
        public int ChapterID;

        [DisplayName("章节名称")]
        public string ChapterName;

        [DisplayName("游戏模式")]
        public string GameModeName;

        [DisplayName("解锁需要的星级数")]
        public int UnlockStarNumber;

        [DisplayName("封面资源")]
        public string MaterialName;

        [DisplayName("背景资源")]
        public string BGIconName;

        [DisplayName("页数区间")]
        public IntRange PageRange;

        [DisplayName("特效颜色Key")]
        public string FxColorKey;

        [DisplayName("解锁描述")]
        public string LockDescription;

        [DisplayName("书本简介")]
        public string Introduction;

        [DisplayName("名言")]
        public string WellKnownRemark;

        [DisplayName("出处")]
        public string RemarkBookName;

        [DisplayName("关卡")]
        public List<string> LevelIDs;

        [DisplayName("无尽模式解锁关卡")]
        public int UnlockCondition;

        [DisplayName("结算奖励")]
        public Reward Reward;
    }

    public class EndlessLevelConfigData
    {
        public List<int> EasyLevelIDs;

        public List<int> NormalLevelIDs;

        public List<int> HardLevelIDs;
    }

    public class AchievementMissionData
    {
        [DisplayName("任务ID")]
        public int MissionID;

        [DisplayName("任务名字")]
        public string AchievmentName;

        [DisplayName("任务描述")]
        public string Description;

        public int MaxLevel;

        [DisplayName("KPI类型")]
        public KPIType Type;

        [DisplayName("任务初始值")]
        public int InitialValue;

        /// <summary>
        /// Targets are a list of long values, wider than the int InitialValue. MaxLevel, just
        /// above, carries no DisplayName, unlike its neighbours.
        /// </summary>
        [DisplayName("目标数值")]
        public ListDataColumn<long> TargetValues;

        [DisplayName("奖励列表")]
        public List<string> RewardIDList;

        public string GotoWayItemID;
    }

    public class AchievementRewardData
    {
        public string ItemID;

        public Reward RewardData;
    }

    public class VipData {

        [DisplayName("VIP等级")]
        public int VipLevel;

        /// <summary>
        /// This attribute applies to VipIcon, the next field, despite the blank line; VipTitle
        /// carries no DisplayName.
        /// </summary>
        [DisplayName("Icon")]

        public string VipIcon;
        public string VipTitle;

        [DisplayName("描述")]
        public string Description;

        [DisplayName("KPI类型")]
        public KPIType Type;

        [DisplayName("目标数值")]
        public int TargetValue;

        [DisplayName("福利包商店ID")]
        public int ShopPackageID;

        [DisplayName("永久特权礼包ID")]
        public string ForeverPackageID;

        [DisplayName("每日奖励列表")]
        public List<Reward> DailyRewards;
    }

    public class StarMissionData
    {
        [DisplayName("任务ID")]
        public int MissionID;

        [DisplayName("KPI类型")]
        public KPIType Type;

        [DisplayName("目标数值")]
        public int TargetValue;

        [DisplayName("奖励列表")]
        public List<Reward> Rewards;
    }

    public class StorylineMissionData
    {
        [DisplayName("任务ID")]
        public int MissionID;

        [DisplayName("KPI类型")]
        public KPIType Type;

        [DisplayName("目标数值")]
        public int TargetValue;

        [DisplayName("任务初始值")]
        public int InitialValue;

        [DisplayName("描述")]
        public string Description;

        public string PanelName;

        public OpenPageType PageName;

        [DisplayName("获得经验值")]
        public int ExperienceValue;

        [DisplayName("奖励列表")]
        public List<Reward> Rewards;

    }

    public class MailTemplateData
    {
        [DisplayName("模板ID")]
        public string TemplateID;

        [DisplayName("类型")]
        public MailType Type;

        [DisplayName("正文类型")]
        public MailContentType ContentType;

        [DisplayName("失效类型")]
        public MailExpireType ExpireType;

        /// <summary>
        /// A relative duration and an absolute date are both stored on every template, and this
        /// class ties neither of them to ExpireType.
        /// </summary>
        [DisplayName("失效时间")]
        public TimeSpan ExpireTimeSpan;

        [DisplayName("失效日期")]
        public DateTime ExpireDateTime;

        [DisplayName("标题")]
        public string Title;

        [DisplayName("正文")]
        public string Content;

        [DisplayName("奖励列表")]
        public List<Reward> Rewards;
    }

    public class AchievementData
    {
        public string ID;

        [DisplayName("KPI类型")]
        public KPIType Type;

        [DisplayName("目标数值")]
        public int TargetValue;

        [DisplayName("IOS成就ID")]
        public string IOSAchievementID;

        [DisplayName("GP成就ID")]
        public string GPAchievementID;
    }

    /// <summary>
    /// 消息社区，Facebook社区相关内容
    /// </summary>
    public class FacebookReward
    {
        public string itemID;

        public Reward RewardItem;
    }

    public class FacebookFriendData {
        public string ItemID;

        [DisplayName("邀请好友等待时间")]
        public TimeSpan InviteTimeSpan;

        [DisplayName("邀请好友奖励")]
        public Reward RewardItem;

        [DisplayName("分享Title")]
        public string ShareTitle;

        [DisplayName("分享描述")]
        public string ShareDesc;

        public string ShareImageUrl;

        [DisplayName("分享奖励")]
        public Reward ShareRewardItem;
    }

    public class LeaderboardData
    {
        public string ID;

        [DisplayName("排行榜类型")]
        public LeaderboardType Type;

        [DisplayName("IOS排行榜ID")]
        public string IOSLeaderboardID;

        [DisplayName("GP排行榜ID")]
        public string GPLeaderboardID;

        /// <summary>
        /// Returns only GPLeaderboardID; IOSLeaderboardID is not read here.
        /// </summary>
        internal string LeadberboardID
        {
            get
            {
                return GPLeaderboardID;
            }
        }

    }

    /// <summary>
    /// 天梯活动配置
    /// </summary>

    public class LadderRewardData
    {
        [DisplayName("奖励ID")]
        public string RewardID;

        [DisplayName("奖励列表")]
        public List<Reward> Rewards;
    }

    public class LadderMissionData
    {
        [DisplayName("任务ID")]
        public string MissionID;

        [DisplayName("任务描述")]
        public string Description;

        [DisplayName("KPI类型Icon")]
        public string TypeIconName;

        [DisplayName("KPI类型")]
        public KPIType Type;

        [DisplayName("KPI类型描述")]
        public string TypeFormatDescription;

        [DisplayName("目标数值")]
        public int TargetValue;

        [DisplayName("晋级奖励")]
        public List<Reward> Rewards;
    }

    public class LadderGroupData
    {
        [DisplayName("天梯组")]
        public LadderTournamentGroup Group;

        [DisplayName("名字")]
        public string Name;

        [DisplayName("Icon")]
        public string IconName;

        [DisplayName("任务ID")]
        public string MissionID;

        /// <summary>
        /// Stored as an ObjectDataColumn of strings rather than a List of Reward, unlike the
        /// Rewards fields on LadderRewardData and LadderMissionData.
        /// </summary>
        [DisplayName("排名奖励")]
        public ObjectDataColumn<string> RankRewardColumn;
    }
}
