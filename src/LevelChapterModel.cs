/*
 * Models a story-mode chapter as a book made of page models. The constructor gathers the chapter's
 * pages from GameStateManager's page dictionary and sums their level ranges into the star total.
 * SetStateMsg then attaches the chapter's LevelChapterState, which supplies the unlock state,
 * collected stars and last level played. Most members read that state, so SetStateMsg must run
 * before them. Selection flows through GameStateManager: SetSelectChapter and SetSelectPage
 * publish this chapter and its selected page, and IsFirstPage and IsLastPage compare the game-wide
 * selected page against this chapter's ends.
 */
using UnityEngine;
using System.Collections.Generic;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Linq;
using System;

/// <summary>
/// 一个章节对应多个关卡页，对应一本书
/// </summary>
public class LevelChapterModel : BindableObject, IBookChapter
{
	public LevelChapterModel(LevelChapterData levelChapterData) 
	{
		nestLevelChapterData = levelChapterData;
		levelPageItems = new List<LevelPageModel>();
		var data = GameStateManager.Instance;
		LevelPageModel model = null;
		// Page numbers run over the inclusive PageRange; numbers absent from PageNodeDic are
		// skipped, so the list can be shorter than the range.
		for (int num = levelChapterData.PageRange.MinValue; num <= levelChapterData.PageRange.MaxValue; num++) 
		{
			if (data.PageNodeDic.TryGetValue(num, out model))
			{
                levelPageItems.Add(model);
                totalStarAmount += model.LevelRange.RangeSize();
            }
		}
        // Each level is worth three stars: two pages with ranges of size 4 and 6 give (4 + 6) × 3
        // = 30.
        totalStarAmount *= 3;
    }

    
	public LevelPageModel SelectedPageItem 
	{
		get 
		{
			// With nothing selected, the page of the last handled level is used.
			if (selectedPageItem == null)
            {
                return LastHandledPage;
            }
            return selectedPageItem;
		}
		set
		{
			selectedPageItem = value;
		}
    }

	public BoolUnityEvent UnlockEvent
    {
        get
        {
            return unlockEvent;
        }
        set
        {
            SetProperty(ref unlockEvent, value, "UnlockEvent");
        }
    }
	
	public bool IsPlayUnlockFx 
	{
		get { return isPlayUnlockFx; }
		set { SetProperty(ref isPlayUnlockFx, value, "IsPlayUnlockFx"); }
	}

	public List<LevelPageModel> LevelPageItems
	{
		get { return levelPageItems; }
	}

	public LevelChapterState NestState
	{
		get { return nestState; }
	}
    
	public LevelChapterData NestLevelChapterData
	{
		get { return nestLevelChapterData; }
	}
	
	public int ChapterID
	{
		get { return nestLevelChapterData.ChapterID; }
	}
    
	public string ChapterName 
	{
		get 
		{
			string key = nestLevelChapterData.ChapterName;
			string name = Localization.Instance.Get(key);
			return name; 
		}
	}
	
	public string GameModeName 
	{
		get
		{
			return Localization.Instance.Get(nestLevelChapterData.GameModeName);
		}
		
	}
	
	public IntRange PageRange 
	{
		get { return nestLevelChapterData.PageRange; }
	}
	
	public string ChapterIndex 
	{
		get 
		{
			string index = string.Format("Chapter_Index_{0}", ChapterID);		
			string name = Localization.Instance.Get(index);
			return name;
		}
	}
	
	public string UnlockDescription 
	{
		get
		{
			return Localization.Instance.Get(nestLevelChapterData.LockDescription);
		}
	}

	public LevelPageModel CurrentUnlockedPage
    {
		get 
		{
			LevelPageModel item = null;
			// The result is overwritten on each unlocked page, so this returns the last unlocked
			// page in list order, or null when none is unlocked.
			for (int index = 0; index < LevelPageItems.Count; index++) 
			{
				LevelPageModel model = LevelPageItems[index];
				if ( !model.IsUnlock)
				{
					continue;
				}
				item = model;
			}
			return item;
		}
	}

    
	public LevelPageModel LastHandledPage 
	{
		get 
		{
			var levelID = nestState.CachedLevelID;
			// A cached level ID below 1 is treated as level 1.
			levelID = Math.Max(1, levelID);
			LevelData data = GameDataSet.Instance.GetLeveData(levelID);
			// This uses this chapter's own range to convert the level's page ID into a 1-based
			// page number.
			int pageIndex = data.PageID -PageRange.MinValue +1;
			// Example: a range starting at 5 and a level on page 7 give page number 3, which
			// GetPageItemModel turns into list index 2; a level on an earlier page is raised to
			// page 1.
			pageIndex = Math.Max(1, pageIndex);
			return GetPageItemModel(pageIndex);
		}
	}

	
	public bool IsLockChapter
	{
		get 
		{ 
			return isLockChapter;
		}
		set
		{
			SetProperty(ref isLockChapter, value, "IsLockChapter");
		}
	}

	
	public string BookMaterialName 
	{
		get 
		{
			if (nestState.UnlockState != LevelUnlockState.UnlockDone)
            {
                return nestLevelChapterData.MaterialName + "Gray";
            }
            return nestLevelChapterData.MaterialName;
		}
	}
    
	
	/// <summary>
	/// Reached once the collected stars equal or exceed the total computed in the constructor.
	/// </summary>
	public bool IsCompleteFullStar 
	{
		get 
		{
			int progress = nestState.LevelChapterStarNumber;
            return progress >= totalStarAmount;
		}
	}

	public int TotalStarAmount
	{
		get { return totalStarAmount; }
	}
    
	public string FxColorKey 
	{
		get { return nestLevelChapterData.FxColorKey; }
	}
    
	public bool IsComingSoon 
	{
		get 
		{
			return nestLevelChapterData.IsComingSoon;
		}
	}
	
	public bool IsSelected 
	{ 
		get 
		{ 
			return isSelected;
		}
		set
		{
			SetProperty(ref isSelected, value, "IsSelected");
		}
	}

	
	public string Progress 
	{
		get 
		{
			if (NestLevelChapterData.IsComingSoon) 
			{
				return string.Empty;
			}
			string color_key = "CollectStarColor_Desc";
			string grey_key = "MainMenu_Progress";
			string spriteName = "ICON_shoujiwu1";
			int starCount = NestState.LevelChapterStarNumber;
			int startTotal = TotalStarAmount;
			// Uses the same threshold as IsCompleteFullStar: the grey format applies until stars
			// reach the total, then the colour format. Either format receives the sprite name,
			// count and total.
			if ( !IsComplete )
			{
				string grey_desc = Localization.Instance.Get(grey_key);
				return string.Format( grey_desc , spriteName, starCount, startTotal );
			}
			string key_desc = Localization.Instance.Get(color_key);
			return string.Format( key_desc , spriteName, starCount, startTotal );		
		}
	}
	
	
	public bool IsComplete 
	{
		get 
		{
			int starCount = NestState.LevelChapterStarNumber;
			int startTotal = TotalStarAmount;
			return starCount >= startTotal;
		}
	}
	
	public string ProgressAmount
	{
		get 
		{
			if (NestLevelChapterData.IsComingSoon) 
			{
				return string.Empty;
			}
			int starCount = NestState.LevelChapterStarNumber;
			int startTotal = TotalStarAmount;
			// Example: 45 of 60 stars gives 0.75 and 75%; the rate is clamped to 1 and rounded up,
			// so 1 of 60 gives 1.67 and shows 2%.
			if ( !IsComplete )
			{
				float starRate = Mathf.Clamp01((float)starCount / (float)startTotal);
				int starPercent = Mathf.CeilToInt(starRate * 100.0f);
				return string.Format("{0}{1}%", Localization.Instance.Get(1068), starPercent);
			}
			return Localization.Instance.Get(1068) + "100%";
		}
	}
	
	
	public LevelUnlockState UnlockState 
	{
		get { return nestState.UnlockState; }
	}
	
	
	public string BGIconName 
	{
		get { return nestLevelChapterData.BGIconName; }
 	}

	
	public string BookIntrduction 
	{
		get { return nestLevelChapterData.Introduction; }
	}
	
	
	public string BookRemarkName 
	{
		get { return nestLevelChapterData.RemarkBookName; }
	}
	
	
	public string BookWellKnownRemark 
	{
		get { return nestLevelChapterData.WellKnownRemark; }
	}
	
	
	public ICommand SelectedCommand 
	{
		get { return selectedCommand; }
		set { SetProperty(ref selectedCommand, value, "SelectedCommand"); }
	}
	
	
	public ICommand UnlockedCommand 
	{
		get { return unlockedCommand; }
		set { SetProperty(ref unlockedCommand, value, "UnlockedCommand"); }
	}
	
	/// <summary>
	/// Relays state changes to the properties derived from them: a new cached level moves
	/// LastHandledPage, and a new star count may change IsCompleteFullStar.
	/// </summary>
	private void nestState_PropertyChanged(object obj, string propertyName)
	{
		if (propertyName == "UnlockState")
		{
		}
		else if (propertyName == "CachedLevelID")
		{
			NotifyPropertyChanged("LastHandledPage");
		}
		else if (propertyName == "LevelChapterStarNumber")
		{
			NotifyPropertyChanged("IsCompleteFullStar");
		}
	}

	public void SetStateMsg(LevelChapterState state)
	{
		nestState = state;
		// Subscribing here lets the handler above follow later changes; the lock flag is then
		// re-derived once from the new state.
		nestState.PropertyChanged +=nestState_PropertyChanged ;
		UpdateChapterUnlockInfo();
	}
    
	public bool IsFirstPage() 
	{ 
		LevelPageModel model = GameStateManager.Instance.SelectedPageItem;
		// Reference comparison against the page object GameStateManager holds as selected.
		return model == levelPageItems[0];
	}
	
	public bool IsLastPage() 
	{
		LevelPageModel model = GameStateManager.Instance.SelectedPageItem;
		return model == levelPageItems.Last();
	}
    
	public LevelPageModel GetPageItemModel(int pageNumber)
	{
		// A number at or past the page count returns the last page, and 0 or less is treated as 1,
		// so on a non-empty list every number maps to an existing page.
		if ( pageNumber >= levelPageItems.Count )
		{
			return levelPageItems.Last();
		}
        int index = Mathf.Max(pageNumber - 1, 0);
        return levelPageItems[index];
	}
	
	public void OnLanguageChanged()
    {
        NotifyPropertyChanged("ChapterName");
        NotifyPropertyChanged("ChapterIndex");
        NotifyPropertyChanged("UnlockDescription");
    }
	
	public void UpdateMaterial() 
	{
		NotifyPropertyChanged("BookMaterialName");
	}

	public void UpdateChapterUnlockInfo()
	{
		// Any state other than UnlockDone locks the chapter.
		IsLockChapter = nestState.UnlockState != LevelUnlockState.UnlockDone;
	}

    /// <summary>
    ///是否弹出简介
    /// </summary>
	public bool CheckWillPopIntroduction()
	{
		// The introduction pops only when no page in this chapter has earned a star; an empty page
		// list yields true.
		foreach (var page in LevelPageItems)
        {
            int star = page.NestState.LevelPageStarNumber;
            if ( star > 0 )
            {
                return false;
            }
        }
        return true;
    }
	
	public void SetSelectChapter()
	{
		GameStateManager.Instance.SelectedChapterItem = this;
	}

	public void SetSelectPage()
	{
		// Publishes the selected page, which falls back to the last handled page when none was
		// set.
		GameStateManager.Instance.SelectedPageItem = SelectedPageItem;
	}
	
    List<LevelPageModel> levelPageItems;
    LevelChapterState nestState;
    LevelPageModel selectedPageItem;
    bool isLockChapter;
    bool isSelected;
    int totalStarAmount;
    bool isPlayUnlockFx;
	ICommand selectedCommand;
	ICommand unlockedCommand;
	LevelChapterData nestLevelChapterData;
	BoolUnityEvent unlockEvent = new BoolUnityEvent();
}
