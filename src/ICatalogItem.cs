using Gravity.DataBinding;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A card in the collection catalog. The reward and jump actions are exposed as commands so the UI
/// can bind to them.
/// </summary>
public interface ICatalogItem {
    /// <summary>
    /// 获得星的颜色描述
    /// </summary>
    string CollectStarColorDesc { get; }

    /// <summary>
    /// 是否已获得全部星
    /// </summary>
    bool IsFullStar { get; }

    /// <summary>
    /// 是否显示奖励
    /// </summary>
    bool IsShowReward { get; }

    /// <summary>
    /// 是否抖动
    /// </summary>
    bool IsShake { get; }

    /// <summary>
    /// 领取图标名称
    /// </summary>
    string CliamRewardIcon { get; }

    /// <summary>
    /// 奖励数量
    /// </summary>
    string RewardAmount { get; }

    /// <summary>
    /// 满星跳转关卡
    /// </summary>
    string FullPageName { get; }

    /// <summary>
    /// 是否解锁
    /// </summary>
    bool IsUnlock { get; }
    /// <summary>
    /// 领取奖励命令
    /// </summary>
    ICommand ClaimRewardCommand { get; }

    /// <summary>
    /// 跳转关卡命令
    /// </summary>
    ICommand SkipPageCommand { get; }
}
