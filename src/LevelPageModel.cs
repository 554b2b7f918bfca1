/*
 * Bindable model of one level page, combining static LevelPageData with a LevelPageState set later
 * through SetStateMsg. The constructor collects the page's LevelNodeInfo objects from
 * GameStateManager.LevelNodeDic over the page's level range, so those nodes must be registered
 * before a page is built, and it fixes the star total at three times the range's RangeSize().
 * Star, reward, card and story properties read the state, so they need SetStateMsg first, since no
 * placeholder state is made. SelectedNodeItem and FxPlayNodeItem fall back to the latest unlocked
 * node when nothing is selected, and FxPlayNodeItem also records the unlocked count between reads.
 */
using System.Collections.Generic;

using UnityEngine;

using Gravity.DataBinding;
using Gravity.DOB;

public class LevelPageModel : BindableObject, IStoryPage, ICatalogItem
{
    //Nested instance
    private LevelPageData                       nestLevelPageData               = null;
    /// <summary>
    /// Stays null until SetStateMsg, so state-reading properties throw if read before it.
    /// </summary>
    private LevelPageState                      nestState                       = null;

    //Private Variables
    private bool                                isPlayUnlockFx                  = false;

    /// <summary>
    /// Levels in the range that are missing from LevelNodeDic are skipped, so this list can be
    /// shorter than the range.
    /// </summary>
    private List<LevelNodeInfo>                 levelNodeItems                  = null;

    // total play star amount in this page
    private int                                 totalStarAmount                 = 0;

    // selected node item
    private LevelNodeInfo                       selectedNodeItem                = null;

    /// <summary>
    /// UnlockedLevels seen on the previous FxPlayNodeItem read; starting at 0, the first read with
    /// any unlocked level counts as new.
    /// </summary>
    private int                                 lastNewestLevelID               = 0;

    //Publish Properties
    public List<LevelNodeInfo>                  LevelNodeItems
    {
        get
        {
            return levelNodeItems;
        }
    }

    public LevelPageState                       NestState
    {
        get
        {
            return nestState;
        }
    }

    public LevelPageData                        NestLevelPageData
    {
        get
        {
            return nestLevelPageData;
        }
    }

    public int                                  PageID
    {
        get
        {
            return nestLevelPageData.PageID;
        }
    }

    public int                                  PageNumber
    {
        get
        {
            return nestLevelPageData.PageID;
        }
    }

    public IntRange                             LevelRange
    {
        get
        {
            return nestLevelPageData.LevelRange;
        }
    }

    public List<string>                         CardList
    {
        get
        {
            return nestLevelPageData.CardList;
        }
    }

    public List<string>                         StoryList
    {
        get
        {
            return nestLevelPageData.StoryList;
        }
    }

    public string                               UnlockCurrency
    {
        get
        {
            return PlayerCharacter.ConvertMoneyTypeToIconName(nestLevelPageData.UnlockPayment.Currency);
        }
    }

    public int                                  UnlockPrice
    {
        get
        {
            return nestLevelPageData.UnlockPayment.Price;
        }
    }

    public bool                                 IsUnlock
    {
        get
        {
            // Any state other than Lock counts as unlocked, including the RemoveAdUnlock states.
            return nestState.UnlockState != PageUnlockState.Lock;
        }
    }
    public string                               UnlockDescription
    {
        get
        {
            return Localization.Instance.Get(nestLevelPageData.UnlockDescription);
        }
    }

    public string                               StageID
    {
        get {
            return nestLevelPageData.StageID;
        }
    }

    public string                               CollectStarDesc
    {
        get
        {
            // With 7 stars earned and a total of 9, this gives 7/9.
            return string.Format("{0}/{1}", nestState.LevelPageStarNumber, totalStarAmount);
        }
    }

    public string                               CollectStarColorDesc
    {
        get
        {
            string ableKey = "CollectStarColor_Desc";
            string disableKey = "MainMenu_Progress";
            string shineStar = "ICON_shoujiwu1";

            // Below the total it uses the MainMenu_Progress format and at or above it the
            // CollectStarColor_Desc format; both receive the icon name, earned stars and total as
            // arguments 0, 1 and 2.
            if (nestState.LevelPageStarNumber < totalStarAmount)
            {
                string processFormat = Localization.Instance.Get(disableKey);

                return string.Format(processFormat,
                    shineStar,
                    nestState.LevelPageStarNumber,
                    totalStarAmount);
            }
            else
            {
                string processFormat = Localization.Instance.Get(ableKey);
                return string.Format(processFormat,
                    shineStar,
                    nestState.LevelPageStarNumber,
                    totalStarAmount);
            }
        }
    }

    public bool                                 IsFullStar
    {
        get
        {
            // Uses >= so stars beyond the total still count as full, and a page whose total is 0
            // is full at once.
            return nestState.LevelPageStarNumber >= totalStarAmount;
        }
    }

    public bool                                 IsShowReward
    {
        get
        {
            return !nestState.ClaimFlag;
        }
    }

    public bool                                 IsShake
    {
        get
        {
            // Only an unclaimed page with all stars shakes; claiming stops the shake even though
            // the stars stay full.
            return !nestState.ClaimFlag && IsFullStar;
        }
    }

    public string                               CliamRewardIcon
    {
        get
        {
            return nestLevelPageData.CompleteRewardIcon;
        }
    }

    public string                               RewardAmount
    {
        get
        {
            // No reward gives an empty string, a Currency reward gives an inline icon plus amount,
            // and every other item type gives an empty string.
            if (nestLevelPageData.CompleteReward == null)
            {
                return string.Empty;
            }

            if (nestLevelPageData.CompleteReward.ItemType == ItemType.Currency)
            {
                return string.Format("<color=\"#00000000\"><quad name={0} size=40 /></color>x{1}",
                    "ICON_mengsuipian", nestLevelPageData.CompleteReward.Amount);
            }

            return string.Empty;
        }
    }

    public string                               FullPageName
    {
        get
        {
            GameStateManager manager = GameStateManager.Instance;
            // The sequence is measured from the selected chapter's first page: PageID 12 with a
            // chapter range starting at 10 gives 3, shown as ChapterID-3 followed by the page
            // name.
            int pageSequence = nestLevelPageData.PageID - manager.SelectedChapterItem.PageRange.MinValue + 1;
            return string.Format("{0}-{1} {2}", nestLevelPageData.ChapterID, pageSequence, PageName);
        }
    }

    public string                               PageName
    {
        get
        {
            string key = nestLevelPageData.PageName;
            string result = Localization.Instance.Get(key);
            return result;
        }
    }

    public string                               PageDesc
    {
        get
        {
            string key = nestLevelPageData.PageDesc;
            string result = Localization.Instance.Get(key);
            return result;
        }
    }

    public bool IsPlayUnlockFx
    {
        get { return isPlayUnlockFx; }
        set
        {
            SetProperty(ref isPlayUnlockFx, value, "IsPlayUnlockFx");
        }
    }

    public bool CanOpenStoryPanel
    {
        get
        {
            // Compares enum values, so any flag value at or above SlotA qualifies.
            return nestState.CardSlotFlag != CardSlotItem.None && nestState.CardSlotFlag >= CardSlotItem.SlotA;
        }
    }

    public LevelNodeInfo SelectedNodeItem
    {
        get
        {
            if (null == selectedNodeItem)
            {
                // Falls back to the newest unlocked node: 0 unlocked gives index 0, and 5 unlocked
                // with 3 nodes clamps to index 2; the list needs at least one node.
                int index = Mathf.Clamp(nestState.UnlockedLevels - 1, 0, levelNodeItems.Count - 1);
                return levelNodeItems[index];
            }

            return selectedNodeItem;
        }

        set
        {
            // Assigning null brings back the unlocked-level fallback in the getter.
            SetProperty(ref selectedNodeItem, value, "SelectedNodeItem");
        }
    }

    public LevelNodeInfo FxPlayNodeItem
    {
        get
        {
            bool isHasNew = false;

            // Each read overwrites lastNewestLevelID, so isHasNew is true only on the first read
            // after UnlockedLevels grows; a second read straight after sees false.
            if (lastNewestLevelID < NestState.UnlockedLevels)
            {
                isHasNew = true;
            }

            lastNewestLevelID = NestState.UnlockedLevels;

            if (null == selectedNodeItem)
            {
                // Same fallback as SelectedNodeItem, reached after lastNewestLevelID has already
                // been updated.
                int index = Mathf.Clamp(nestState.UnlockedLevels - 1, 0, levelNodeItems.Count - 1);
                return levelNodeItems[index];
            }

            //Next Level
            int nextLevelID = selectedNodeItem.LevelID + 1;

            // The selection stays put when the next level does not exist or lies on another page.
            if (!GameStateManager.Instance.LevelNodeDic.ContainsKey(nextLevelID))
            {
                return selectedNodeItem;
            }

            LevelNodeInfo nextLevel = GameStateManager.Instance.LevelNodeDic[nextLevelID];
            if (nextLevel.PageID != selectedNodeItem.PageID)
            {
                return selectedNodeItem;
            }

            // Moves to the next level only if it is unlocked, has no last star result and the
            // unlock is new, and clears the latest-level effect on the old selection.
            if (nextLevel.NestLevelStateMsg.UnlockState == LevelUnlockState.Unlock &&
                nextLevel.NestLevelStateMsg.LastStarLevel == 0 && isHasNew)
            {
                selectedNodeItem.PlayLatestLevelFx = false;
                return nextLevel;
            }
            else
            {
                return selectedNodeItem;
            }
        }
    }

    public CardSlotItem CardSlotFlag
    {
        get
        {
            return nestState.CardSlotFlag;
        }
    }

    public CardSlotItem PlayFlag
    {
        get
        {
            return nestState.PlayFlag;
        }
    }

    public ICommand SkipPageCommand
    {
        get { return skipPageCommand; }
        set
        {
            this.SetProperty(ref skipPageCommand, value, "SkipPageCommand");
        }
    }
    ICommand skipPageCommand;

    public ICommand ClaimRewardCommand
    {
        get { return claimRewardCommand; }
        set
        {
            this.SetProperty(ref claimRewardCommand, value, "ClaimRewardCommand");
        }
    }
    ICommand claimRewardCommand;
    //Constructor
    public LevelPageModel(LevelPageData levelPageData)
    {
        nestLevelPageData = levelPageData;
        levelNodeItems = new List<LevelNodeInfo>();
        var gameStateManager = GameStateManager.Instance;
        LevelNodeInfo levelNode = null;

        // Fixed at construction, so CollectStarDesc, CollectStarColorDesc and IsFullStar compare
        // against this count.
        totalStarAmount = nestLevelPageData.LevelRange.RangeSize() * 3;

        // Walks the range inclusively from MinValue to MaxValue.
        for (int levelID = nestLevelPageData.LevelRange.MinValue; levelID <= nestLevelPageData.LevelRange.MaxValue; ++levelID)
        {
            if (gameStateManager.LevelNodeDic.TryGetValue(levelID, out levelNode))
            {
                levelNodeItems.Add(levelNode);
            }
        }
    }

    //Methods
    public void UpdateCompleteRewardState()
    {
        // IsShowReward and IsShake are computed with no setter behind them, so this call is what
        // refreshes them after the claim flag or star count changes.
        NotifyPropertyChanged("IsShowReward");
        NotifyPropertyChanged("IsShake");
    }

    public void OnLocalize()
    {
        NotifyPropertyChanged("PageName");
        NotifyPropertyChanged("PageDesc");
    }

    public void SetStateMsg(LevelPageState state)
    {
        // No null check and no subscription, so computed properties refresh only through explicit
        // notifications such as UpdateCompleteRewardState.
        nestState = state;
    }

    public bool CheckStoryFinishState(StoryItemModel story)
    {
        bool has = (nestState.CardSlotFlag & story.NestStoryItemData.CardSlot) != 0;

        // A story is finished when its slot bit is both collected and played;
        // CheckIsStoryFirstPlay is the collected but not yet played case.
        return has && (nestState.PlayFlag & story.NestStoryItemData.CardSlot) != 0;
    }

    public bool CheckIsStoryFirstPlay(StoryItemModel strory)
    {
        bool has = (nestState.CardSlotFlag & strory.NestStoryItemData.CardSlot) != 0;

        // For a collected but unplayed slot this returns true while CheckStoryFinishState returns
        // false.
        return has && (nestState.PlayFlag & strory.NestStoryItemData.CardSlot) == 0;
    }
}
