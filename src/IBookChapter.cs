using System;
using Gravity.DOB;
using Gravity.DataBinding;

/// <summary>
/// A chapter entry in the story book, which the chapter-select UI binds to. ProgressAmount holds a
/// combined text such as "0/0" rather than a number.
/// </summary>
public interface IBookChapter  {

    /// <summary>
    /// 是否需要锁住章节
    /// </summary>
    bool IsLockChapter { get; set; }

    /// <summary>
    /// 章节解锁状态
    /// </summary>
    LevelUnlockState UnlockState {get;  }

    /// <summary>
    /// 章节解锁时触发的事件
    /// </summary>
    BoolUnityEvent UnlockEvent { get; }
    /// <summary>
    /// 背景图标
    /// </summary>
    string BGIconName { get; }

    /// <summary>
    /// 章节编号
    /// </summary>
    string ChapterIndex { get; }

    /// <summary>
    /// 章节名称
    /// </summary>
    string ChapterName { get; }

    /// <summary>
    /// 章节模式名称
    /// </summary>
    string GameModeName { get; }

    /// <summary>
    /// 完成任务数
    /// </summary>
    string Progress { get; }

    /// <summary>
    /// 完成任务数量组合  （桃心任务：0/0)
    /// </summary>
    string ProgressAmount { get; }

    /// <summary>
    /// 是否完成
    /// </summary>
    bool IsComplete { get; }

    /// <summary>
    /// 是否是敬请期待章节
    /// </summary>
    bool IsComingSoon { get; }

    /// <summary>
    /// 图鉴内容信息介绍
    /// </summary>
    string BookIntrduction { get; }

    /// <summary>
    /// 章节故事引子
    /// </summary>
    string BookRemarkName { get; }

    /// <summary>
    /// 作者图片名称
    /// </summary>
    string BookWellKnownRemark { get; }

    /// <summary>
    /// 是否已选中
    /// </summary>
    bool IsSelected { get; set; }

    /// <summary>
    /// 章节ID
    /// </summary>
    int ChapterID { get; }

    /// <summary>
    /// 材质名
    /// </summary>
    string BookMaterialName { get; }

    /// <summary>
    /// Run when the player selects this chapter. It can be replaced after construction.
    /// </summary>
    ICommand SelectedCommand { get; set; }

    /// <summary>
    /// Run when the chapter is unlocked. It can be replaced after construction.
    /// </summary>
    ICommand UnlockedCommand { get; set; }
    /// <summary>
    /// 设置选中到章节图探
    /// </summary>
    void SetSelectChapter();

    /// <summary>
    /// 设置选中到新手卡框
    /// </summary>
    void SetSelectPage();

    /// <summary>
    /// 更新该章节的解锁信息
    /// </summary>
    void UpdateChapterUnlockInfo();

    /// <summary>
    /// 检查是否有弹出-章节介绍
    /// </summary>
    bool CheckWillPopIntroduction();

    /// <summary>
    /// Reloads the material named by BookMaterialName, for example after the unlock state changes.
    /// </summary>
    void UpdateMaterial();

    /// <summary>
    /// 语言切换通知事件
    /// </summary>
    void OnLanguageChanged();
}
