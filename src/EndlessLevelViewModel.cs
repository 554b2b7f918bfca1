/*
 * Runs the endless-mode book screen. It keeps one current page (curPageItem), publishes that
 * page's text, card, challenge count and missions as bindable properties, and rebuilds them
 * whenever the page changes. Start loads the cached or default page, creates the commands,
 * registers the object as a binding source and subscribes to screen, language and server-reply
 * events, and OnDestroy removes those handlers. Swipes ask BookController to turn, its prepare
 * events move curPageItem by one PageID, and its turn-end events refresh the page through
 * FlipBookEnd. Claiming a mission runs a chain of a reward preview, then a card preview, then a
 * page refresh, and closing the book sets IsClosingBook, which disables every command created in
 * RegisterCommand until BookClosed fires.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gravity.DataBinding;
using Gravity.DOB;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using System;

public class EndlessLevelViewModel : BindableMonoBehaviour
{
	/// <summary>
	/// Name this object is registered under with BindUtility in Start, so views can find it by that
	/// name.
	/// </summary>
	private const string bindName = "EndlessLevelViewModel";
	
	#region Member Variable
	/// <summary>
	/// Fallback key for EndlessLevelDic when no usable cached level ID exists; LoadData indexes the
	/// dictionary with it directly, so the key must be present.
	/// </summary>
	private readonly string DefaultLevelID = "Easy";
	/// <summary>
	/// Almost every bindable property reads through this page, so LoadData must set it before the
	/// object becomes a binding source.
	/// </summary>
	private EndlessLevelModel curPageItem;
	private CardItemData currentCardData;
	/// <summary>
	/// Set by the prepare-page handlers just before FlipBookStart, which reads it to step the page
	/// ID; None leaves the page unchanged.
	/// </summary>
	private SwipeDirection swipeDirection = SwipeDirection.None;
	private ObservableList<EndlessMissionModel> missionList;
	/// <summary>
	/// Stays false until the opening animation reports it is done; swipes and Back return early
	/// while it is false.
	/// </summary>
	private bool isOpenFinish = false;
	private bool isClosingBook = false;
	/// <summary>
	/// Track choice from 1 to 3 made in EnterPanel; ExitPanel reads it to fade out the same track.
	/// </summary>
	private int bgmID;
	/// <summary>
	/// Card ID from the server's new-card reply, held until the mission reward preview closes and
	/// cleared once the card preview is shown.
	/// </summary>
	private string newCardID;
	private bool enableStoryButton;
	
	public float delayTime = 1;
	public float animDuration = 2;
	public float unlockPageDuration = 2;
	public float unlockPagePlayFxDuration = 5;
	#endregion
	#region Deal with Model
	public EndlessLevelModel CurPageItem { get { return curPageItem; } }
	public string PageName
	{
		get { return curPageItem.LevelName; }
	}

	public string PageDesc
	{
		get { return curPageItem.LevelDesc; }
	}

	public bool EnableStoryButton
	{
		get	{ return enableStoryButton; }
		set { SetProperty(ref enableStoryButton, value, "EnableStoryButton"); }
	}
	
	public bool IsClosingBook
	{
		get { return isClosingBook; }
		set { SetProperty(ref isClosingBook, value, "IsClosingBook"); }
	}
	
	/// <summary>
	/// Builds "current/total" text; for example PageID 3 with 10 chapter level IDs gives "3/10".
	/// The total comes from the chapter's LevelIDs, not from EndlessLevelDic.
	/// </summary>
	public string PageNumberDesc
	{
		get
		{
			GameStateManager gameStateManager = GameStateManager.Instance;
			int levelCount = gameStateManager.EndlessChapter.ChapterData.LevelIDs.Count;
			return string.Format("{0}/{1}", curPageItem.LevelData.PageID, levelCount);
		}
	}

	public string RemainChallenge
	{
		get
		{
			// The localized string is a format whose {0} receives the page's remaining challenge
			// count.
			return string.Format(Localization.Instance.Get(1099), curPageItem.ChallengeCout);
		}
	}
	
	public bool HasValidChallenge
	{
		get { return curPageItem.IsChallengeCountValid; }
	}

	public string CardIconName
	{
		get { return currentCardData.IconName; }
	}

	public int RecordLevel
	{
		get { return curPageItem.RecordLevel; }
	}
	
	public string LevelName
	{
		get { return Localization.Instance.Get(curPageItem.LevelData.DifficultyDesc); }
	}
	
	public string LockDescription
	{
		get
		{
			var str = currentCardData.UnlockDesc;
			return Localization.Instance.Get(str);
		}
	}

	public bool IsCardLocked
	{
		// Inverts the page's unlock check for the current card's ItemID; SelectCard uses this to
		// choose between a toast and a preview.
		get { return !curPageItem.CheckCardUnlocked(currentCardData.ItemID); }
	}
	
	public ObservableList<EndlessMissionModel> MissionList
	{
		get { return missionList; }
		set { SetProperty(ref missionList, value, "MissionList"); }
	}

	public bool IsOpenFinish
	{
		get { return isOpenFinish; }
		set { SetProperty(ref isOpenFinish, value, "IsOpenFinish"); }
	}

	#endregion
	#region Command
	public ICommand SwipeLeftCommand { get; private set; }
	public ICommand SwipeRightCommand { get; private set; }
	public ICommand BackCommand { get; private set; }
	public ICommand CardStoryCommand { get; private set; }
	public ICommand UnlockPageCommand { get; private set; }
	public ICommand OpenSelectedPageCommand { get; private set; }
	public ICommand StartGameCommand { get; private set; }
	public ICommand SelectCardCommand { get; private set; }
	public ICommand HelpCommand { get; private set; }
	
	#endregion
	#region Mono Behaviour
	/// <summary>
	/// LoadData runs before RegisterCommand and AddSource, so curPageItem and missionList already
	/// exist when the object is registered for binding.
	/// </summary>
	private void Start()
    {
        LoadData();
	    RegisterCommand();

	    BindUtility.AddSource(this, bindName);
		
	    // EnterPanel and ExitPanel run when the "EndlessForePanel" screen state is entered and
	    // left.
	    ScreenStates.RegisterStateEvent("EndlessForePanel", EnterPanel, ExitPanel);
	    Localization.Instance.LanguageChanged += Instance_LanguageChanged;

	    ClientService.Instance.ReplyStartEndlessLevelEvent += Instance_ReplyStartEndlessLevelEvent;
	    ClientService.Instance.ReplyClaimEndlessMissionEvent += Instance_ReplyClaimEndlessMissionEvent;
	    ClientService.Instance.ReplyGotEndlessNewCardEvent += Instance_ReplyGotEndlessNewCardEvent;
    }
	
    /// <summary>
    /// Removes the handlers added by Start. Book-controller handlers, which were added by
    /// RegisterBookController, are removed only when those singletons are non-null.
    /// </summary>
    void OnDestroy()
    {
	    BindUtility.RemoveSource(this);
	    
	    ScreenStates.UnregisterStateEvent("EndlessForePanel", EnterPanel, ExitPanel);
	    Localization.Instance.LanguageChanged -= Instance_LanguageChanged;
	    
	    ClientService.Instance.ReplyStartEndlessLevelEvent -= Instance_ReplyStartEndlessLevelEvent;
	    ClientService.Instance.ReplyClaimEndlessMissionEvent -= Instance_ReplyClaimEndlessMissionEvent;
	    ClientService.Instance.ReplyGotEndlessNewCardEvent -= Instance_ReplyGotEndlessNewCardEvent;
	    
	    if(BookController.Instance != null)
	    {
		    BookController.Instance.PrepareNextPage -= OnPrepareNextPage;
		    BookController.Instance.PreparePreviousPage -= OnPreparePreviousPage;
		    BookController.Instance.TurningNextEnd -= OnTurningNextEnd;
		    BookController.Instance.TurningPreviousEnd -= OnTurningPreviousEnd;
	    }

	    if (OpenBookController.Instance != null)
	    {
		    OpenBookController.Instance.TurnShowFinish -= OnTurnShowFinish;
	    }
    }
    
    #endregion

    /// <summary>
    /// Reply to the request made in StartGame. Only Success changes scene, PlayAdNotReady shows a
    /// toast, and any other result is ignored.
    /// </summary>
    private void Instance_ReplyStartEndlessLevelEvent(LevelResult result)
    {
	    if (result == LevelResult.Success)
	    {
		    StartEndlessLevel();
	    }
	    else if (result == LevelResult.PlayAdNotReady)
	    {
		    InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1001));
	    }
    }

    private void Instance_ReplyGotEndlessNewCardEvent(string card)
    {
	    newCardID = card;
    }

    /// <summary>
    /// First step of the claim chain. It requires missionID to be in EndlessMissionDic and the
    /// mission's AwardList to hold at least one item, because the FirstOrDefault result is used
    /// directly; closing the preview continues in OnMissionRewardPreviewDone.
    /// </summary>
    private void Instance_ReplyClaimEndlessMissionEvent(MissionResult result, int missionID)
    {
	    if (result != MissionResult.Success)
	    {
		    return;
	    }
	    EndlessMissionModel mission = GameStateManager.Instance.EndlessMissionDic[missionID];
	    RewardItemModel rewardItem = mission.AwardList.FirstOrDefault();
	    NewCollectItemViewModel.Instance.EnableNewBoughtItem(rewardItem.IconName, rewardItem.Name, rewardItem.Count, rewardItem.Desc,OnMissionRewardPreviewDone);
    }

    /// <summary>
    /// Second step: shows the card preview only if a new-card reply arrived and the ID resolves to
    /// card data; otherwise the chain stops here without refreshing the page.
    /// </summary>
    private void OnMissionRewardPreviewDone()
    {
	    if (newCardID == null)
	    {
		    return;
	    }
	    CardItemData card = GameDataSet.Instance.GetCardItemData(newCardID);
	    if (card == null)
	    {
		    return;
	    }
	    string name = Localization.Instance.Get(card.Name);
	    string desc = Localization.Instance.Get(card.Description);
	    // Cleared before the preview opens, so a later mission claim will not show the same card
	    // again.
	    newCardID = null;
	    NewCollectItemViewModel.Instance.EnableGotScrollCardItem(card.IconName,name,0,desc,OnCardGotPreviewDone);
    }

    /// <summary>
    /// Last step: refreshes IsCardLocked, then hands UpdateCurrentPageData to
    /// EndlessCardGotController as the callback for when its own sequence ends.
    /// </summary>
    private void OnCardGotPreviewDone()
    {
	    NotifyPropertyChanged("IsCardLocked");
	    EndlessCardGotController.Instance.OnNewCardGot(true,UpdateCurrentPageData);
    }

    private void UpdateCurrentPageData()
    {
	    // UpdatePageData only appends missions, so the list is emptied first to avoid duplicates.
	    missionList.Clear();
	    UpdatePageData(curPageItem);
    }

    private void Help()
    {
	    MessageBoxManager.MessageBoxArgs helpArgs = new MessageBoxManager.MessageBoxArgs();
	    helpArgs.resultCallback = CloseHelp;
	    helpArgs.titleText = Localization.Instance.Get(1132);
	    // The help message is one localized format string with a second localized string inserted
	    // at {0}.
	    helpArgs.messageText = String.Format(Localization.Instance.Get(1130),Localization.Instance.Get(1135));
	    MessageBoxManager.Instance.Open("HelpMessageBox",helpArgs);
    }
    
    private void CloseHelp(MessageBoxResult result)
    {
	    
    }

    /// <summary>
    /// Copies the page's difficulty, level ID and current record into EndlessLevelDataContainer,
    /// asks it for the level node, then stores that node's scene and config names and opens the
    /// scene.
    /// </summary>
    private void StartEndlessLevel()
    {
	    const LevelType levelType = LevelType.EndlessLevel;
	    EndlessLevelDataContainer.Instance.levelType = levelType;

	    EndlessDifficulty curEndlessDifficulty = curPageItem.LevelData.Difficulty;

	    // Only Easy, Normal and Hard are copied; any other value leaves the container's previous
	    // difficulty in place.
	    switch (curEndlessDifficulty)
	    {
		    case EndlessDifficulty.Easy:
			    EndlessLevelDataContainer.Instance.currentDifficulty = EndlessDifficulty.Easy;
			    break;
		    case EndlessDifficulty.Normal:
			    EndlessLevelDataContainer.Instance.currentDifficulty = EndlessDifficulty.Normal;
			    break;
		    case EndlessDifficulty.Hard:
			    EndlessLevelDataContainer.Instance.currentDifficulty = EndlessDifficulty.Hard;
			    break;
		    default:
			    break;
	    }
	    
	    EndlessLevelDataContainer.Instance.currentLevelID = curPageItem.LevelData.ItemID;
	    // Stores the record from before this run in oldRecordLevel.
	    EndlessLevelDataContainer.Instance.oldRecordLevel = curPageItem.RecordLevel;
	    
	    LevelNodeInfo levelInfo = EndlessLevelDataContainer.Instance.StartEndlessLevel();
	    
	    GlobalManager globalManager = GlobalManager.Instance;
	    globalManager.nextSceneName = levelInfo.SceneAssetName;
	    globalManager.levelData.levelConfigID = levelInfo.AssetName;
	    GameStateManager.Instance.SelectedLevelNode = levelInfo;
	    SceneChangeController.Instance.OpenLevel(globalManager.nextSceneName);
    }

    /// <summary>
    /// Reopens on the cached level when its key exists, otherwise on the default. UpdatePageData
    /// rewrites the cache on every page change, so the screen returns to the last page viewed.
    /// </summary>
    private void LoadData()
    {
	    GameStateManager gameStateManager = GameStateManager.Instance;
	    missionList = new ObservableList<EndlessMissionModel>();

	    if (!String.IsNullOrEmpty(gameStateManager.cachedEndlessLevel) && gameStateManager.EndlessLevelDic.ContainsKey(gameStateManager.cachedEndlessLevel))
	    {
		    curPageItem = gameStateManager.EndlessLevelDic[gameStateManager.cachedEndlessLevel];
	    }
	    else
	    {
		    curPageItem = gameStateManager.EndlessLevelDic[DefaultLevelID];
	    }
	    
	    UpdatePageData(curPageItem);

	    foreach (var page in GameStateManager.Instance.EndlessChapter.EndlessModelList)
		{
			// Copying into a local gives each lambda its own page.
			var curItem = page;
			// Each chapter page gets a command that jumps straight to it through SkipOnePage,
			// which also closes "SelectPageMessageBox".
			page.SkipPageCommand = new RelayCommand(() => SkipOnePage(curItem));
		}
    }

    private void RegisterCommand()
    {
	    SwipeLeftCommand = new RelayCommand(SwipeLeft, CommandEnabled);
	    SwipeRightCommand = new RelayCommand(SwipeRight, CommandEnabled);
	    BackCommand = new RelayCommand(ExitCurrentPanel, CommandEnabled);

	    CardStoryCommand = new RelayCommand(EnterPageStory, CommandEnabled);

	    StartGameCommand = new RelayCommand(StartGame, CommandEnabled);
	    
	    SelectCardCommand = new RelayCommand(SelectCard,CommandEnabled);
	    
	    HelpCommand = new RelayCommand(Help,CommandEnabled);

	    OpenSelectedPageCommand = new RelayCommand(OpenSelectedPage, CommandEnabled);
    }

    /// <summary>
    /// Gate for every command made in RegisterCommand: all of them stay disabled while the book is
    /// closing.
    /// </summary>
    public bool CommandEnabled()
    {
	    return !isClosingBook;
    }
    
    #region LoadPageData
    /// <summary>
    /// Hooks page-turn and open-finish events to this view model; OnDestroy unhooks them. The
    /// open-book event is attached only when that controller exists.
    /// </summary>
    public void RegisterBookController()
    {
	    BookController.Instance.PrepareNextPage += OnPrepareNextPage;
	    BookController.Instance.PreparePreviousPage += OnPreparePreviousPage;
	    BookController.Instance.TurningNextEnd += OnTurningNextEnd;
	    BookController.Instance.TurningPreviousEnd += OnTurningPreviousEnd;

	    if (OpenBookController.Instance != null)
	    {
		    OpenBookController.Instance.TurnShowFinish += OnTurnShowFinish;
	    }
    }
    #endregion

    #region SwipeSwitch
    /// <summary>
    /// Guards run in order: the book must be fully open, not closing, and not on the first page.
    /// The flip animation is triggered and any toast is dismissed before BookController.Previous
    /// raises PreparePreviousPage.
    /// </summary>
    private void SwipeLeft()
    {
	    if (!IsOpenFinish)
	    {
		    return;
	    }

	    if (IsClosingBook)
	    {
		    return;
	    }

	    if (curPageItem.IsFirstPage())
	    {
		    return;
	    }
	    
	    var animator = ScreenManager.Instance.GetPanel("EndlessLevelNodeForePanel").GetComponent<Animator>();
	    if (animator != null && animator.enabled)
	    {
		    animator.SetTrigger("FlipPage");
	    }
	    InstanceManager.Instance.toast.ForceExitToast();
	    BookController.Instance.Previous();
    }

    /// <summary>
    /// Mirror of SwipeLeft for the last page and BookController.Next.
    /// </summary>
    private void SwipeRight()
    {
	    if (!IsOpenFinish)
	    {
		    return;
	    }
	    
	    if (IsClosingBook)
	    {
		    return;
	    }

	    if (curPageItem.IsLastPage())
	    {
		    return;
	    }
	    var animator = ScreenManager.Instance.GetPanel("EndlessLevelNodeForePanel").GetComponent<Animator>();
	    if (animator != null && animator.enabled)
	    {
		    animator.SetTrigger("FlipPage");
	    }
	    InstanceManager.Instance.toast.ForceExitToast();
	    BookController.Instance.Next();
    }

	#endregion
	#region HandleBookControllerEvent

	/// <summary>
	/// Each book-event handler returns early while ChapterViewModel.EnterNormalLevel is true.
	/// </summary>
	private void OnPreparePreviousPage()
	{
		if (ChapterViewModel.EnterNormalLevel)
		{
			return;
		}
		// Input stays off until the matching turn-end handler turns it back on.
		InstanceManager.Instance.eventSystem.SetActive(false);
		swipeDirection = SwipeDirection.Left;
		// FlipBookStart moves curPageItem to the neighbour page, and FlipBookEnd at once fills its
		// data. The turn-end handler refreshes it again.
		FlipBookStart();
		FlipBookEnd();
	}

	private void OnPrepareNextPage()
	{
		if (ChapterViewModel.EnterNormalLevel)
		{
			return;
		}
		InstanceManager.Instance.eventSystem.SetActive(false);
		swipeDirection = SwipeDirection.Right;
		FlipBookStart();
		FlipBookEnd();
	}

	private void OnTurningNextEnd()
	{
		if (ChapterViewModel.EnterNormalLevel)
		{
			return;
		}
		InstanceManager.Instance.eventSystem.SetActive(true);
		var animator = ScreenManager.Instance.GetPanel("EndlessLevelNodeForePanel").GetComponent<Animator>();
		if (animator != null && animator.enabled)
		{
			animator.SetTrigger("FlipPageEnd");
		}
		FlipBookEnd();
	}

	private void OnTurningPreviousEnd()
	{
		if (ChapterViewModel.EnterNormalLevel)
		{
			return;
		}
		InstanceManager.Instance.eventSystem.SetActive(true);
		var animator = ScreenManager.Instance.GetPanel("EndlessLevelNodeForePanel").GetComponent<Animator>();
		if (animator != null && animator.enabled)
		{
			animator.SetTrigger("FlipPageEnd");
		}
		FlipBookEnd();
	}
	#endregion
	/// <summary>
	/// Marks the book as open, which allows swipes and Back, then loads the current page's data.
	/// </summary>
	private void OnTurnShowFinish()
	{
		if (ChapterViewModel.EnterNormalLevel)
		{
			return;
		}
		IsOpenFinish = true;
		FlipBookEnd();
	}

	private void FlipBookEnd()
	{
		missionList.Clear();
		UpdatePageData(curPageItem);
	}

	/// <summary>
	/// Steps PageID by one in the swipe direction and takes the first level in EndlessLevelDic with
	/// that ID; for example page 4 with Left searches for 3. If no level matches, curPageItem stays
	/// as it was, but the mission list has already been cleared.
	/// </summary>
	private void FlipBookStart()
	{
		PlayFlipBookAudio();
		EffectManager.Instance.SetEffectPosition("CurrentLevelNodePoint", null);
		EffectManager.Instance.SetEffectPosition("UnlockLevelNodePoint", null);
		missionList.Clear();
		int pageID = curPageItem.LevelData.PageID;
		
		if (swipeDirection == SwipeDirection.Left)
		{
			pageID--;
		}
		else if (swipeDirection == SwipeDirection.Right)
		{
			pageID++;
		}

		GameStateManager gameStateManager = GameStateManager.Instance;
		foreach (var item in gameStateManager.EndlessLevelDic)
		{
			if (item.Value.LevelData.PageID == pageID)
			{
				curPageItem = item.Value;
				GameStateManager.Instance.SelectedStoryPage = curPageItem;
				break;
			}
		}
	}

	#region Panel
	/// <summary>
	/// Sets the backing field and notifies directly. It then opens the book model and starts its
	/// showing animation, which ends in OnTurnShowFinish.
	/// </summary>
	private void EnterPanel()
	{
		/*Reset*/
		isOpenFinish = false;
		NotifyPropertyChanged("IsOpenFinish");
		UIModelManager.Instance.ActiveUIModelItem("OpenBook", true);
		OpenBookController.Instance.PlayShowingAnimation();
		
		/*BGM Fade*/
		GameAudioManager gameAudioManager = GameAudioManager.GetInstance();
		GameStateManager gameState = GameStateManager.Instance;
		if (gameAudioManager != null)
		{
			// The integer overload of Random.Range excludes its upper bound, so this picks 1, 2 or
			// 3.
			int chapterBGMID = UnityEngine.Random.Range(1, 4);
			bgmID = chapterBGMID;

			switch (chapterBGMID)
			{
				case 1:
					GameAudioManager.GetInstance().FadeAudio(0.3f, AudioName.MainMenu_BGM, AudioName.SnowWhite_BGM);
					break;
				case 2:
					GameAudioManager.GetInstance().FadeAudio(0.3f, AudioName.MainMenu_BGM, AudioName.AladdinLamp_BGM);
					break;
				case 3:
					GameAudioManager.GetInstance().FadeAudio(0.3f, AudioName.MainMenu_BGM, AudioName.Alice_BGM);
					break;
				default:
					break;
			}
		}

		gameState.SelectedStoryPage = curPageItem;
	}

	/// <summary>
	/// Clears missions, resets IsOpenFinish and fades the track recorded in bgmID back to the
	/// main-menu music; a bgmID outside 1 to 3 fades nothing.
	/// </summary>
	private void ExitPanel()
	{
		if (GameStateManager.Instance.CurrentUnlockedLevelNode != null)
		{
			GameStateManager.Instance.CurrentUnlockedLevelNode.PlayLatestLevelFx = false;
		}
		MissionList.Clear();
		IsOpenFinish = false;
		UIModelManager.Instance.ActiveUIModelItem("OpenBook",false);
		
		/*BGM Fade*/
		GameAudioManager gameAudioManager = GameAudioManager.GetInstance();
		GameStateManager gameState = GameStateManager.Instance;
		if (gameAudioManager != null)
		{
			
			switch (bgmID)
			{
				case 1:
					GameAudioManager.GetInstance().FadeAudio(0.3f, AudioName.SnowWhite_BGM,AudioName.MainMenu_BGM);
					break;
				case 2:
					GameAudioManager.GetInstance().FadeAudio(0.3f,AudioName.AladdinLamp_BGM, AudioName.MainMenu_BGM);
					break;
				case 3:
					GameAudioManager.GetInstance().FadeAudio(0.3f,AudioName.Alice_BGM, AudioName.MainMenu_BGM);
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Starts closing only when the book is fully open and not already closing. DoExitCurrentPanel
	/// is subscribed to BookClosed before the fade-out starts, so the event is not missed.
	/// </summary>
	private void ExitCurrentPanel()
	{
		if (!IsOpenFinish)
		{
			return;
		}

		if(IsClosingBook)
		{
			return;
		}
		
		if(GameAudioManager.GetInstance()) 
		{
			GameAudioManager.GetInstance().PlaySingleAudio(AudioName.OpenBook);
		}

		IsClosingBook = true;
		
		OpenBookController.Instance.BookClosed += DoExitCurrentPanel;
		OpenBookController.Instance.PlayFadeOutAnimation();

		var animator = ScreenManager.Instance.GetPanel("EndlessLevelPanel").GetComponent<Animator>();
		if (animator != null && animator.enabled)
		{
			animator.SetBool("Open", false);
		}

		animator = ScreenManager.Instance.GetPanel("EndlessLevelNodeForePanel").GetComponent<Animator>();
		if (animator != null && animator.enabled)
		{
			animator.SetBool("Open", false);
		}
	}
	
	/// <summary>
	/// Unsubscribes itself so that repeated closes never stack handlers, resets the closing flag
	/// and only then leaves the menu.
	/// </summary>
	private void DoExitCurrentPanel()
	{
		IsClosingBook = false;
		OpenBookController.Instance.BookClosed -= DoExitCurrentPanel;
		ScreenManager.Instance.ExitCurrentMenu();
	}
	#endregion

	/// <summary>
	/// Rebuilds all page-derived state and caches the page's level ID for the next LoadData.
	/// </summary>
	private void UpdatePageData(EndlessLevelModel pageItem)
	{
		GameStateManager.Instance.cachedEndlessLevel = pageItem.LevelData.ItemID;
		
		currentCardData = pageItem.GetCurrentCardData();

		int cardCount = pageItem.GetCardCount();
		// The card count is capped at one below the mission count. For example, 3 missions and 3
		// cards give 2, so the story button is enabled; 1 mission and 1 card give 0, so it is
		// disabled.
		if (cardCount == pageItem.LevelData.Missions.Count)
		{
			cardCount = pageItem.LevelData.Missions.Count - 1;
		}

		EnableStoryButton = cardCount > 0;
		
		// Missions are appended, never replaced, so callers clear the list first; a null ID list
		// adds nothing.
		var mids = pageItem.GetCurrentMissionIDs();
		if (mids != null)
		{
			foreach (int mid in mids)
			{
				MissionList.Add(GameStateManager.Instance.EndlessMissionDic[mid]);
			}
		}
		if (EndlessCardGotController.Instance)
		{
			// Card effects play when CardSlotFlag is non-zero and differs from PlayFlag; for
			// example 3 and 1 give true, while 3 and 3 give false.
			bool playFx = curPageItem.CardSlotFlag != 0 && curPageItem.CardSlotFlag != curPageItem.PlayFlag;
			EndlessCardGotController.Instance.UpdateFxState(playFx);
		}
		
		// One notification for every property, because the card, page and mission values may all
		// have changed.
		NotifyAllPropertiesChanged();
	}
	
	/// <summary>
	/// The confirm sound plays even for a null page; a valid page becomes current, is shown, and
	/// the page picker closes.
	/// </summary>
	private void SkipOnePage(EndlessLevelModel levelPage)
	{
		PlayConfirmAudio();
		
		if (levelPage == null)
		{
			return;
		}
		curPageItem = levelPage;
		GameStateManager.Instance.SelectedStoryPage = curPageItem;
		FlipBookEnd();
		MessageBoxManager.Instance.Close("SelectPageMessageBox",true);
	}
	
	/// <summary>
	/// Plays the panel sound first. When the page cannot open its story, it shows a toast instead
	/// of updating the story panel.
	/// </summary>
	private void EnterPageStory()
	{
		if (IsClosingBook)
		{
			return;
		}
		
		PlayChangePanelAudio();
		
		if (!curPageItem.CanOpenStoryPanel)
		{
			var toastString = Localization.Instance.Get(972);
			InstanceManager.Instance.toast.ShowGeneralText(toastString);
			return;
		}

		InstanceManager.Instance.cardStory.UpdateStoryContext(curPageItem);
	}

	private void OpenSelectedPage()
	{
		PlayConfirmAudio();
		
		InstanceManager.Instance.selectedPage.Show(GameStateManager.Instance.EndlessChapter);
	}
	
	/// <summary>
	/// Re-localizes every page model, then raises change notifications for the text properties so
	/// bound labels redraw.
	/// </summary>
	private void Instance_LanguageChanged()
	{
		GameStateManager gameStateManager = GameStateManager.Instance;
		foreach (var item in gameStateManager.EndlessLevelDic)
		{
			item.Value.OnLocalize();
		}
		NotifyPropertyChanged("PageName");
		NotifyPropertyChanged("PageDesc");
		NotifyPropertyChanged("PageNumberDesc");
		NotifyPropertyChanged("UnlockPayment");
		NotifyPropertyChanged("CollectStarDesc");
		NotifyPropertyChanged("UnlockDescription");
		NotifyPropertyChanged("RemainChallenge");
		NotifyPropertyChanged("LockDescription");
	}
	
	/// <summary>
	/// With challenges left, asks the server to start the level, and
	/// Instance_ReplyStartEndlessLevelEvent handles the reply; otherwise a free-challenge ad is
	/// played.
	/// </summary>
	private void StartGame()
	{
		if(HasValidChallenge)
		{
			ClientService.Instance.ServerService.StartEndlessLevel(curPageItem.LevelData.ItemID);
		}
		else
		{
			AdvertisementViewModel.PlayAd(AdCategory.FreeChallenge);
		}
	}

	/// <summary>
	/// A locked card only shows a toast; an unlocked card opens a preview with no close callback.
	/// </summary>
	private void SelectCard()
	{
		if (IsCardLocked)
		{
			InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1104));
		}
		else
		{
			var name = Localization.Instance.Get(currentCardData.Name);
			string desc = Localization.Instance.Get(currentCardData.Description);
			NewCollectItemViewModel.Instance.EnableScrollCardItemPreview(currentCardData.IconName,name,0,desc,null);
		}
	}
	
	/// <summary>
	/// Coroutine that waits delayTime seconds and then invokes the callback if it is non-null.
	/// </summary>
	private IEnumerator DelayExecute(float delayTime, Action callback)
	{
		yield return new WaitForSeconds(delayTime);
		if(callback != null)
		{
			callback();
		}
	}

	#region Sound
	/// <summary>
	/// Each sound helper plays only when GameAudioManager.GetInstance() returns a live object,
	/// checked with Unity's object truth test.
	/// </summary>
	private void PlayChangePanelAudio()
	{
		if(GameAudioManager.GetInstance()) 
		{
			GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.ChangePanel, this);
		}
	}

	private void PlayConfirmAudio()
	{
		if(GameAudioManager.GetInstance())
		{
			GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
		}
	}

	private void PlayFlipBookAudio()
	{
		if (GameAudioManager.GetInstance())
		{
			GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.FlipBook, this);
		}
	}

	private void PlayUnlockPageAudio()
	{
		if (GameAudioManager.GetInstance())
		{
			GameAudioManager.GetInstance().PlaySingleAudio(AudioName.UnlockStory);
		}
	}
	#endregion
	/// <summary>
	/// Direction FlipBookStart uses to step the page: Left decrements PageID, Right increments it,
	/// None keeps it.
	/// </summary>
	enum SwipeDirection
	{
		None,
		Left,
		Right,
	}
}
