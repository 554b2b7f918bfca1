/*
 * Models one endless-mode level as a story page and catalog entry. It combines static level data
 * with a per-player EndlessLevelState, whose CardSlotFlag and PlayFlag bitmasks record which card
 * slots are collected and which stories have been played. Card counts, story states and challenge
 * counts are read from those bitmasks on demand. The current card and mission group are found by
 * walking the level's mission configs in order against the player's endless mission records in
 * GameStateManager. SetStateMessage swaps in the server state and subscribes to it, so later field
 * changes are relayed as notifications for the bound properties.
 */
using System.Collections.Generic;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Linq;
using System;

/// <summary>
/// Endless level model
/// </summary>
public class EndlessLevelModel : Gravity.DataBinding.BindableObject,IStoryPage, ICatalogItem
{
	/// <summary>
	/// Number of card slots per level: bits 0 to 7 of CardSlotFlag are the slots, and chapter star
	/// totals multiply by this value.
	/// </summary>
	public static readonly int MaxSlotCount = 8;
    public EndlessLevelModel (EndlessLevelData data)
	{
		levelData = data;
		// A default state keeps every getter usable before SetStateMessage supplies the real one.
		state = new EndlessLevelState();
         //永续模式无奖励
        ClaimRewardCommand = new RelayCommand(DummyRewardSlelect);
    }
	public EndlessLevelData LevelData
	{
		get
		{
			return levelData;
		}
	}
	public int RecordLevel
	{
		get
		{
			return (int)state.BestPassedLevel;
		}
	}
	
	public string LevelName 
	{
		get 
		{
			return Localization.Instance.Get(levelData.LevelName);
		}
	}
	
	public string LevelDesc
	{
		get 
		{
			return Localization.Instance.Get(levelData.LevelDesc);
		}
	}

	public bool IsChallengeCountValid 
	{
		get
		{
			var payFlag = PlayerCharacter.Instance.PlayerMsg.PaymentState.PackageFlag;
			// A set UnlimitedChallenge package flag overrides the remaining count, so the level
			// stays playable even with zero attempts left.
			return (payFlag & PackageCategoryFlag.UnlimitedChallenge) != 0 || ChallengeCountInt > 0;
		}
	}
	
	public int ChallengeCountInt
	{
		get
		{
			// Remaining attempts, e.g. a maximum of 5 with 2 used gives 3.
			return levelData.MaxChallengeCount - state.ChallengeCount;
		}
	}
	public string ChallengeCout
	{
		get
		{
			var payFlag = PlayerCharacter.Instance.PlayerMsg.PaymentState.PackageFlag;
			if ((payFlag & PackageCategoryFlag.UnlimitedChallenge) != 0)
			{
                return "∞";
			}

            return (levelData.MaxChallengeCount - state.ChallengeCount).ToString();
		}
	}
	public long HighestRecord
	{
		get
		{
			return state.BestPassedLevel;
		}
	}

	public bool CanOpenStoryPanel
	{
		get
		{
			return GetCardCount() > 0;
		}
	}

	public ICommand StartEndless
	{
		get;
		private set;
	}

	#region methods
	/// <summary>
	/// Only ChallengeCout and HighestRecord are announced here; after the swap,
	/// StatePropertyChanged keeps those and IsChallengeCountValid in step with later changes.
	/// </summary>
	public void SetStateMessage(EndlessLevelState message)
	{
		state = message;
		state.PropertyChanged += StatePropertyChanged;

		NotifyPropertyChanged("ChallengeCout");
		NotifyPropertyChanged("HighestRecord");
	}

	void StatePropertyChanged(object arg1, string propertyName)
	{
		if (propertyName == "ChallengeCount")
        {
			NotifyPropertyChanged("ChallengeCout");
			NotifyPropertyChanged("IsChallengeCountValid");
        }
		else if (propertyName == "BestPassedLevel")
		{
			NotifyPropertyChanged("HighestRecord");
		}
    }
	/// <summary>
	/// Counts consecutive mission configs whose missions all exist and are Claimed, stopping at the
	/// first config with a missing or unclaimed mission. Example: config A fully claimed and config
	/// B with one mission only Completed give 1. The count is capped at the last card index, so
	/// three fully claimed configs with three cards give 2.
	/// </summary>
	int GetCurrentCardIndex()
	{
        int result = 0;
        foreach (var missionCofig in levelData.Missions)
        {
            EndlessMissonConfigData missionData = GameDataSet.Instance.GetEndlessMissionConfigData(missionCofig);
            ObservableDictionary<int, MissionMessage> missionList = GameStateManager.Instance.StateMsg.EndlessMissions;
            foreach (var missionID in missionData.Missions)
            {
                if (!missionList.ContainsKey(missionID))
                {
                    return result;
                }
                if (missionList[missionID].State != MissionState.Claimed)
                {
                    return result;
                }
            }
            result++;
        }
        if (result >= levelData.CardList.Count)
        {
            result = levelData.CardList.Count - 1;
        }
        return result;
	}
	private void DummyRewardSlelect()
    {
    }
    public bool CheckPlayerPassed()
    {
        return state.BestPassedLevel > 0;
    }
    public bool CheckCardUnlocked(string cardID)
    {
        // A card's position in CardList is its bit in CardSlotFlag, so the third card is tested
        // against 1 << 2.
        int index = levelData.CardList.IndexOf(cardID);
        //配置和卡片不一致，容错
        if (index == -1)
        {
            return false;
        }
        return ((int)(state.CardSlotFlag) & (1 << index)) != 0;
    }

    public CardItemData GetCurrentCardData()
    {
        int index = GetCurrentCardIndex();
        string cardID = levelData.CardList[index];
        return GameDataSet.Instance.GetCardItemData(cardID);
    }

	public void OnLocalize()
    {
        NotifyPropertyChanged("LevelName");
        NotifyPropertyChanged("LevelDesc");
        NotifyPropertyChanged("CollectStarColorDesc");
        NotifyPropertyChanged("FullPageName");
    }

    #endregion

    #region IStoryPage

    /// <summary>
    /// Counts set bits among the lowest MaxSlotCount bits of CardSlotFlag; a flag of binary 1011
    /// gives 3, and higher bits are ignored.
    /// </summary>
    public int GetCardCount()
    {
        int cardCount = 0;
        for (int i = 0; i < MaxSlotCount; i++)
        {
            if (((int)(state.CardSlotFlag) & (1 << i)) != 0)
            {
                cardCount++;
            }
        }
        return cardCount;
    }
    /// <summary>
    /// Walks mission configs in the same order as GetCurrentCardIndex and returns the mission ID
    /// list of the first config with a missing or unclaimed mission. If all are claimed, the last
    /// config's list is returned, and with no configs the result is null.
    /// </summary>
    public List<int> GetCurrentMissionIDs()
    {
        List<int> ids = null;
        foreach (var missionCofig in levelData.Missions)
        {
                EndlessMissonConfigData missionData = GameDataSet.Instance.GetEndlessMissionConfigData(missionCofig);
                ObservableDictionary<int, MissionMessage> missionList = GameStateManager.Instance.StateMsg.EndlessMissions;
                ids = missionData.Missions ;
                foreach (var missionID in missionData.Missions)
                {
                    if (!missionList.ContainsKey(missionID))
                    {
                        return ids; 
                    }
                    if (missionList[missionID].State != MissionState.Claimed)
                    {
                        return ids; 
                    }
            }
        }
        return ids;
    }

    public bool IsFirstPage()
    {
        return levelData.PageID == 1;
    }

    /// <summary>
    /// Page IDs are 1-based, so the last page is the one whose ID equals the number of level IDs in
    /// the game-wide current endless chapter.
    /// </summary>
    public bool IsLastPage()
    {
        return levelData.PageID == GameStateManager.Instance.EndlessChapter.ChapterData.LevelIDs.Count;
    }
    public List<string> CardList
    {
        get { return levelData.CardList; }
    }
    public List<string> StoryList
    {
        get { return levelData.StoryList; }
    }
    /// <summary>
    /// A story counts as finished when its card slot bits overlap both the collected slots and the
    /// played slots.
    /// </summary>
    public bool CheckStoryFinishState(StoryItemModel story)
    {
        var a = ((state.CardSlotFlag & story.NestStoryItemData.CardSlot) != 0) ;
        return a && (state.PlayFlag & story.NestStoryItemData.CardSlot) != 0;
    }

    /// <summary>
    /// First play means the story's card is collected but its played bit is not yet set.
    /// </summary>
    public bool CheckIsStoryFirstPlay(StoryItemModel strory)
    {
        var a = ((state.CardSlotFlag & strory.NestStoryItemData.CardSlot) != 0);
        return a && (state.PlayFlag & strory.NestStoryItemData.CardSlot) == 0;
    }

    public string StageID
    {
        get { return levelData.StageID; }
    }
    public CardSlotItem CardSlotFlag
    {
        get { return state.CardSlotFlag; }
    }
    public CardSlotItem PlayFlag
    {
        get { return state.PlayFlag; }
    }
    
    public string CollectStarColorDesc
    {
        get
        {
            string color_key = "CollectStarColor_Desc";
            string grey_key = "MainMenu_Progress";
            string spriteName = "ICON_weizhikapai";
            int starCount = GetCardCount ();
            int starTotal = MaxSlotCount;
            // Fewer than MaxSlotCount cards picks the grey format; a full set of 8 picks the
            // colour format.
            if (starCount < starTotal)
            {
                string grey_desc = Localization.Instance.Get(grey_key);
                return string.Format(grey_desc, spriteName, starCount, starTotal);
            }
            string key_desc = Localization.Instance.Get(color_key);
            return string.Format(key_desc, spriteName, starCount, starTotal);
        }
    }
    
    public bool IsFullStar
    {
        get {  return GetCardCount() == MaxSlotCount; }
    }
    
    public bool IsShowReward
    {
        get { return false; }
    }
    
    public bool IsShake
    {
        get { return false; }
    }
    
    public string CliamRewardIcon
    {
        get { return null; }
    }
    
    public string RewardAmount
    {
        get { return null; }
    }
    public string FullPageName
    {
        get { return Localization.Instance.Get(levelData.LevelName); }
    }
    
    public bool IsUnlock
    {
        get { return true; }
    }
    
    public ICommand ClaimRewardCommand
    {
        get;
        private set;
    }
    
    public ICommand SkipPageCommand
    {
        get { return skipPageCommand; }
        set { SetProperty(ref skipPageCommand, value, "SkipPageCommand"); }
    }
    #endregion
    EndlessLevelData levelData;
    EndlessLevelState state;
    ICommand skipPageCommand;
}
