/*
 * Presents one endless-mode chapter as a bindable book chapter. Chapter data supplies names and
 * art, a LevelChapterState supplies the unlock state, and a list of EndlessLevelModel instances
 * supplies the collected cards, which count as the chapter's stars. The list starts empty and
 * callers fill it through EndlessModelList. TotalStar, IsComplete, Progress and ProgressAmount are
 * recomputed from that list on every read. SetStateMsg swaps in a new state and re-derives
 * IsLockChapter, while UpdateMaterial and OnLanguageChanged only raise change notifications so
 * bound views re-read the derived strings.
 */
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Collections.Generic;

public class EndlessChapterModel : Gravity.DataBinding.BindableObject, IBookChapter
{
    
    public EndlessChapterModel (EndlessChapterData levelChapterData)
    {
        chapterData = levelChapterData;
        // A default state is created so UnlockState, BookMaterialName and the constructor's own
        // UpdateChapterUnlockInfo call can run before SetStateMsg supplies the real one.
        state = new LevelChapterState();
        endlessModelList = new List<EndlessLevelModel>();
        UpdateChapterUnlockInfo();
    }

    public List<EndlessLevelModel> EndlessModelList
    {
        get { return endlessModelList; }
    }
	public EndlessChapterData ChapterData
	{
		get { return chapterData; }
	}

	public bool IsLockChapter 
    {
        get { return isLockChapter; }
        set
        {
            SetProperty(ref isLockChapter, value, "IsLockChapter");
        }
    }
    
	public LevelUnlockState UnlockState
	{
		get { return state.UnlockState; }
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

    public string BGIconName
    {
      get { return chapterData.BGIconName; }
    }
   
	public string ChapterIndex 
	{
		get 
		{
			// The localization key is built from the chapter ID, so chapter 3 reads the entry
			// "Chapter_Index_3".
			string index = string.Format("Chapter_Index_{0}", ChapterID);
			string name = Localization.Instance.Get(index);
			return name;
		}
	}
	
	public string GameModeName 
	{
		get
		{
			return Localization.Instance.Get(chapterData.GameModeName);
		}
	}

	public string ChapterName 
	{
		get 
		{
			string key = chapterData.ChapterName;
			string name = Localization.Instance.Get(key);
			return name; 
		}
	}
	
	public string Progress 
	{
		get 
		{
			string color_key = "CollectStarColor_Desc";
			string grey_key = "MainMenu_Progress";
			string spriteName = "ICON_weizhikapai" ;
			int totalStars = 0;
			// Stars are the sum of each level's collected cards; the localized format string
			// receives the sprite name, collected count and total as arguments {0}, {1} and {2}.
			foreach (var item in endlessModelList) 
			{
				totalStars += item.GetCardCount();
			}
			int starCount = totalStars;
			int starTotal = TotalStar;
			// The grey key is used while the chapter is unfinished, and the colour key once every
			// slot of every level holds a card.
			if ( !IsComplete )
			{
				string grey_desc = Localization.Instance.Get(grey_key);
				return string.Format( grey_desc , spriteName, starCount, starTotal );
			}
			string key_desc = Localization.Instance.Get(color_key);
			return string.Format( key_desc , spriteName, starCount, starTotal );		
		}
	}
	public string ProgressAmount
	{
		get 
		{
			int totalStars = 0;
			foreach (var item in endlessModelList) 
			{
				totalStars += item.GetCardCount();
			}
			int starCount = totalStars;
			int startTotal = TotalStar;
			// With an empty level list TotalStar is 0 and IsComplete is true, so this division is
			// skipped and 100% is shown. Example: three levels give 24 stars, and 10 collected
			// gives 10/24 = 0.4167, rounded up to 42%.
			if ( !IsComplete )
			{
				float starRate = Mathf.Clamp01((float)starCount / (float)startTotal);
				int starPercent = Mathf.CeilToInt(starRate * 100.0f);
				return string.Format("{0}{1}%", Localization.Instance.Get(1068), starPercent);
			}
			return Localization.Instance.Get(1068) + "100%";
		}
	}
	
	public bool IsComplete 
	{
		get 
		{
			int totalStars = 0;
			foreach (var item in endlessModelList) 
			{
				totalStars += item.GetCardCount();
			}
			// Equality is enough because each level contributes at most MaxSlotCount cards; an
			// empty list counts as complete since 0 equals 0.
			return totalStars == TotalStar;
		}
	}

	public bool IsCompleteFullStar
	{
		get { return IsComplete; }
	}
	
	public string FxColorKey 
	{
		get { return chapterData.FxColorKey; }
	}
    
	public string BookMaterialName 
	{
		get 
		{
			// Any state other than UnlockDone, including the default state, selects the material
			// name with the "Gray" suffix.
			if (state.UnlockState != LevelUnlockState.UnlockDone)
            {
                return chapterData.MaterialName + "Gray";
            }
            return chapterData.MaterialName;
		}
	}
    /// <summary>
    /// 总星数
    /// </summary>
	public int TotalStar 
	{
		get 
		{
			// Each level has MaxSlotCount card slots, so a chapter of three levels totals 3 × 8 =
			// 24.
			return endlessModelList.Count * EndlessLevelModel.MaxSlotCount;
		}
	}
	
	public bool IsComingSoon {
		get {
			return false;
		}
	}
	
	public string BookIntrduction {
		get {
			return chapterData.Introduction;
		}
	}
	
	public string BookRemarkName {
		get {
			return chapterData.RemarkBookName;
		}
	}
	
	public string BookWellKnownRemark {
		get {
			return chapterData.WellKnownRemark;
		}
	}
	
	public string UnlockDescription {
		get {
			return Localization.Instance.Get(chapterData.LockDescription);
		}
	}

	public bool IsSelected
	{
		get { return isSelected; }
		set { SetProperty(ref isSelected, value, "IsSelected"); }
	}
	
	public int ChapterID
	{
		get { return chapterData.ChapterID; }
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
    #region 回调方法
	
	/// <summary>
	/// Replaces the whole state object and then re-derives IsLockChapter, which raises its change
	/// through SetProperty.
	/// </summary>
	public void SetStateMsg(LevelChapterState chapterState) 
	{
		state = chapterState;
        UpdateChapterUnlockInfo();
    }
	
	public void SetSelectChapter() 
	{
		// Publishes this chapter as the game-wide current book chapter.
		GameStateManager.Instance.BookChapter = this; 
	}
	
	public void SetSelectPage() 
	{
    }
	
	public void UpdateChapterUnlockInfo() 
	{
		IsLockChapter = state.UnlockState != LevelUnlockState.UnlockDone;
	}
    /// <summary>
    /// 是否弹出简介
    /// </summary>
	public bool CheckWillPopIntroduction()
	{
		// Returns false as soon as any level has a best passed level above zero, so the
		// introduction pops only when no level has been passed; an empty list yields true.
		foreach (var item in endlessModelList)
        {
            if (item.CheckPlayerPassed())
            {
                return false;
            }
        }
        return true;
    }
    
	public void UpdateMaterial() 
	{ 
		// BookMaterialName is computed from the unlock state, so this is called after that state
		// changes to make bound views re-read it.
		NotifyPropertyChanged("BookMaterialName"); 
	}

	public void OnLanguageChanged()
    {
        NotifyPropertyChanged("ChapterName");
        NotifyPropertyChanged("ChapterIndex");
        NotifyPropertyChanged("UnlockDescription");
    }
    #endregion

    EndlessChapterData chapterData;
	LevelChapterState state;
    List<EndlessLevelModel> endlessModelList;
    bool isLockChapter;
    bool isSelected;
    ICommand selectedCommand;
    ICommand unlockedCommand;
    BoolUnityEvent unlockEvent = new BoolUnityEvent();
}
