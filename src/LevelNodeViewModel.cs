/*
 * Drives the level-selection book panel: it exposes the current page's text, level nodes and cards
 * to data binding, turns pages in response to swipes and book-controller events, and forwards
 * level, page-unlock and page-reward requests to the server. Start pulls shared state from
 * GameStateManager and BagManager, attaches a RelayCommand to every level node and page, registers
 * this object as a binding source and subscribes to the server replies. Book-turn events are only
 * received after RegisterBookController is called from outside. The page on show lives in
 * curPageItem, which FlipBookStart, FlipBookEnd and SkipOnePage keep equal to
 * gsm.SelectedPageItem. While isClosingBook is true, every command in RegisterCommand reports
 * itself disabled.
 */
using System.Collections;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;

public class LevelNodeViewModel : BindableMonoBehaviour
{
    /// <summary>
    /// Key under which Start registers this object with BindUtility.
    /// </summary>
    private const string bindName = "LevelNodeViewModel";
    /// <summary>
    /// Cached in Start so OnDestroy can detach its handler; OnDestroy checks for null because it
    /// can run without Start having run.
    /// </summary>
    private PaymentStateMessage paymentStateMsg;
    public float delayTime = 1f;
    public float animDuration = 2f;
    /// <summary>
    /// Seconds between a successful page-unlock reply and the start of the ripple effect and
    /// IsPlayUnlockPageFx.
    /// </summary>
    public float unlockPageDuration = 2f;
    /// <summary>
    /// Seconds the unlock effect runs before the page content is rebuilt and input is restored.
    /// With the defaults, input is blocked for 2 + 5 = 7 seconds after an unlock.
    /// </summary>
    public float unlockPagePlayFxDuration = 5f;

    /// <summary>
    /// Node whose PlayLatestLevelFx flag PlaySelectLevelNodeFx last set. ExitPanel and a successful
    /// level start clear that flag.
    /// </summary>
    private LevelNodeInfo currentPlayFxNode;
    private GameStateManager gsm;
    private BagManager bgm;
    /// <summary>
    /// Node the player last clicked. The start-level reply, the unlock reply and the unlock timeout
    /// all read it.
    /// </summary>
    private LevelNodeInfo curLevelNode;
    /// <summary>
    /// Page shown in the book. The page-text getters below dereference it, so it must be set before
    /// bindings read them.
    /// </summary>
    private LevelPageModel curPageItem;
    /// <summary>
    /// Set by the prepare-page handlers just before FlipBookStart reads it, to choose the previous
    /// or the next page.
    /// </summary>
    private SwipeDirection swipeDirection;
    private ObservableList<LevelNodeInfo> nodeList;
    private ObservableList<CardItemModel> cardList;
    private bool isUnlockPageStory;
    private bool isOpenFinish;
    /// <summary>
    /// True from the moment the close animation starts until OpenBookController raises BookClosed.
    /// </summary>
    private bool isClosingBook;
    private bool isPlayUnlockPageFx;
    private bool canPlay;

    /// <summary>
    /// Page whose reward claim was sent to the server. OnReplyClaimLevelPageRewardEvent acts only
    /// while it is set.
    /// </summary>
    private LevelPageModel pendingClaimItem;
    private bool havePageReward;
    private int pageRewardAmount;

    /// <summary>
    /// Raised with true after a successful page-unlock reply.
    /// </summary>
    private BoolUnityEvent unlockPageEvent = new BoolUnityEvent();

    public LevelPageModel CurPageItem { get { return curPageItem; } }

    public string PageName { get { return curPageItem.PageName; } }

    public string PageDesc { get { return curPageItem.PageDesc; } }

    public string CollectStarDesc { get { return curPageItem.CollectStarDesc; } }

    public bool IsClosingBook
    {
        get { return isClosingBook; }
        set { SetProperty(ref isClosingBook, value, "IsClosingBook"); }
    }

    /// <summary>
    /// The page's position within the chapter, shown as "current/total", where the total is the
    /// size of the chapter's page range.
    /// </summary>
    public string PageNumberDesc
    {
        get
        {
            int total = gsm.SelectedChapterItem.NestState.UnlockedPages;
            int count = gsm.SelectedChapterItem.PageRange.RangeSize();
            // One-based index within the chapter. For example, with a range of 11..20 and PageID
            // 13, this gives 13 - 11 + 1 = 3 and the text "3/10".
            int tempCurrent = curPageItem.PageID - gsm.SelectedChapterItem.PageRange.MinValue + 1;
            // If the PageID falls below the range minimum, the raw PageID is shown instead of a
            // non-positive index.
            if (tempCurrent <= 0)
            {
                return string.Format("{0}/{1}", curPageItem.PageID, count);
            }
            else
            {
                return string.Format("{0}/{1}", tempCurrent, count);
            }
        }
    }

    public string UnlockPayment
    {
        get
        {
            // Localized format string with id 976, filled with the page's unlock currency as {0}
            // and its price as {1}.
            string str = Localization.Instance.Get(976);
            return string.Format(str, curPageItem.UnlockCurrency, curPageItem.UnlockPrice);
        }
    }

    public string UnlockDescription { get { return curPageItem.UnlockDescription; } }

    public ObservableList<LevelNodeInfo> NodeList
    {
        get { return nodeList; }
        set { SetProperty(ref nodeList, value, "NodeList"); }
    }

    public ObservableList<CardItemModel> CardList
    {
        get { return cardList; }
        set { SetProperty(ref cardList, value, "CardList"); }
    }

    public bool IsUnlockPageStory
    {
        get { return isUnlockPageStory; }
        set { SetProperty(ref isUnlockPageStory, value, "IsUnlockPageStory"); }
    }

    public bool IsOpenFinish
    {
        get { return isOpenFinish; }
        set { SetProperty(ref isOpenFinish, value, "IsOpenFinish"); }
    }

    public bool IsPlayUnlockPageFx
    {
        get { return isPlayUnlockPageFx; }
        set { SetProperty(ref isPlayUnlockPageFx, value, "IsPlayUnlockPageFx"); }
    }

    public BoolUnityEvent UnlockPageEvent
    {
        get { return unlockPageEvent; }
        set { SetProperty(ref unlockPageEvent, value, "UnlockPageEvent"); }
    }

    /// <summary>
    /// HavePageReward and PageRewardAmount are recomputed together by UpdatePageRewardInfo.
    /// </summary>
    public bool HavePageReward
    {
        get { return havePageReward; }
        set { SetProperty(ref havePageReward, value, "HavePageReward"); }
    }

    public int PageRewardAmount
    {
        get { return pageRewardAmount; }
        set { SetProperty(ref pageRewardAmount, value, "PageRewardAmount"); }
    }

    /// <summary>
    /// When scroll right, Prev page appears on the left.
    /// </summary>
    public ICommand SwipeLeftCommand { get; private set; }

    /// <summary>
    /// When scroll left, Next page appears on the right.
    /// </summary>
    public ICommand SwipeRightCommand { get; private set; }

    /// <summary>
    /// Each command is built in RegisterCommand with CommandEnabled as its can-execute check.
    /// </summary>
    public ICommand BackCommand { get; private set; }

    public ICommand CardStoryCommand { get; private set; }

    public ICommand UnlockPageCommand { get; private set; }

    public ICommand OpenSelectedPageCommand { get; private set; }

    /// <summary>
    /// LoadData and RegisterCommand run before AddSource, so the lists and commands already exist
    /// when this object becomes a binding source under bindName.
    /// </summary>
    private void Start()
    {
        paymentStateMsg = PlayerCharacter.Instance.PlayerMsg.PaymentState;

        LoadData();
        RegisterCommand();
        BindUtility.AddSource(this, bindName);

        // EnterPanel and ExitPanel run when the "LevelNodePanel" screen state is entered and left.
        ScreenStates.RegisterStateEvent("LevelNodePanel", EnterPanel, ExitPanel);
        ClientService.Instance.ReplyStartStoryLevelEvent += OnReplyStartStoryLevelEvent;
        ClientService.Instance.ReplyUnlockLevelPageEvent += OnReplyUnlockLevelPageEvent;
        ClientService.Instance.ReplyUnlockLevelEvent += OnReplyUnlockLevelEvent;
        ClientService.Instance.ReplyClaimLevelPageRewardEvent += OnReplyClaimLevelPageRewardEvent;
        Localization.Instance.LanguageChanged += Instance_LanguageChanged;
        paymentStateMsg.PropertyChanged += OnPaymentStateMsgPropertyChanged;
    }

    /// <summary>
    /// Reverses the subscriptions made in Start and in RegisterBookController. The book controllers
    /// are null-checked because either one may already be gone. Removing a C# handler that was
    /// never added has no effect.
    /// </summary>
    private void OnDestroy()
    {
        if (paymentStateMsg != null)
        {
            paymentStateMsg.PropertyChanged -= OnPaymentStateMsgPropertyChanged;
        }

        BindUtility.RemoveSource(this);
        ScreenStates.UnregisterStateEvent("LevelNodePanel", EnterPanel, ExitPanel);
        ClientService.Instance.ReplyUnlockLevelEvent -= OnReplyUnlockLevelEvent;
        ClientService.Instance.ReplyStartStoryLevelEvent -= OnReplyStartStoryLevelEvent;
        ClientService.Instance.ReplyUnlockLevelPageEvent -= OnReplyUnlockLevelPageEvent;
        ClientService.Instance.ReplyClaimLevelPageRewardEvent -= OnReplyClaimLevelPageRewardEvent;
        Localization.Instance.LanguageChanged -= Instance_LanguageChanged;

        if (BookController.Instance != null)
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

    /// <summary>
    /// When PackageFlag changes, every level node re-evaluates its ad-unlock state.
    /// </summary>
    private void OnPaymentStateMsgPropertyChanged(object sender, string propertyName)
    {
        if (propertyName == "PackageFlag")
        {
            foreach (var item in GameStateManager.Instance.LevelNodeList)
            {
                item.ForceRefreshPlayAdUnlockState();
            }
        }
    }

    /// <summary>
    /// Builds the empty bound lists and gives each level node and page its commands. Each lambda
    /// captures its own local copy, so a click acts on the item the command was built for.
    /// </summary>
    private void LoadData()
    {
        gsm = GameStateManager.Instance;
        bgm = BagManager.Instance;
        // curPageItem starts as the newly unlocked page, and IsUnlockPageStory is read from it at
        // the end of this method.
        if (gsm.NewUnlockPageNode != null)
        {
            curPageItem = gsm.NewUnlockPageNode;
        }

        NodeList = new ObservableList<LevelNodeInfo>();

        CardList = new ObservableList<CardItemModel>();

        foreach (var item in gsm.LevelNodeList)
        {
            LevelNodeInfo node = item;
            item.SelectCommand = new RelayCommand(() => OnClickLevelNode(node));
        }

        foreach (var item in gsm.PageNodeList)
        {
            LevelPageModel curItem = item;
            item.SkipPageCommand = new RelayCommand(() => SkipOnePage(curItem));
            item.ClaimRewardCommand = new RelayCommand(() => ClaimPageCompleteReward(curItem));
        }

        IsUnlockPageStory = curPageItem.IsUnlock;
    }

    private void RegisterCommand()
    {
        SwipeLeftCommand = new RelayCommand(SwipeLeft, CommandEnabled);
        SwipeRightCommand = new RelayCommand(SwipeRight, CommandEnabled);
        BackCommand = new RelayCommand(ExitCurrentPanel, CommandEnabled);
        CardStoryCommand = new RelayCommand(EnterPageStory, CommandEnabled);
        UnlockPageCommand = new RelayCommand(UnlockPage, CommandEnabled);
        OpenSelectedPageCommand = new RelayCommand(OpenSelectedPage, CommandEnabled);
    }

    /// <summary>
    /// Must be called by other code once BookController.Instance exists; Start does not hook these
    /// events.
    /// </summary>
    public void RegisterBookController()
    {
        BookController.Instance.PrepareNextPage += OnPrepareNextPage;
        BookController.Instance.PreparePreviousPage += OnPreparePreviousPage;
        BookController.Instance.TurningNextEnd += OnTurningNextEnd;
        BookController.Instance.TurningPreviousEnd += OnTurningPreviousEnd;
        // The opening controller is optional here. Without it, OnTurnShowFinish never runs and
        // IsOpenFinish stays false, so swipes and Back do nothing.
        if (OpenBookController.Instance != null)
        {
            OpenBookController.Instance.TurnShowFinish += OnTurnShowFinish;
        }
    }

    public bool CommandEnabled()
    {
        return !isClosingBook;
    }

    /// <summary>
    /// Turns back one page. It does nothing until the opening animation has finished, while the
    /// book is closing, or on the chapter's first page.
    /// </summary>
    private void SwipeLeft()
    {
        if (!IsOpenFinish) return;
        if (IsClosingBook) return;

        if (gsm.SelectedChapterItem.IsFirstPage())
        {
            return;
        }
        // Starts the foreground flip animation and dismisses any toast before asking the book to
        // turn.
        var fore = ScreenManager.Instance.GetPanel("LevelNodeForePanel");
        var ani = fore.GetComponent<Animator>();
        if (ani != null && ani.enabled)
        {
            ani.SetTrigger("FlipPage");
        }
        InstanceManager.Instance.toast.ForceExitToast();
        BookController.Instance.Previous();
        FlipBookGuide.Instance.ResetWaitDuration();
    }

    /// <summary>
    /// Mirror of SwipeLeft: it turns forward and stops on the chapter's last page.
    /// </summary>
    private void SwipeRight()
    {
        if (!IsOpenFinish) return;
        if (IsClosingBook) return;

        if (gsm.SelectedChapterItem.IsLastPage())
        {
            return;
        }

        var fore = ScreenManager.Instance.GetPanel("LevelNodeForePanel");
        var ani = fore.GetComponent<Animator>();
        if (ani != null && ani.enabled)
        {
            ani.SetTrigger("FlipPage");
        }
        InstanceManager.Instance.toast.ForceExitToast();
        BookController.Instance.Next();
        FlipBookGuide.Instance.ResetWaitDuration();

    }

    /// <summary>
    /// Runs only in normal-level mode. Input is switched off for the turn and switched back on in
    /// OnTurningPreviousEnd.
    /// </summary>
    private void OnPreparePreviousPage()
    {
        if (!ChapterViewModel.EnterNormalLevel) return;

        InstanceManager.Instance.eventSystem.SetActive(false);
        swipeDirection = SwipeDirection.Left;
        // FlipBookStart moves curPageItem one page back using swipeDirection, then FlipBookEnd
        // fills the lists for that page.
        FlipBookStart();
        FlipBookEnd();
        InstanceManager.Instance.levelNodeScrollPosition.ForceUpdateScrollPosition();
    }

    private void OnPrepareNextPage()
    {
        if (!ChapterViewModel.EnterNormalLevel) return;

        InstanceManager.Instance.eventSystem.SetActive(false);
        swipeDirection = SwipeDirection.Right;
        FlipBookStart();
        FlipBookEnd();
        InstanceManager.Instance.levelNodeScrollPosition.ForceUpdateScrollPosition();
    }

    /// <summary>
    /// End of a forward turn: re-enables input, tells the card controller which page is shown and
    /// ends the flip animation.
    /// </summary>
    private void OnTurningNextEnd()
    {
        if (!ChapterViewModel.EnterNormalLevel) return;

        InstanceManager.Instance.eventSystem.SetActive(true);
        if(MainMenuCardController.Instance)
        {
            MainMenuCardController.Instance.OnPageChanged(curPageItem);
        }
        var fore = ScreenManager.Instance.GetPanel("LevelNodeForePanel");
        var ani = fore.GetComponent<Animator>();
        if (ani != null && ani.enabled)
        {
            ani.SetTrigger("FlipPageEnd");
        }
        InstanceManager.Instance.levelNodeScrollPosition.ForceUpdateScrollPosition();
        // If the prepare step already filled the node list, it is not rebuilt. Otherwise, for
        // example on a page with no nodes or a locked page, FlipBookEnd runs again.
        if (nodeList.Count > 0) return;
        FlipBookEnd();
    }

    private void OnTurningPreviousEnd()
    {
        if (!ChapterViewModel.EnterNormalLevel) return;

        InstanceManager.Instance.eventSystem.SetActive(true);
        if (MainMenuCardController.Instance)
        {
            MainMenuCardController.Instance.OnPageChanged(curPageItem);
        }
        var fore = ScreenManager.Instance.GetPanel("LevelNodeForePanel");
        var ani = fore.GetComponent<Animator>();
        if (ani != null && ani.enabled)
        {
            ani.SetTrigger("FlipPageEnd");
        }
        InstanceManager.Instance.levelNodeScrollPosition.ForceUpdateScrollPosition();
        if (nodeList.Count > 0) return;
        FlipBookEnd();
    }

    /// <summary>
    /// Called when the opening animation ends. Setting IsOpenFinish here is what lets the swipe and
    /// Back commands act.
    /// </summary>
    private void OnTurnShowFinish()
    {
        if (!ChapterViewModel.EnterNormalLevel) return;

        IsOpenFinish = true;
        // Read from gsm.SelectedPageItem before FlipBookEnd, because FlipBookEnd chooses its
        // branch from isUnlockPageStory.
        IsUnlockPageStory = gsm.SelectedPageItem.IsUnlock;
        FlipBookEnd();
        if (MainMenuCardController.Instance)
        {
            MainMenuCardController.Instance.OnPageChanged(curPageItem);
        }
        PlayNewLevelNodeFx();
        InstanceManager.Instance.levelNodeScrollPosition.ForceUpdateScrollPosition();
    }

    /// <summary>
    /// Takes gsm.SelectedPageItem as the current page; if it is null, nothing changes. A locked
    /// page refreshes its text and cards but gets no level nodes. An unlocked page has both lists
    /// cleared and rebuilt by UpdatePageData.
    /// </summary>
    private void FlipBookEnd()
    {
        if (gsm.SelectedPageItem == null)
        {
            return;
        }
        curPageItem = gsm.SelectedPageItem;

        if (!isUnlockPageStory)
        {
            NotifyPropertyChanged("PageName");
            NotifyPropertyChanged("PageDesc");
            NotifyPropertyChanged("PageNumberDesc");
            NotifyPropertyChanged("UnlockPayment");
            NotifyPropertyChanged("CollectStarDesc");
            NotifyPropertyChanged("UnlockDescription");

            CardList.Clear();
            foreach (var item in curPageItem.CardList)
            {
                CardItemModel cardItem = null;
                // Card ids that are missing from BagManager's dictionary are skipped.
                if (bgm.AllCardItemDic.TryGetValue(item, out cardItem))
                {
                    CardList.Add(cardItem);
                }
            }
            if (MainMenuCardController.Instance)
            {
                MainMenuCardController.Instance.OnPageChanged(curPageItem);
            }

        }
        else
        {
            CardList.Clear();
            NodeList.Clear();
            UpdatePageData(curPageItem);
        }
    }

    /// <summary>
    /// Plays the flip sound, clears the node effect anchors and both lists, then selects the
    /// neighbouring page and records it in GameStateManager and the chapter.
    /// </summary>
    private void FlipBookStart()
    {
        PlayFlipBookAudio();
        EffectManager.Instance.SetEffectPosition("CurrentLevelNodePoint", null);
        EffectManager.Instance.SetEffectPosition("UnlockLevelNodePoint", null);
        CardList.Clear();
        NodeList.Clear();
        // One-based index of the current page. For example, with MinValue 11 and PageNumber 13 it
        // is 3; a left swipe gives 2 and a right swipe gives 4, which GetPageItemModel turns into
        // the page to show.
        int tempCurrent = curPageItem.PageNumber - gsm.SelectedChapterItem.PageRange.MinValue + 1;
        if (swipeDirection == SwipeDirection.Left)
        {
            tempCurrent--;
        }
        else if (swipeDirection == SwipeDirection.Right)
        {
            tempCurrent++;
        }
        curPageItem = gsm.SelectedChapterItem.GetPageItemModel(tempCurrent);

        gsm.SelectedPageItem = curPageItem;
        gsm.SelectedChapterItem.SelectedPageItem = curPageItem;
        IsUnlockPageStory = curPageItem.IsUnlock;
    }

    /// <summary>
    /// isOpenFinish is reset and announced before the opening animation plays, so swipes and Back
    /// stay blocked until OnTurnShowFinish.
    /// </summary>
    private void EnterPanel()
    {
        isOpenFinish = false;
        NotifyPropertyChanged("IsOpenFinish");
        UIModelManager.Instance.ActiveUIModelItem("OpenBook", true);
        OpenBookController.Instance.PlayShowingAnimation();
        PlaySelectLevelNodeFx();
        GameAudioManager gam = GameAudioManager.GetInstance();
        // This local shadows the gsm field.
        GameStateManager gsm = GameStateManager.Instance;
        if (gam != null)
        {
            // Chapters 1 to 3 fade from the main-menu music to their own theme over 0.3; any other
            // chapter leaves the music unchanged.
            switch (gsm.SelectedChapterItem.ChapterID)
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
    }

    /// <summary>
    /// Clears the level effect flags this panel set, empties both lists, hides the "OpenBook" model
    /// and fades the chapter theme back to the main-menu music.
    /// </summary>
    private void ExitPanel()
    {
        if (GameStateManager.Instance.CurrentUnlockedLevelNode != null)
        {
            GameStateManager.Instance.CurrentUnlockedLevelNode.PlayLatestLevelFx = false;
        }
        if (currentPlayFxNode != null)
        {
            currentPlayFxNode.PlayLatestLevelFx = false;
        }

        CardList.Clear();
        NodeList.Clear();
        IsOpenFinish = false;
        UIModelManager.Instance.ActiveUIModelItem("OpenBook", false);
        GameAudioManager gam = GameAudioManager.GetInstance();
        GameStateManager gsm = GameStateManager.Instance;
        if (gam != null)
        {
            switch (gsm.SelectedChapterItem.ChapterID)
            {
                case 1:
                    GameAudioManager.GetInstance().FadeAudio(0.3f, AudioName.SnowWhite_BGM, AudioName.MainMenu_BGM);
                    break;
                case 2:
                    GameAudioManager.GetInstance().FadeAudio(0.3f, AudioName.AladdinLamp_BGM, AudioName.MainMenu_BGM);
                    break;
                case 3:
                    GameAudioManager.GetInstance().FadeAudio(0.3f, AudioName.Alice_BGM, AudioName.MainMenu_BGM);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Starts closing the book; this is ignored before the book has finished opening or while it is
    /// already closing.
    /// </summary>
    private void ExitCurrentPanel()
    {
        if (!isOpenFinish)
        {
            return;
        }

        if (isClosingBook)
        {
            return;
        }

        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.OpenBook);

        // Disables every command through CommandEnabled until DoExitCurrentPanel resets the flag.
        IsClosingBook = true;
        NodeList.Clear();
        // The handler is attached before the fade-out starts, so the BookClosed event from that
        // animation is received.
        OpenBookController.Instance.BookClosed += DoExitCurrentPanel;
        OpenBookController.Instance.PlayFadeOutAnimation();
        var fore = ScreenManager.Instance.GetPanel("LevelNodePanel");
        var ani = fore.GetComponent<Animator>();
        if (ani != null && ani.enabled)
        {
            ani.SetBool("Open", false);
        }
        fore = ScreenManager.Instance.GetPanel("LevelNodeForePanel");
        ani = fore.GetComponent<Animator>();
        if (ani != null && ani.enabled)
        {
            ani.SetBool("Open", false);
        }
        if(FlipBookGuide.Instance)
        {
            FlipBookGuide.Instance.ResetWaitDuration();
        }
    }

    /// <summary>
    /// Detaches itself, so each close leaves the menu once, then clears the effect anchors and
    /// exits the current menu.
    /// </summary>
    private void DoExitCurrentPanel()
    {
        IsClosingBook = false;
        OpenBookController.Instance.BookClosed -= DoExitCurrentPanel;
        EffectManager.Instance.SetEffectPosition("CurrentLevelNodePoint", null);
        EffectManager.Instance.SetEffectPosition("UnlockLevelNodePoint", null);
        ScreenManager.Instance.ExitCurrentMenu();
    }

    /// <summary>
    /// Appends the page's nodes and known cards to the bound lists. Callers clear the lists first,
    /// because AddRange does not remove earlier entries. It then refreshes the texts, the
    /// highlighted node and the reward badge.
    /// </summary>
    private void UpdatePageData(LevelPageModel pageItem)
    {
        canPlay = true;
        nodeList.AddRange(pageItem.LevelNodeItems);
        foreach (var item in pageItem.CardList)
        {
            CardItemModel cardItem = null;
            if (bgm.AllCardItemDic.TryGetValue(item, out cardItem))
            {
                CardList.Add(cardItem);
            }
        }

        IsUnlockPageStory = pageItem.IsUnlock;
        NotifyPropertyChanged("PageName");
        NotifyPropertyChanged("PageDesc");
        NotifyPropertyChanged("PageNumberDesc");
        NotifyPropertyChanged("UnlockPayment");
        NotifyPropertyChanged("CollectStarDesc");
        NotifyPropertyChanged("UnlockDescription");
        PlaySelectLevelNodeFx();
        UpdatePageRewardInfo();
    }

    /// <summary>
    /// Flags the current unlocked node's unlock effect only when its LevelID is above the stored
    /// CurrentUnlockLevelID, then stores that LevelID. For example, with a stored 5 and a node at 6
    /// the effect plays once and 6 is stored; on the next opening 6 &lt; 6 is false, so the effect
    /// does not repeat.
    /// </summary>
    private void PlayNewLevelNodeFx()
    {
        GameStateManager gsm = GameStateManager.Instance;
        LevelNodeInfo curLevelNode = gsm.CurrentUnlockedLevelNode;
        int curUnlockLevelID = gsm.CurrentUnlockLevelID;
        if (curLevelNode == null)
        {
            return;
        }
        if (curUnlockLevelID < curLevelNode.NestLevelData.LevelID)
        {
            curLevelNode.PlayUnlockFx = true;
        }
        else
        {
            curLevelNode.PlayUnlockFx = false;
        }
        gsm.CurrentUnlockLevelID = curLevelNode.NestLevelData.LevelID;
    }

    /// <summary>
    /// Highlights the page's FxPlayNodeItem, which must not be null. Any other node that is already
    /// flagged and lies in the page's level range takes the highlight over, and the node chosen
    /// before it loses its flag. The last such node in gsm.LevelNodeList wins.
    /// </summary>
    private void PlaySelectLevelNodeFx()
    {
        GameStateManager gsm = GameStateManager.Instance;
        LevelPageModel model = gsm.SelectedChapterItem.SelectedPageItem;
        currentPlayFxNode = model.FxPlayNodeItem;
        currentPlayFxNode.PlayLatestLevelFx = true;
        foreach (var item in gsm.LevelNodeList)
        {
            if (item.PlayLatestLevelFx && (item.LevelID != currentPlayFxNode.LevelID) && JudgeNodeInPage(model.LevelRange, item.LevelID))
            {
                currentPlayFxNode.PlayLatestLevelFx = false;
                currentPlayFxNode = item;
                currentPlayFxNode.PlayLatestLevelFx = true;
            }
        }
    }

    /// <summary>
    /// Both ends of the range are inclusive. For a range of 1..10, ids 1 and 10 are inside and 11
    /// is not.
    /// </summary>
    private bool JudgeNodeInPage(IntRange range, int id)
    {
        if (range.MinValue <= id && range.MaxValue >= id)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Jumps directly to a page chosen in the page-selection box and closes that box. A null page
    /// still plays the confirm sound, but nothing else happens.
    /// </summary>
    private void SkipOnePage(LevelPageModel levelPage)
    {
        PlayConfirmAudio();

        if (levelPage == null)
        {
            return;
        }
        gsm.SelectedPageItem = levelPage;
        gsm.SelectedChapterItem.SelectedPageItem = levelPage;
        curPageItem = levelPage;
        IsUnlockPageStory = curPageItem.IsUnlock;
        FlipBookEnd();
        if (MainMenuCardController.Instance)
        {
            MainMenuCardController.Instance.OnPageChanged(curPageItem);
        }
        InstanceManager.Instance.levelNodeScrollPosition.ForceUpdateScrollPosition();
        MessageBoxManager.Instance.Close("SelectPageMessageBox", true);
    }

    /// <summary>
    /// Sends the start-level request. OnReplyStartStoryLevelEvent later reads the curLevelNode
    /// stored here to know which level to load.
    /// </summary>
    private void OnClickLevelNode(LevelNodeInfo levelNode)
    {
        PlayConfirmAudio();
        if (ClientService.Instance == null)
        {
            return;
        }

        ClientService.Instance.ServerService.StartStoryLevel(levelNode.LevelID);

        curLevelNode = levelNode;
        curPageItem.SelectedNodeItem = levelNode;
        FlipBookGuide.Instance.ResetWaitDuration();
    }

    /// <summary>
    /// If the page's story cannot be opened, shows the localized text with id 972 as a toast
    /// instead of the story panel.
    /// </summary>
    private void EnterPageStory()
    {
        if (IsClosingBook) return;

        PlayChangePanelAudio();
        if (!curPageItem.CanOpenStoryPanel)
        {
            string str = Localization.Instance.Get(972);
            InstanceManager.Instance.toast.ShowGeneralText(str);
            return;
        }
        InstanceManager.Instance.cardStory.UpdateStoryContext(curPageItem);
    }

    /// <summary>
    /// Shows the page-selection box for the selected chapter. Its page commands lead back to
    /// SkipOnePage.
    /// </summary>
    private void OpenSelectedPage()
    {
        PlayConfirmAudio();
        InstanceManager.Instance.selectedPage.Show(gsm.SelectedChapterItem);
        FlipBookGuide.Instance.ResetWaitDuration();
    }

    /// <summary>
    /// Only sends the request. The page is refreshed in OnReplyUnlockLevelPageEvent after a
    /// successful reply.
    /// </summary>
    private void UnlockPage()
    {
        PlayConfirmAudio();

        ClientService.Instance.ServerService.UnlockLevelPage(curPageItem.PageID);
    }

    /// <summary>
    /// Localizes the pages again before raising the text notifications, so bindings read the new
    /// strings; then the cards are localized again.
    /// </summary>
    private void Instance_LanguageChanged()
    {
        foreach (var item in gsm.PageNodeList)
        {
            item.OnLocalize();
        }

        NotifyPropertyChanged("PageName");
        NotifyPropertyChanged("PageDesc");
        NotifyPropertyChanged("PageNumberDesc");
        NotifyPropertyChanged("UnlockPayment");
        NotifyPropertyChanged("CollectStarDesc");
        NotifyPropertyChanged("UnlockDescription");
        foreach (var item in bgm.CardItemList)
        {
            item.OnLocalize();
        }
    }

    /// <summary>
    /// On success: sound, unlockPageEvent, input off and lists cleared. After unlockPageDuration
    /// the ripple and unlock effect start. After a further unlockPagePlayFxDuration the effect
    /// stops, the page is rebuilt and input returns.
    /// </summary>
    private void OnReplyUnlockLevelPageEvent(LevelResult result)
    {
        if (result != LevelResult.Success) return;

        PlayUnlockPageAudio();

        unlockPageEvent.Invoke(true);

        InstanceManager.Instance.eventSystem.SetActive(false);

        CardList.Clear();
        NodeList.Clear();
        base.StartCoroutine(DelayExecute(unlockPageDuration, () =>
        {
            RippleEffect.Instance.Play();
            IsPlayUnlockPageFx = true;

            base.StartCoroutine(DelayExecute(unlockPagePlayFxDuration, () =>
            {
                IsPlayUnlockPageFx = false;
                IsUnlockPageStory = curPageItem.IsUnlock;
                UpdatePageData(curPageItem);

                InstanceManager.Instance.eventSystem.SetActive(true);
                InstanceManager.Instance.levelNodeScrollPosition.ForceUpdateScrollPosition();

            }));

        }));

    }

    /// <summary>
    /// On success, records the clicked node's scene and config in GlobalManager, marks the node as
    /// selected, sets the normal level type and opens the scene. It then clears the highlight flag.
    /// </summary>
    private void OnReplyStartStoryLevelEvent(LevelResult result)
    {
        if (result != LevelResult.Success) return;

        GlobalManager globalManager = GlobalManager.Instance;
        globalManager.nextSceneName = curLevelNode.SceneAssetName;
        globalManager.levelData.levelConfigID = curLevelNode.AssetName;
        GameStateManager.Instance.SelectedLevelNode = curLevelNode;
        EndlessLevelDataContainer.Instance.levelType = LevelType.NormalLevel;
        SceneChangeController.Instance.OpenLevel(globalManager.nextSceneName);

        if (currentPlayFxNode != null)
        {
            currentPlayFxNode.PlayLatestLevelFx = false;
        }
    }


    /// <summary>
    /// Handle of the scheduled timeout, kept so StopUnlockLevelTimeout can cancel it.
    /// </summary>
    System.Collections.IEnumerator timeoutTask;
    /// <summary>
    /// After 10 seconds, StopUnlockLevelTimeout clears the clicked node's waitingUnlockReply flag
    /// in case no reply arrived.
    /// </summary>
    public void StartUnlockLevelTimeout()
    {
        timeoutTask = TimeService.Instance.CreateScheduledAction(StopUnlockLevelTimeout, System.TimeSpan.FromSeconds(10));
        TimeService.Instance.StartTask(timeoutTask);
    }
    /// <summary>
    /// Reached both from the timeout and from the unlock reply. Nulling the handle makes a second
    /// call skip the task stop.
    /// </summary>
    private void StopUnlockLevelTimeout()
    {
        if (curLevelNode != null)
        {
            curLevelNode.waitingUnlockReply = false;
        }
        if (timeoutTask != null)
        {
            TimeService.Instance.StopTask(timeoutTask);
            timeoutTask = null;
        }
    }

    /// <summary>
    /// Any reply, successful or not, ends the waiting state and cancels the timeout. Only success
    /// refreshes the highlighted node.
    /// </summary>
    private void OnReplyUnlockLevelEvent(LevelResult result)
    {
        if (curLevelNode!=null)
        {
            curLevelNode.waitingUnlockReply = false;
        }

        StopUnlockLevelTimeout();

        if (result != LevelResult.Success) return;
        PlaySelectLevelNodeFx();
    }

    /// <summary>
    /// WaitForSeconds uses scaled game time, so Time.timeScale lengthens or shortens the delay. The
    /// parameter shadows the delayTime field.
    /// </summary>
    private IEnumerator DelayExecute(float delayTime, System.Action callback)
    {
        yield return new WaitForSeconds(delayTime);

        if (callback != null)
        {
            callback();
        }
    }

    private enum SwipeDirection
    {
        None,
        Left,
        Right
    }

    private void PlayChangePanelAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.ChangePanel, this);
    }

    private void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
    }

    private void PlayFlipBookAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.FlipBook, this);
    }

    private void PlayUnlockPageAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.UnlockStory);
    }

    /// <summary>
    /// A page with all stars whose reward is still unclaimed sends a claim request and records the
    /// page for the reply. Any other page only previews its reward, and Character rewards pass true
    /// to the preview.
    /// </summary>
    private void ClaimPageCompleteReward(LevelPageModel item)
    {
        if (item.IsFullStar && !item.NestState.ClaimFlag)
        {
            pendingClaimItem = item;
            ClientService.Instance.ServerService.ClaimLevelPageReward(item.PageID);
        }
        else
        {
            PageRewardPreviewViewModel rewardPreview = InstanceManager.Instance.rewardPreview;
            RewardItemModel rewardItem = new RewardItemModel(item.NestLevelPageData.CompleteReward);
            if (rewardItem.ItemType == ItemType.Character)
            {
                rewardPreview.PreviewItem(rewardItem, true);
            }
            else
            {
                rewardPreview.PreviewItem(rewardItem,false);
            }
        }
    }

    /// <summary>
    /// Does nothing without a pending claim or on failure. On success it updates the page's reward
    /// state, shows the item popup that matches the reward type, plays the coin sound and recounts
    /// the badge.
    /// </summary>
    private void OnReplyClaimLevelPageRewardEvent(LevelResult result)
    {
        if (pendingClaimItem == null)
        {
            return;
        }
        if (result != LevelResult.Success)
        {
            return;
        }

        pendingClaimItem.UpdateCompleteRewardState();
        NewCollectItemViewModel newCollect = NewCollectItemViewModel.Instance;
        RewardItemModel rewardItem = new RewardItemModel(pendingClaimItem.NestLevelPageData.CompleteReward);
        if (rewardItem.ItemType == ItemType.Character)
        {
            newCollect.EnableNewCharacterItem(rewardItem.IconName, rewardItem.Name, rewardItem.Count, rewardItem.Desc);
        }
        else
        {
            newCollect.EnableNewBoughtItem(rewardItem.IconName, rewardItem.Name, rewardItem.Count, rewardItem.Desc);
        }

        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
        UpdatePageRewardInfo();
    }
    
    /// <summary>
    /// Counts the selected chapter's pages whose IsShake is true. For example, 2 such pages give
    /// PageRewardAmount 2 and HavePageReward true, while 0 pages hide the badge.
    /// </summary>
    private void UpdatePageRewardInfo()
    {
        int count = 0;
        foreach (var item in gsm.SelectedChapterItem.LevelPageItems)
        {
            if (item.IsShake)
            {
                count += 1;
            }
        }
        PageRewardAmount = count;
        HavePageReward = count > 0;
    }
}
