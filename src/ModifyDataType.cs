using Gravity.ExcelSerializer;

/// <summary>
/// Explicit numbers let stored data keep pointing at the same modifier, so renumbering or reusing a
/// value would silently change what saved rows mean. The attribute skips enum validation during
/// spreadsheet import.
/// </summary>
[IgnoreEnumValidation]
public enum ModifyDataType
{
    /// <summary>
    /// Zero means no modifier, and it is also the default for an unset field.
    /// </summary>
    None = 0,
    /// <summary>
    /// 计分放大比例
    /// </summary>
    ScoreScale = 1,
    /// <summary>
    /// 金币计算
    /// </summary>
    GoldScale = 2,
    /// <summary>
    /// 额外时间
    /// </summary>
    ExtraGameTime = 3,
    /// <summary>
    /// 额外起始点
    /// </summary>
    ExtraStartPointTime = 4,
    /// <summary>
    /// 起始点checkpoint
    /// </summary>
    BeginRecycleCount = 5,
    /// <summary>
    /// 保护处方块
    /// </summary>
    ProtectTileBombTimes = 6,
    /// <summary>
    /// 额外降落时间
    /// </summary>
    ExtraDownTimeScale = 7,
    /// <summary>
    /// 额外爆炸时间
    /// </summary>
    ExtraTileBombTime = 8,
    /// <summary>
    /// 炸弹出现概率
    /// </summary>
    BombCreatePropobility = 9,
    /// <summary>
    /// 万能砖块出现概率
    /// </summary>
    AlmightyCreatePropobility = 10,
    /// <summary>
    /// These two sit between the tile probabilities and the destroy bonuses, and other entries are
    /// documented while these are not, so check usage before changing them.
    /// </summary>
    AccComboScore = 11,
    AccComboCoin = 12,
    /// <summary>
    /// 消除任意方块加分
    /// </summary>
    DestroyTileScore = 13,
    /// <summary>
    /// 消除任意方块加金币
    /// </summary>
    DestroyTileCoin = 14,
    /// <summary>
    /// 点击方块加分
    /// </summary>
    ClickTileScore = 15,
    /// <summary>
    /// 替换砖块创造的最小间隔
    /// </summary>
    ReplaceCreateTime = 16,
    /// <summary>
    /// 保护瓦使用最大数量
    /// </summary>
    ProtectionCreateCount = 17,
    /// <summary>
    /// New kinds must take the next free number, 28 after AccCoinDuration, rather than fill a gap.
    /// </summary>
    DangerScore = 18,
    /// <summary>
    /// 终点瓦加分比例
    /// </summary>
    GoalZoneScoreScale = 19,
    /// <summary>
    /// 通过终点瓦增加时间所换算钱的比例
    /// </summary>
    TimeMoneyScale = 20,
    /// <summary>
    /// 每一个能力加分比例
    /// </summary>
    AbilityScale = 21,
    /// <summary>
    /// 商品价格折扣
    /// </summary>
    GoodsPriceScale = 22,
    /// <summary>
    /// 使用替换能力降低替换砖块的出现几率
    /// </summary>
    SkillReplaceCreatePropobility = 23,
    /// <summary>
    /// 使用保护能力降低保护砖块的出现几率
    /// </summary>
    SkillProtectionCreatePropobility = 24,
    /// <summary>
    /// 保护砖块爆炸时，连线的加成一直存在
    /// </summary>
    ExplosionProtectAlways = 25,
    /// <summary>
    /// 加分动画变化
    /// </summary>
    AccScoreDuration = 26,
    /// <summary>
    /// 加钱动画变化
    /// </summary>
    AccCoinDuration = 27,
}
