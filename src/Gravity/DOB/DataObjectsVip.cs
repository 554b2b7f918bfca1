/*
 * Holds mission, daily level, daily reward, month card and KPI rows. Missions and month cards pair
 * a KPIType with a TargetValue and grant Reward lists. KPIConfig sets how a KPI type's value is
 * calculated and judged, its category, and which KPI type it relates to.
 */
using System;
using System.Collections.Generic;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
	public class ActivityMissionData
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

	public class DailyLevelData
	{
		[DisplayName("难度")]
		public LevelDifficulty Difficulty;
		/// <summary>
		/// Level IDs that belong to this difficulty.
		/// </summary>
		[DisplayName("关卡")]
		public List<int> levelIds;
	}

	public class DialyLevelRewardData
	{
		[DisplayName("奖励列表")]
		public List<Reward> Rewards;
	}

	public class DailyLevelItem
	{
		public int levelId;
		public string LevelName;
		public string LevelDescription;
	}

	public class DailyMissionData
	{
		[DisplayName("任务ID")]
		public int MissionID;
		[DisplayName("每日任务类型")]
		public DailyMissionType MissionType;
		public string IconName;
		[DisplayName("任务描述")]
		public string Description;
		[DisplayName("KPI类型")]
		public KPIType Type;
		[DisplayName("目标数值")]
		public int TargetValue;
		/// <summary>
		/// Activity points that this daily mission grants.
		/// </summary>
		[DisplayName("活跃度积分")]
		public int ActivityScore;
		[DisplayName("奖励列表")]
		public List<Reward> Rewards;
		public string GotoWayItemID;
	}

	public class DailyRewardData
	{
		[DisplayName("类型")]
		public DailyRewardType type;
		public int Day;
		public string Title;
		[DisplayName("描述")]
		public string Description;
		[DisplayName("奖励列表")]
		public List<Reward> Rewards;
	}

	public class MonthCardData{
		[DisplayName("描述")]
		public string Description;
		[DisplayName("KPI类型")]
		public KPIType Type;
		[DisplayName("目标数值")]
		public int TargetValue;
		/// <summary>
		/// Number of valid days for the month card.
		/// </summary>
		[DisplayName("有效天数")]
		public int Days;
		/// <summary>
		/// Granted on buying the month card, apart from the Rewards list below.
		/// </summary>
		[DisplayName("购买月卡初始奖励")]
		public List<Reward> InitRewards;
		[DisplayName("奖励列表")]
		public List<Reward> Rewards;
	}

    public class KPIConfig
	{
        [DisplayName("KPI类型")]
        public KPIType Type;
		[DisplayName("计算方法")]
		public KPIValueOperation Operation;
        [DisplayName("判定函数")]
        public KPICompleteFunction Function;
        [DisplayName("类别")]
        public KPICategory Category;
        [DisplayName("关联KPI类型")]
        public KPIType RelatedType;
        [DisplayName("注释")]
        public string Description;
    }
}
