/*
 * Runs the end-of-level result screen. Three entry points lead into it: OnGetCard, NormalSuccess
 * and LevelFail. Each fills the data-bound properties and picks which star objects, reward
 * animators and menu animator the nested states will use, then switches the hierarchical state
 * machine that Start builds and Update ticks every frame. The card path runs CardFlyInState and
 * then the config-named states. The NextStep command starts FadeOutState and CardMoveTopState.
 * Every result path waits in WaitMenuAnimationState and may then count stars and gold in
 * StarDownState. Bound commands load scenes or send server requests, whose replies come back
 * through ClientService events subscribed in Start and removed in OnDestroy.
 */
using Gravity;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;
using UnityEngine.UI;

public class InGameCardController : BindableMonoBehaviour
{
    /// <summary>
    /// Name under which Start registers this object as a source with BindingManager, so views can
    /// bind to its properties and commands.
    /// </summary>
    private const string BindName = "InGameCardController";
    
    private const float ChangeSenceDelayAudio = 0.3f;

    /// <summary>
    /// Passed to the HierarchicalStateMachine constructor in Start.
    /// </summary>
    public bool enableDebug;
    /// <summary>
    /// Camera used to turn the card's screen position into world space in OnGetCard, and the card's
    /// world position back into screen space in GoToNextLevel.
    /// </summary>
    public Camera uiCamera;
    public float planeDistance;
    /// <summary>
    /// Shown only on the success paths (OnGetCard and NormalSuccess); LevelFail leaves it as it is.
    /// </summary>
    public GameObject mask;
    /// <summary>
    /// Length of the FadeOutState timer, read once when that state is built in Start.
    /// </summary>
    public float fadeOutDuration;
    public CardFlyInConfig cardFlyInConfig;
    public ScaleConfig currentScaleConfig;
    public AlphaFadeConfig alphaFadeConfig;
    public CardMoveTopConfig cardMoveTopConfig;
    /// <summary>
    /// Card-result star objects. OnGetCard copies this array into stars, and StarDownState indexes
    /// it from 0 up to StarCount - 1, so it needs at least that many entries.
    /// </summary>
    public GameObject[] cardStars;
    /// <summary>
    /// Star objects for normal story levels, chosen by NormalSuccess.
    /// </summary>
    public GameObject[] normalStars;
    /// <summary>
    /// Star objects for daily levels, chosen by NormalSuccess.
    /// </summary>
    public GameObject[] dailyStars;
    /// <summary>
    /// Per-star reward pop-up animators for the card result. StarDownState only shows the ones
    /// whose goal bit is clear.
    /// </summary>
    public Animator[] cardRewards;
    /// <summary>
    /// Per-star reward animators used by NormalSuccess for every mode.
    /// </summary>
    public Animator[] normalRewards;
    /// <summary>
    /// Seconds between star reveals in StarDownState. It also forms part of that state's total gold
    /// count-up time.
    /// </summary>
    public float starDownDuration;
    public GameObject normalModeRoot;
    public GameObject endlessModeRoot;
    public GameObject dailyModeRoot;
    /// <summary>
    /// Receives the scene's pitfall sprite when LevelFail reports a pitfall collision.
    /// </summary>
    public Image pitfallIcon;
    /// <summary>
    /// Menu animator that LevelFail hands to WaitMenuAnimationState.
    /// </summary>
    public Animator failAnimator;
    /// <summary>
    /// Hidden when an endless retry is refused because no challenges remain.
    /// </summary>
    public GameObject contentRoot;

    /// <summary>
    /// Builds the localized chapter progress text from the stars earned against the chapter's
    /// total. CeilToInt rounds up, so 8 of 30 stars gives 26.67 and shows "27%". Any count at or
    /// above the total shows "100%" without dividing, which also covers a chapter whose total is 0.
    /// Without external data the text is empty.
    /// </summary>
    public string ChapterProgress
    {
        get
        {
            if (!InGameGameData.Instance.UseExternal)
            {
                return string.Empty;
            }
            var chapter = GameStateManager.Instance.SelectedChapterItem;
            var starNumber = chapter.NestState.LevelChapterStarNumber;
            var total = chapter.TotalStarAmount;
            string percent = null;
            if (starNumber < total)
            {
                var progress = Mathf.Clamp01((float) starNumber / (float) total);
                var percentNumber = Mathf.CeilToInt(progress * 100f);
                percent = string.Format("{0}%", percentNumber);
            }
            else
            {
                percent = "100%";
            }
            return string.Format(Localization.Instance.Get(1065), percent);
        }
    }

    /// <summary>
    /// The only level ID on which the ad hint hand can appear.
    /// </summary>
    private static readonly int AdsTutorialLevelID = 1;
    /// <summary>
    /// Refreshed by CommandEnabled each time a command's can-execute check runs, so it tracks
    /// whether the machine is in IdleState.
    /// </summary>
    private bool adsCanEnable;

    /// <summary>
    /// The setter raises a change for EnableAdsHand rather than for itself, because that derived
    /// property is what views bind to. It only raises the change when the value actually changes.
    /// </summary>
    public bool AdsCanEnable
    {
        get { return adsCanEnable; }
        set
        {
            if (adsCanEnable != value)
            {
                adsCanEnable = value;
                NotifyPropertyChanged("EnableAdsHand");
            }
        }
    }

    /// <summary>
    /// True only with external data, on the tutorial level, while commands are enabled and before
    /// an ad has finished on this screen.
    /// </summary>
    public bool EnableAdsHand
    {
        get
        {
            if (InGameGameData.Instance.UseExternal)
            {
                var levelId = GameStateManager.Instance.SelectedLevelNode.LevelID;
                if (levelId == AdsTutorialLevelID)
                {
                    return adsCanEnable && !adsViewed;
                }
            }
            return false;
        }
    }

    public bool EnableAdsInfo
    {
        get { return true; }
    }

    /// <summary>
    /// Bitmask of the goals this level had already reached, read in Start. Only the stars whose bit
    /// is clear add their reward to AdsRewardCount. Without external data it keeps its default
    /// value, so every bit counts as clear.
    /// </summary>
    private LevelGoalFlag goalFlag;

    /// <summary>
    /// Set by the three entry points. WaitMenuAnimationState reads it to choose between the failure
    /// exit and the star count-up.
    /// </summary>
    private bool levelFail;

    /// <summary>
    /// This and the bindable properties below store through SetProperty under their own name, so
    /// bound views update when the value changes.
    /// </summary>
    public int CurrentRecordLevel
    {
        get { return currentRecordLevel; }
        set { this.SetProperty(ref currentRecordLevel, value, "CurrentRecordLevel"); }
    }
    private int currentRecordLevel;

    public int OldRecordLevel
    {
        get { return oldRecordLevel; }
        set { this.SetProperty(ref oldRecordLevel, value, "OldRecordLevel"); }
    }
    private int oldRecordLevel;

    public bool IsSurpassRecord
    {
        get { return isSurpassRecord; }
        set { this.SetProperty(ref isSurpassRecord, value, "IsSurpassRecord"); }
    }
    private bool isSurpassRecord;

    /// <summary>
    /// Endless reward text, written as "x" followed by the amount by InitAdsRewardInfo.
    /// </summary>
    public string EndlessRewardCount
    {
        get { return endlessRewardCount; }
        set { this.SetProperty(ref endlessRewardCount, value, "EndlessRewardCount"); }
    }
    private string endlessRewardCount;

    public int AdsRewardCount
    {
        get { return adsRewardCount; }
        set { this.SetProperty(ref adsRewardCount, value, "AdsRewardCount"); }
    }
    private int adsRewardCount;

    /// <summary>
    /// Ads still playable for level success: the configured play count minus the views so far. For
    /// example, 3 plays and 1 view give 2. CanViewAds enables the button only when this is above 0.
    /// Without external data it reports 1.
    /// </summary>
    public int RemainAdsCount
    {
        get
        {
            if (!InGameGameData.Instance.UseExternal)
            {
                return 1;
            }
            var stateMsg = GameStateManager.Instance.StateMsg;
            var categoryName = AdCategory.ClearLevelSuccess.ToString();
            var itemState = stateMsg.AdItemStates[categoryName];
            var itemData = GameDataSet.Instance.GetAdvertisementItemData(categoryName);
            return itemData.PlayAdCount - itemState.ViewCount;
        }
    }

    public string AdsRewardIcon
    {
        get { return adsRewardIcon; }
        set { this.SetProperty(ref adsRewardIcon, value, "AdsRewardIcon"); }
    }
    private string adsRewardIcon;

    /// <summary>
    /// Recomputed each time CanViewAds runs, and bound so the view can show the ad button as
    /// active.
    /// </summary>
    public bool EnableRotateAds
    {
        get { return enableRotateAds; }
        set { this.SetProperty(ref enableRotateAds, value, "EnableRotateAds"); }
    }
    private bool enableRotateAds;

    public string RewardTitle
    {
        get { return rewardTitle; }
        set { this.SetProperty(ref rewardTitle, value, "RewardTitle"); }
    }
    private string rewardTitle;

    public string RewardDesc
    {
        get { return rewardDesc; }
        set { this.SetProperty(ref rewardDesc, value, "RewardDesc"); }
    }
    private string rewardDesc;

    public bool RewardFactorEnabled
    {
        get { return rewardFactorEnabled; }
        set { this.SetProperty(ref rewardFactorEnabled, value, "RewardFactorEnabled"); }
    }
    private bool rewardFactorEnabled;

    /// <summary>
    /// Set only by LevelFail for a pitfall collision, alongside the pitfall icon and reason.
    /// </summary>
    public bool IsPitfallFail
    {
        get { return isPitfallFail; }
        set { this.SetProperty(ref isPitfallFail, value, "IsPitfallFail"); }
    }
    private bool isPitfallFail;

    /// <summary>
    /// Shown currency. Start fills it from the player's diamonds (0 when no player message exists),
    /// a finished ad refreshes it, and StarDownState animates it toward the server value.
    /// </summary>
    public long GoldCount
    {
        get { return goldCount; }
        set { this.SetProperty(ref goldCount, value, "GoldCount"); }
    }
    private long goldCount;
    
    public string CardName
    {
        get { return cardName; }
        set { this.SetProperty(ref cardName, value, "CardName"); }
    }
    private string cardName;

    public string CardDesc
    {
        get { return cardDesc; }
        set { this.SetProperty(ref cardDesc, value, "CardDesc"); }
    }
    private string cardDesc;

    public string FailReason
    {
        get { return failReason; }
        set { this.SetProperty(ref failReason, value, "FailReason"); }
    }
    private string failReason;

    public string TargetTitle
    {
        get { return targetTitle; }
        set { this.SetProperty(ref targetTitle, value, "TargetTitle"); }
    }
    private string targetTitle;

    public int TargetValue
    {
        get { return targetValue; }
        set { this.SetProperty(ref targetValue, value, "TargetValue"); }
    }
    private int targetValue;

    public string CompleteTitle
    {
        get { return completeTitle; }
        set { this.SetProperty(ref completeTitle, value, "CompleteTitle"); }
    }
    private string completeTitle;

    public int CompleteCount
    {
        get { return completeCount; }
        set { this.SetProperty(ref completeCount, value, "CompleteCount"); }
    }
    private int completeCount;

    public long DreamFragment
    {
        get { return dreamFragment; }
        set { this.SetProperty(ref dreamFragment, value, "DreamFragment"); }
    }
    private long dreamFragment;

    /// <summary>
    /// Copied from GamePlayStateController in OnGetCard. GoToNextLevel reads it to carry the card
    /// fly-in into the main menu scene.
    /// </summary>
    public bool FirstGotCard
    {
        get { return firstGotCard; }
        set { this.SetProperty(ref firstGotCard, value, "FirstGotCard"); }
    }
    private bool firstGotCard;

    /// <summary>
    /// True exactly while WaitState is active.
    /// </summary>
    public bool EnableInputMask
    {
        get { return enableInputMask; }
        set { this.SetProperty(ref enableInputMask, value, "EnableInputMask"); }
    }
    private bool enableInputMask;

    #region Command

    /// <summary>
    /// All of these are created in Start. ResetLevel, MainMenu and NextLevel can execute only in
    /// IdleState, and Ads also needs a remaining ad count; NextStep and MoreItems have no guard.
    /// </summary>
    public ICommand NextStep { get; set; }
    public ICommand ResetLevel { get; set; }
    public ICommand MainMenu { get; set; }
    public ICommand NextLevel { get; set; }
    public ICommand Ads { get; set; }
    public ICommand MoreItems { get; set; }

    #endregion

    /// <summary>
    /// Created in Start, so Update and the entry points need Start to have run first.
    /// </summary>
    private HierarchicalStateMachine hsm;

    /// <summary>
    /// Awake sets it and OnDisable clears it. Instance falls back to FindObjectOfType when the
    /// field is null or refers to a destroyed object, since Unity's bool test treats destroyed
    /// objects as false.
    /// </summary>
    private static InGameCardController instance = null;
    public static InGameCardController Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<InGameCardController>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Star objects for the current result, picked by OnGetCard or NormalSuccess and revealed by
    /// StarDownState.
    /// </summary>
    private GameObject[] stars;

    /// <summary>
    /// Reward pop-up animators that go with the stars array, matched by the same index.
    /// </summary>
    private Animator[] starRewards;

    /// <summary>
    /// The animator WaitMenuAnimationState watches. GoToNextLevel also fires FadeOut on it when
    /// carrying a first card out.
    /// </summary>
    private Animator currentMenuAnimator;

    /// <summary>
    /// Set once a level-success ad finishes, which turns off the ad hint hand.
    /// </summary>
    private bool adsViewed;

    private int rewardCount;

    /// <summary>
    /// Hash of the "MoveIn" tag. While layer 0 of the menu animator is in a state with this tag,
    /// WaitMenuAnimationState keeps waiting.
    /// </summary>
    private static readonly int MenuAnimationTag = Animator.StringToHash("MoveIn");

    /// <summary>
    /// Set when the player moves on, so CanViewAds returns false from then on and the ad button
    /// cannot start an ad during the scene change.
    /// </summary>
    private bool gotoNextLevel;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Builds the state machine, commands and event subscriptions. Other code switches states by
    /// strings equal to these class names (such as "FadeOutState" and the nextStateName fields in
    /// the configs), so those strings and this list have to stay in step.
    /// </summary>
    private void Start()
    {
        hsm = new HierarchicalStateMachine(enableDebug, gameObject);

        var states = new System.Collections.Generic.List<IState>();
        states.Add(new IdleState(this, hsm));
        states.Add(new CardFlyInState(this, hsm));
        states.Add(new ScaleState(this, hsm));
        states.Add(new AlphaFadeState(this, hsm));
        states.Add(new CardMoveTopState(this, hsm));
        states.Add(new WaitState(this, hsm));
        states.Add(new FadeOutState(this, hsm));
        states.Add(new WaitMenuAnimationState(this, hsm));
        states.Add(new StarDownState(this, hsm));
        hsm.Init(states, "IdleState");

        NextStep= new RelayCommand(MoveNextStep);
        ResetLevel = new RelayCommand(ResetLevelCommand, CommandEnabled);
        MainMenu = new RelayCommand(GoToMainMenuCommand, CommandEnabled);
        NextLevel = new RelayCommand(GoToNextLevelCommand, CommandEnabled);
        Ads = new RelayCommand(ViewAdsCommand, CanViewAds);
        MoreItems = new RelayCommand(MoreItemsCommand);
        GoldCount = PlayerCharacter.Instance.PlayerMsg != null ? PlayerCharacter.Instance.PlayerMsg.Diamond : 0;
        BindingManager.Instance.AddSource(this, BindName);
        ClientService.Instance.ReplyViewAdEvent += OnReplyViewAdEvent;
        // Without external data goalFlag keeps its default.
        if (InGameGameData.Instance.UseExternal)
        {
            goalFlag = GameStateManager.Instance.SelectedLevelNode.NestLevelStateMsg.GoalFlag;
        }
        // Replies to the endless and daily start requests sent by DoResetLevel and GoToNextLevel
        // arrive through these events.
        ClientService.Instance.ReplyStartEndlessLevelEvent += Instance_ReplyStartEndlessLevelEvent;
        ClientService.Instance.ReplyStartDailyLevelEvent += OnReplyStartDailyLevelEvent;
    }

    /// <summary>
    /// Handles the reply to StartDailyLevel. A failed start returns to the main menu. On success it
    /// points GlobalManager, the selected node and the level container at the daily level, and then
    /// loads its scene. levelId must be present in both LevelNodeDic and DailyLevelItemDic.
    /// </summary>
    private void OnReplyStartDailyLevelEvent(LevelResult result, int levelId)
    {
        if (result != LevelResult.Success)
        {
            GoToMainMenuCommand();
        }
        else
        {
            var gameStateManager = GameStateManager.Instance;
            var levelNode = gameStateManager.LevelNodeDic[levelId];
            var globalManger = GlobalManager.Instance;
            globalManger.nextSceneName = levelNode.SceneAssetName;
            globalManger.levelData.levelConfigID = levelNode.AssetName;
            GameStateManager.Instance.SelectedLevelNode = levelNode;
            EndlessLevelDataContainer.Instance.LevelName = gameStateManager.DailyLevelItemDic[levelId].ItemName;
            EndlessLevelDataContainer.Instance.levelType = LevelType.DailyLevel;
            SceneChangeController.Instance.OpenLevel(globalManger.nextSceneName);
        }
    }

    /// <summary>
    /// Handles the reply to an endless retry. Success loads the level; a not-ready ad shows a
    /// toast; any other result does nothing here.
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

    /// <summary>
    /// Prepares the level container for the next endless run and opens its scene. A difficulty
    /// outside the three listed cases leaves currentDifficulty as it was. The container's
    /// StartEndlessLevel supplies the node whose scene and asset names are written to GlobalManager
    /// before loading.
    /// </summary>
    private void StartEndlessLevel()
    {
        EndlessLevelDataContainer.Instance.levelType = LevelType.EndlessLevel;
        var endlessLevel = GameStateManager.Instance.EndlessLevelDic[EndlessLevelDataContainer.Instance.currentLevelID];

        switch (endlessLevel.LevelData.Difficulty)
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
        EndlessLevelDataContainer.Instance.currentLevelID = endlessLevel.LevelData.ItemID;
        EndlessLevelDataContainer.Instance.oldRecordLevel = endlessLevel.RecordLevel;

        LevelNodeInfo currentLevel = EndlessLevelDataContainer.Instance.StartEndlessLevel();

        var globlal = GlobalManager.Instance;
        globlal.nextSceneName = currentLevel.SceneAssetName;
        globlal.levelData.levelConfigID = currentLevel.AssetName;
        GameStateManager.Instance.SelectedLevelNode = currentLevel;

        SceneChangeController.Instance.OpenLevel(globlal.nextSceneName);
    }

    /// <summary>
    /// Reacts only to finished ads outside the native category, and then only to the level-success
    /// category. It plays a coin sound, hides the hint hand, reloads gold from the player, and
    /// notifies StarFlyController.
    /// </summary>
    private void OnReplyViewAdEvent(ViewAdResult result, ViewAdReplyMessage message)
    {
        if (message.Category == AdCategory.NativeAd)
        {
            return;
        }
		if (result != ViewAdResult.Finished)
        {
            return;
        }
        if (message.Category == AdCategory.ClearLevelSuccess)
        {
            if(GameAudioManager.GetInstance()){
                GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
            }
            adsViewed = true;
            NotifyPropertyChanged("EnableAdsHand");
            GoldCount = PlayerCharacter.Instance.Diamond;
            if (FirstGotCard)
            {
            }
            else
            {
                if (GamePlayStateController.Instance.ContainsCard())
                {
                    StarFlyController.Instance.OnAdsViewDone(false);
                }
                else
                {
                    StarFlyController.Instance.OnAdsViewDone(false);
                }
            }
            // The reward pop-up is shown only when the first entry is currency. Its amounts are
            // summed over every currency entry, while the name and icon come from the first entry.
            // For example, currency 50, an item and currency 20 give 70.
            if (message.EntryList.Count > 0 && message.EntryList[0].ItemType == ItemType.Currency)
            {
                var totalCount = 0;
                foreach (var reward in message.EntryList)
                {
                    if (reward.ItemType != ItemType.Currency)
                    {
                        continue;
                    }
                    totalCount += reward.Amount;
                }
                var currencyData = GameDataSet.Instance.GetCurrencyItemData(message.EntryList[0].ItemID);
                NewCollectItemViewModel.Instance.EnableNewBoughtItem(currencyData.IconName, currencyData.Name, totalCount, currencyData.Description);
            }
            // Raising RemainAdsCount lets bound views and the Ads command re-read the lowered
            // count.
            NotifyPropertyChanged("RemainAdsCount");
        }
    }

    /// <summary>
    /// Removes every handler added in Start and unregisters the binding source, so replies arriving
    /// after this object is gone are not delivered to it.
    /// </summary>
    private void OnDestroy()
    {
        ClientService.Instance.ReplyViewAdEvent -= OnReplyViewAdEvent;
        ClientService.Instance.ReplyStartEndlessLevelEvent -= Instance_ReplyStartEndlessLevelEvent;
        ClientService.Instance.ReplyStartDailyLevelEvent -= OnReplyStartDailyLevelEvent;
        BindingManager.Instance.RemoveSource(this);
    }

    /// <summary>
    /// Clearing the static makes the next Instance access search the scene again.
    /// </summary>
    private void OnDisable()
    {
        instance = null;
    }

    private void Update()
    {
        hsm.Update();
    }

    /// <summary>
    /// Bound to NextStep. It moves straight to FadeOutState without checking the current state.
    /// </summary>
    private void MoveNextStep()
    {
        PlayChangePanelAudio();
        hsm.ChangeState("FadeOutState");
    }

    /// <summary>
    /// Besides answering can-execute, this updates AdsCanEnable and with it EnableAdsHand. The
    /// answer is true only while the machine is in IdleState, so the buttons stay disabled during
    /// animations.
    /// </summary>
    private bool CommandEnabled()
    {
        AdsCanEnable = hsm.In("IdleState");
        return AdsCanEnable;
    }

    private void ResetLevelCommand()
    {
        PlayChangePanelAudio();
        DoResetLevel();
    }

    /// <summary>
    /// Queues MainMenuPanel then ShopPanel for the main menu scene, clearing any earlier queue
    /// first. It also records the current level so that menu can return to it.
    /// </summary>
    private void MoreItemsCommand()
    {
        if (GlobalManager.Instance.panelNames != null)
        {
            GlobalManager.Instance.panelNames.Clear();
        }

        var panelNames = new System.Collections.Generic.List<string> ();
        panelNames.Add("MainMenuPanel");
        panelNames.Add("ShopPanel");

        GlobalManager.Instance.panelNames = panelNames;
        GlobalManager.Instance.enterAdShop = false;

        GameStateManager.Instance.lastCachedLevelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
        SceneChangeController.Instance.OpenLevel("MainMenu");
    }

    /// <summary>
    /// For endless runs with challenges left, it asks the server to start again and waits for the
    /// reply handler. Without challenges, it hides this screen and the fail view and opens the
    /// endless challenge message box. For other levels it restarts locally, sends a replay
    /// analytics event keyed "Level" plus the ID, and reopens GlobalManager's nextSceneName.
    /// </summary>
    private void DoResetLevel()
    {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
        {
            var endlessLevel = GameStateManager.Instance.EndlessLevelDic[EndlessLevelDataContainer.Instance.currentLevelID];
            if (endlessLevel.IsChallengeCountValid)
            {
                ClientService.Instance.ServerService.StartEndlessLevel(endlessLevel.LevelData.ItemID);
            }
            else
            {
                contentRoot.SetActive(false);
                GamePlayStateController.Instance.EnableFailView = false;
                MessageBoxManager.Instance.Open("EndlessChallengeMessageBox", new MessageBoxManager.MessageBoxArgs());
            }
        }
        else
        {
            var levelId = GameStateManager.Instance.SelectedLevelNode.LevelID;
            LocalServerService.Instance.StartStoryLevel(levelId);
            var data = new System.Collections.Generic.Dictionary<string, string>();
            data.Add("Level" + levelId, "1");
            AnalyticsManager.Instance.SendEvent(EventNameID.ReplayLevel, data);
            var globlal = GlobalManager.Instance;
            SceneChangeController.Instance.OpenLevel(globlal.nextSceneName);
        }
    }

    private void GoToMainMenuCommand()
    {
        PlayChangePanelAudio();
        GoToMainMenu();
    }

    /// <summary>
    /// Builds the panel queue for the main menu scene, always starting with MainMenuPanel. An
    /// endless run caches its level and adds EndlessForePanel. A story level caches its ID and adds
    /// LevelNodePanel only while the endless chapter is not unlocked. A daily level adds nothing
    /// more.
    /// </summary>
    private void GoToMainMenu()
    {
        if (GlobalManager.Instance.panelNames != null)
        {
            GlobalManager.Instance.panelNames.Clear();
        }

        var panelNames = new System.Collections.Generic.List<string>();
        panelNames.Add("MainMenuPanel");
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
        {
            GameStateManager.Instance.chacedEndlessLevel = EndlessLevelDataContainer.Instance.currentLevelID;
            panelNames.Add("EndlessForePanel");
        }
        else if (EndlessLevelDataContainer.Instance.levelType != LevelType.DailyLevel)
        {
            GameStateManager.Instance.lastCachedLevelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
            if (GameStateManager.Instance.EndlessChapter.UnlockState != LevelUnlockState.Unlock)
            {
                panelNames.Add("LevelNodePanel");
            }
        }
        GlobalManager.Instance.panelNames = panelNames;

        SceneChangeController.Instance.OpenLevel("MainMenu");
    }

    /// <summary>
    /// Sets gotoNextLevel before anything else, so the Ads command is disabled for the rest of the
    /// transition.
    /// </summary>
    private void GoToNextLevelCommand()
    {
        gotoNextLevel = true;
        PlayChangePanelAudio();
        GoToNextLevel();
    }

    /// <summary>
    /// True only when the list is non-empty and no daily mission is Uncompleted. The loop stops at
    /// the first Uncompleted mission. For example, states Completed, Uncompleted, Completed return
    /// false, and an empty list returns false.
    /// </summary>
    private bool CheckDailyLevelState()
    {
        var hasMission = false;
        var gameStateManager = GameStateManager.Instance;
        foreach (var item in gameStateManager.DailyLevelItems)
        {
            if (item.NestMissionMsg.State != MissionState.Uncompleted)
            {
                hasMission = true;
            }
            else
            {
                hasMission = false;
                break;
            }
        }
        return hasMission;
    }

    /// <summary>
    /// Daily levels either return to the menu once all missions are done, or ask the server for the
    /// next daily level. Story levels go three ways: a first-time card flies into the main menu,
    /// another card result opens the level node panel, and otherwise the next level is started.
    /// </summary>
    private void GoToNextLevel()
    {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.DailyLevel)
        {
            if (CheckDailyLevelState())
            {
                GoToMainMenuCommand();
            }
            else
            {
                ClientService.Instance.ServerService.StartDailyLevel();
            }
        }
        else
        {
            if (FirstGotCard)
            {
                // Hands the card over to the next scene. Its on-screen size is sizeDelta times the
                // target point's x scale, so (200, 300) at scale 0.5 becomes (100, 150). The
                // screen position is flattened to z 0, and the local card and effect are hidden so
                // only the handed-over copy stays visible.
                var listTran = cardFlyInConfig.moveItem as RectTransform;
                var cardIcon = listTran.GetComponent<Image>();

                var size = listTran.sizeDelta * cardFlyInConfig.targetPoint.localScale.x;
                var uiPosition = uiCamera.WorldToScreenPoint(listTran.position);
                uiPosition.z = 0;

                cardFlyInConfig.fx.gameObject.SetActive(false);
                listTran.gameObject.SetActive(false);
                currentMenuAnimator.SetTrigger("FadeOut");

                var panelNames = new System.Collections.Generic.List<string>();
                panelNames.Add("LevelNodePanel");
                GlobalManager.Instance.panelNames = panelNames;

                SceneChangeController.Instance.DoCardFlyIn(cardIcon.sprite, size, uiPosition, "MainMenu");
            }
            else if (GamePlayStateController.Instance.ContainsCard())
            {
                SceneChangeController.Instance.OpenLevel("MainMenu");
                var panelNames = new System.Collections.Generic.List<string>();
                panelNames.Add("LevelNodePanel");
                GlobalManager.Instance.panelNames = panelNames;
            }
            else
            {
                // Looks up the next level ID. If no such key exists, nextLevel falls back to the
                // current node, which then goes through the same lock check.
                var levelID = GameStateManager.Instance.SelectedLevelNode.LevelID + 1;
                LevelNodeInfo nextLevel = GameStateManager.Instance.SelectedLevelNode;
                if (GameStateManager.Instance.LevelNodeDic.ContainsKey(levelID))
                {
                    nextLevel = GameStateManager.Instance.LevelNodeDic[levelID];
                }

                if (nextLevel.IsLocked)
                {
                    SceneChangeController.Instance.OpenLevel("MainMenu");
                    var panelNames = new System.Collections.Generic.List<string>();
                    panelNames.Add("LevelNodePanel");
                    GlobalManager.Instance.panelNames = panelNames;
                }
                else
                {
                    var globalManger = GlobalManager.Instance;
                    globalManger.nextSceneName = nextLevel.SceneAssetName;
                    globalManger.levelData.levelConfigID = nextLevel.AssetName;
                    GameStateManager.Instance.SelectedLevelNode = nextLevel;
                    // Keeps the page's selected node in step only when the next level sits on the
                    // selected page.
                    var selectedLevelPage = GameStateManager.Instance.SelectedPageItem;
                    if (nextLevel.PageID == selectedLevelPage.PageID)
                    {
                        selectedLevelPage.SelectedNodeItem = nextLevel;
                    }
                    LocalServerService.Instance.StartStoryLevel(GameStateManager.Instance.SelectedLevelNode.LevelID);
                    SceneChangeController.Instance.OpenLevel(globalManger.nextSceneName);
                }
            }
        }
    }

    /// <summary>
    /// The confirm sound plays even when there is no external data and nothing else happens. Reward
    /// handling arrives later through OnReplyViewAdEvent.
    /// </summary>
    private void ViewAdsCommand()
    {
        PlayConfirmAudio();
        if (!InGameGameData.Instance.UseExternal)
        {
            return;
        }
        AdvertisementViewModel.PlayAd(AdCategory.ClearLevelSuccess);
    }

    private void PlayChangePanelAudio()
    {
        if(GameAudioManager.GetInstance()){
            GameAudioManager.GetInstance().PlayAudioIgnorePause(AudioName.ChangePanel);
        }
    }

    private void PlayConfirmAudio()
    {
        if(GameAudioManager.GetInstance()){
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }

    /// <summary>
    /// The &amp;&amp; short-circuits. When no ads remain, CommandEnabled is not called, so
    /// AdsCanEnable is not refreshed by this check. Once gotoNextLevel is set the answer is always
    /// false.
    /// </summary>
    private bool CanViewAds()
    {
        if (gotoNextLevel)
        {
            EnableRotateAds = false;
        }
        else
        {
            EnableRotateAds = RemainAdsCount > 0 && CommandEnabled();
        }
        return EnableRotateAds;
    }

    /// <summary>
    /// Chooses the ad reward title: with a positive reward factor, for example 2, it formats text
    /// 924 with that factor; otherwise it uses plain text 917.
    /// </summary>
    private void InitSuccessAdsInfo()
    {
        if (!InGameGameData.Instance.UseExternal)
        {
            return;
        }
        var scaleFactor = GamePlayStateController.Instance.rewardScaleFactor;
        RewardFactorEnabled = scaleFactor > 0;
        if (rewardFactorEnabled)
        {
            RewardTitle = string.Format(Localization.Instance.Get(924), scaleFactor);
        }
        else
        {
            RewardTitle = Localization.Instance.Get(917);
        }
        RewardDesc = Localization.Instance.Get(925);
    }

    /// <summary>
    /// Computes the reward the success ad offers, starting from the first reward item of the ad
    /// config. An endless run adds the per-level reward times the level reached, scaled by the
    /// factor: amount 10 at level 5 with factor 2 shows "x50" and adds 100. A story level adds each
    /// earned star's first reward times the factor, but only for goals not reached before.
    /// </summary>
    private void InitAdsRewardInfo()
    {
        if (!InGameGameData.Instance.UseExternal)
        {
            return;
        }
        var gameDataSet = GameDataSet.Instance;
        var adConfig = gameDataSet.GetAdvertisementItemData(AdCategory.ClearLevelSuccess);
        AdsRewardCount = adConfig.RewardItems[0].Amount;
        var currencyConfig = gameDataSet.GetCurrencyItemData(adConfig.RewardItems[0].ItemID);
        AdsRewardIcon = currencyConfig.IconName;
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel && InGameGameData.Instance.UseExternal)
        {
            var defult = gameDataSet.endlessChapterData.Reward;
            var rewardCount = defult.Amount * EndlessLevelDataContainer.Instance.CurrentLevel;
            EndlessRewardCount = "x" + rewardCount;
            AdsRewardCount += rewardCount * GamePlayStateController.Instance.rewardScaleFactor;
            return;
        }
        // The loop stops past StarCount. With StarCount 2 and goal A already set, the first star
        // adds nothing and the second star adds its reward.
        for (var i = 1; i <= InGameGameData.MaxStarCount; i++)
        {
            if (i > InGameGameData.Instance.StarCount)
            {
                break;
            }
            if (i == 1 && (goalFlag & LevelGoalFlag.LevelGoalA) == 0)
            {
                var rewards = GameStateManager.Instance.SelectedLevelNode.NestLevelData.FirstStarRewards;
                AdsRewardCount += rewards[0].Amount * GamePlayStateController.Instance.rewardScaleFactor;
            }
            else if (i == 2 && (goalFlag & LevelGoalFlag.LevelGoalB) == 0)
            {
                var rewards = GameStateManager.Instance.SelectedLevelNode.NestLevelData.SecondStarRewards;
                AdsRewardCount += rewards[0].Amount * GamePlayStateController.Instance.rewardScaleFactor;
            }
            else if (i == 3 && (goalFlag & LevelGoalFlag.LevelGoalC) == 0)
            {
                var rewards = GameStateManager.Instance.SelectedLevelNode.NestLevelData.ThirdStarRewards;
                AdsRewardCount += rewards[0].Amount * GamePlayStateController.Instance.rewardScaleFactor;
            }
        }
    }

    /// <summary>
    /// Entry point for a level won with a card. It fills ad and card text, then places the card at
    /// the given screen point, using the target point's depth, at its start scale. Next it starts
    /// CardFlyInState and picks the card star arrays. The menu animator is taken from
    /// cardMoveTopConfig.menuRoot, which CardMoveTopState activates later.
    /// </summary>
    public void OnGetCard(Vector3 screenPosition)
    {
        levelFail = false;

        InitSuccessAdsInfo();
        InitAdsRewardInfo();

        FirstGotCard = GamePlayStateController.Instance.isFirstGetCard;
        if (InGameGameData.Instance.UseExternal)
        {
            var cardResourceName = GameStateManager.Instance.SelectedLevelNode.CardID;
            var cardData = GameDataSet.Instance.GetCardItemData(cardResourceName);
            CardName = Localization.Instance.Get(cardData.Name);
            CardDesc = Localization.Instance.Get(cardData.Description);
        }

        var targetPosition = uiCamera.ScreenToWorldPoint(screenPosition);
        targetPosition.z = cardFlyInConfig.targetPoint.position.z;
        cardFlyInConfig.moveItem.position = targetPosition;
        cardFlyInConfig.moveItem.gameObject.SetActive(true);
        cardFlyInConfig.moveItem.localScale = cardFlyInConfig.startScale;

        hsm.ChangeState("CardFlyInState");
        
        stars = cardStars;
        starRewards = cardRewards;

        mask.SetActive(true);

        currentMenuAnimator = cardMoveTopConfig.menuRoot.GetComponent<Animator>();
    }

    /// <summary>
    /// Entry point for a win without a card. It shows the result root for the level mode and takes
    /// its animator for WaitMenuAnimationState. Endless runs leave stars unchanged, because that
    /// path never enters StarDownState.
    /// </summary>
    public void NormalSuccess()
    {
        levelFail = false;

        InitSuccessAdsInfo();
        InitAdsRewardInfo();

        starRewards = normalRewards; 
        mask.SetActive(true);
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.NormalLevel)
        {
            stars = normalStars;
            normalModeRoot.SetActive(true);
            currentMenuAnimator = normalModeRoot.GetComponent<Animator>();
        }
        else if (EndlessLevelDataContainer.Instance.levelType == LevelType.DailyLevel)
        {
            stars = dailyStars;
            dailyModeRoot.SetActive(true);
            currentMenuAnimator = dailyModeRoot.GetComponent<Animator>();
        }
        else
        {
            OldRecordLevel = EndlessLevelDataContainer.Instance.oldRecordLevel;
            CurrentRecordLevel = EndlessLevelDataContainer.Instance.CurrentLevel;

            // A new record also lifts OldRecordLevel to match: old 8 and current 11 set
            // IsSurpassRecord and show 11 for both.
            if (currentRecordLevel > oldRecordLevel)
            {
                IsSurpassRecord = true;
                OldRecordLevel = CurrentRecordLevel;
            }
            else
            {
                IsSurpassRecord = false;
            }

            endlessModeRoot.SetActive(true);
            currentMenuAnimator = endlessModeRoot.GetComponent<Animator>();
        }
        hsm.ChangeState("WaitMenuAnimationState");
    }

    /// <summary>
    /// Entry point for a failed level. Without external data the target defaults to the collect
    /// task with a value of 3. A cliff fall or a pitfall sets the reason first. The task-type
    /// switch then overrides the reason only for the step-out mode, using step text or the collect
    /// condition count.
    /// </summary>
    public void LevelFail(GamePlayStateController.FailMode failMode)
    {
        levelFail = true;
        var taskType = KPIType.CollectCount;
        var targetValue = 3;
        if (InGameGameData.Instance.UseExternal)
        {
            taskType = GameStateManager.Instance.SelectedLevelNode.NestLevelData.TaskType;
            targetValue = GameStateManager.Instance.SelectedLevelNode.NestLevelData.ThirdStarTarget;
        }
        TargetValue = targetValue;
        if (failMode == GamePlayStateController.FailMode.DownCliff)
        {
            FailReason = Localization.Instance.Get(896);
        }
        else if (failMode == GamePlayStateController.FailMode.CollidePitfall)
        {
            IsPitfallFail = true;
            pitfallIcon.sprite = SceneResourceController.Instance.pitfallResource;
            FailReason = SceneResourceController.Instance.GetFailureReason();
        }

        switch (taskType)
        {
            case KPIType.StepCount:
                TargetTitle = Localization.Instance.Get(892);
                CompleteCount = InGameGameData.Instance.StepCount;
                CompleteTitle = Localization.Instance.Get(899);
                if (failMode == GamePlayStateController.FailMode.StepOut)
                {
                    FailReason = Localization.Instance.Get(894);
                }
                break;
            case KPIType.CollectCount:
                var count = GamePlayStateController.Instance.GetCollectCountCondition();
                CompleteTitle = Localization.Instance.Get(898);
                TargetTitle = Localization.Instance.Get(897);
                CompleteCount = InGameGameData.Instance.StarCount;
                if (failMode == GamePlayStateController.FailMode.StepOut)
                {
                    FailReason = string.Format(Localization.Instance.Get(895), count);
                }
                break;
            default:
                break;
        }

        if(GameAudioManager.GetInstance()){
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Failure);
            // Dips the in-game music as the failure sound plays.
            GameAudioManager.GetInstance().FadeOutInAudio(1f, 1f, 2.5f ,0.5f, AudioName.InGame_BGM);
        }

        // Fail menu animator; WaitMenuAnimationState waits on it before returning to Idle.
        currentMenuAnimator = failAnimator;
        hsm.ChangeState("WaitMenuAnimationState");
    }
    
    #region States

    /// <summary>
    /// Settings for the card's fly-in. fxPoint and changeIconPoint are fractions of duration, and
    /// nextStateName chooses the state that follows.
    /// </summary>
    [System.Serializable]
    public class CardFlyInConfig
    {
        public float duration;
        public AnimationCurve scaleCuve;
        public AnimationCurve moveCurve;
        public Transform targetPoint;
        public Transform moveItem;
        public Vector3 startScale;
        public ParticleSystem fx;
        [Header("Normalized")]
        public float fxPoint;
        public float changeIconPoint;
        public Image cardIcon;
        public string iconNameConverter;
        public string nextStateName;
    }

    /// <summary>
    /// Animator and triggers for the scale step. triggerName fires on entry and outTriggerName
    /// fires in FadeOutState.
    /// </summary>
    [System.Serializable]
    public class ScaleConfig
    {
        public float duration;
        public Animator animator;
        public string triggerName;
        public string outTriggerName;
        public string nextStateName;
    }

    /// <summary>
    /// Same layout as the scale step, for the alpha step.
    /// </summary>
    [System.Serializable]
    public class AlphaFadeConfig
    {
        public float duration;
        public Animator animator;
        public string triggerName;
        public string outTriggerName;
        public string nextStateName;
    }

    /// <summary>
    /// Settings for moving the card to the top. menuAnimationPoint is the fraction of duration at
    /// which menuRoot is shown.
    /// </summary>
    [System.Serializable]
    public class CardMoveTopConfig
    {
        public float duration;
        public AnimationCurve scaleCuve;
        public AnimationCurve moveCurve;
        public Transform targetPoint;
        public Transform moveItem;
        public float menuAnimationPoint;
        public GameObject menuRoot;
        public string nextStateName;
    }

    /// <summary>
    /// Has no behaviour of its own; being in it is what enables the result commands.
    /// </summary>
    private class IdleState : State<InGameCardController>
    {
        public IdleState(InGameCardController owner, HierarchicalStateMachine hsm) :
            base(owner, hsm)
        {
        }
    }
    /// <summary>
    /// Moves the card from where OnGetCard put it to the target point along moveCurve, sets its
    /// scale from scaleCuve, starts the effect and swaps in the card icon at their set fractions.
    /// The timer is built from duration once, in Start.
    /// </summary>
    private class CardFlyInState : State<InGameCardController>
    {
        private Timer timer;

        private Vector3 startPosition;

        private bool iconChanged; 

        public CardFlyInState(InGameCardController owner, HierarchicalStateMachine hsm) :
            base(owner, hsm)
        {
            timer = new Timer(owner.cardFlyInConfig.duration);
        }

        public override void OnEnter()
        {
            timer.Reset();
            var config = owner.cardFlyInConfig;
            startPosition = config.moveItem.position;
            iconChanged = false;
            if(GameAudioManager.GetInstance()){
                GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CollectCard);
            }
        }

        public override void Update()
        {
            var config = owner.cardFlyInConfig;
            timer.Update();
            // The rest of this Update still runs in the frame that changes state, so the card is
            // placed for the timer's final value.
            if (timer.IsEnd)
            {
                hsm.ChangeState(config.nextStateName);
            }
            var moveItem = config.moveItem;
            var normalizedTime = timer.NormalizedTime;
            moveItem.position = Vector3.Lerp(startPosition, config.targetPoint.position, config.moveCurve.Evaluate(normalizedTime));
            moveItem.localScale = config.scaleCuve.Evaluate(normalizedTime) * Vector3.one;
            // Checking whether the effect object is already active stops it from being started
            // again on later frames.
            if (timer.NormalizedExceed(config.fxPoint) && !config.fx.gameObject.activeSelf)
            {
                ParticleSystemPlayHelper.PlayFx(config.fx, true);
            }
            // The icon is swapped only once, and only with external data. The name converter turns
            // the card's icon name into a Sprite.
            if (timer.NormalizedExceed(config.changeIconPoint) && !iconChanged)
            {
                if (InGameGameData.Instance.UseExternal)
                {
                    iconChanged = true;
                    var cardResourceName = GameStateManager.Instance.SelectedLevelNode.CardID;
                    var cardData = GameDataSet.Instance.GetCardItemData(cardResourceName);
                    var iconName = cardData.IconName;
                    var converter = ValueConverterProvider.Instance.GetValueConverter(config.iconNameConverter);
                    config.cardIcon.sprite = converter.Convert(iconName, typeof(Sprite)) as Sprite;
                }
            }
        }
    }

    /// <summary>
    /// Shows the scale animator, fires its trigger, and after duration moves to the configured next
    /// state. The animator stays active until FadeOutState exits.
    /// </summary>
    private class ScaleState : State<InGameCardController>
    {
        private Timer timer;
         
        public ScaleState(InGameCardController owner, HierarchicalStateMachine hsm) :
            base(owner, hsm)
        {
            
        }

        public override void OnEnter()
        {
            // A new timer on each entry means a duration changed at run time takes effect the next
            // time this state is entered.
            timer = new Timer(owner.currentScaleConfig.duration);
            var config = owner.currentScaleConfig;
            config.animator.gameObject.SetActive(true);
            config.animator.SetTrigger(config.triggerName);
        }

        public override void Update()
        {
            var config = owner.currentScaleConfig;
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState(config.nextStateName);
            }
        }
    }

    /// <summary>
    /// Same flow as ScaleState, using the alpha config.
    /// </summary>
    private class AlphaFadeState : State<InGameCardController>
    {
        private Timer timer;

        public AlphaFadeState(InGameCardController owner, HierarchicalStateMachine hsm) :
            base(owner, hsm)
        {
            
        }

        public override void OnEnter()
        {
            timer = new Timer(owner.alphaFadeConfig.duration);
            var config = owner.alphaFadeConfig;
            config.animator.gameObject.SetActive(true);
            config.animator.SetTrigger(config.triggerName);
        }

        public override void Update()
        {
            var config = owner.alphaFadeConfig;
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState(config.nextStateName);
            }
        }
    }

    /// <summary>
    /// Fires the out triggers on both animators, waits fadeOutDuration, then hands over to
    /// CardMoveTopState. Both animator objects are turned off only when this state exits.
    /// </summary>
    private class FadeOutState : State<InGameCardController>
    {
        private Timer timer;

        public FadeOutState(InGameCardController owner, HierarchicalStateMachine hsm) :
            base(owner, hsm)
        {
            timer = new Timer(owner.fadeOutDuration);
        }

        public override void OnEnter()
        {
            timer.Reset();
            owner.alphaFadeConfig.animator.SetTrigger(owner.alphaFadeConfig.outTriggerName);
            owner.currentScaleConfig.animator.SetTrigger(owner.currentScaleConfig.outTriggerName);
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState("CardMoveTopState");
            }
        }

        public override void OnExit()
        {
            owner.alphaFadeConfig.animator.gameObject.SetActive(false);
            owner.currentScaleConfig.animator.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Moves the card linearly in local space to the target and scales it by scaleCuve. Once the
    /// set fraction of the time has passed, it shows the menu root whose animator
    /// WaitMenuAnimationState will watch.
    /// </summary>
    private class CardMoveTopState : State<InGameCardController>
    {
        private Timer timer;

        private Vector3 startPosition;

        public CardMoveTopState(InGameCardController owner, HierarchicalStateMachine hsm) :
            base(owner, hsm)
        {
            timer = new Timer(owner.cardMoveTopConfig.duration);
        }

        public override void OnEnter()
        {
            timer.Reset();
            startPosition = owner.cardMoveTopConfig.moveItem.localPosition;
        }

        public override void Update()
        {
            var config = owner.cardMoveTopConfig;
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState(config.nextStateName);
            }
            var moveItem = config.moveItem;
            var normalizedTime = timer.NormalizedTime;
            moveItem.localPosition = Vector3.Lerp(startPosition, config.targetPoint.localPosition, normalizedTime);
            
            var progress = config.scaleCuve.Evaluate(normalizedTime);
            moveItem.localScale = Vector3.one * progress;
            if (timer.NormalizedExceed(config.menuAnimationPoint) && !config.menuRoot.activeSelf)
            {
                config.menuRoot.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Waits until layer 0 of the chosen menu animator leaves its "MoveIn"-tagged states. On
    /// failure it first waits for the fail menu to be active in the hierarchy. It then plays the
    /// failure ad with external data and goes idle. On success it goes idle for endless runs or
    /// zero stars, and otherwise moves on to StarDownState.
    /// </summary>
    private class WaitMenuAnimationState : State<InGameCardController>
    {
        private Animator animator;

        public WaitMenuAnimationState(InGameCardController owner, HierarchicalStateMachine hsm) :
            base(owner, hsm)
        {
            
        }

        public override void OnEnter()
        {
            animator = owner.currentMenuAnimator;
        }

        public override void Update()
        {
            if (owner.levelFail)
            {
                if (!animator.gameObject.activeInHierarchy)
                {
                    return;
                }
            }

            if (animator.GetCurrentAnimatorStateInfo(0).tagHash != MenuAnimationTag)
            {
                if (owner.levelFail)
                {
                    if (InGameGameData.Instance.UseExternal)
                    {
                        AdvertisementViewModel.PlayAd(AdCategory.ClearLevelFailed);
                    }
                    hsm.ChangeState("IdleState");
                }
                else
                {
                    if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel || InGameGameData.Instance.StarCount == 0)
                    {
                        hsm.ChangeState("IdleState");
                    }
                    else
                    {
                        hsm.ChangeState("StarDownState");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows one star per starDownDuration and pops reward labels for stars whose goal was not
    /// reached before. Meanwhile it counts the shown gold toward the server's value. goalFlag is
    /// read once, in Start.
    /// </summary>
    private class StarDownState : State<InGameCardController>
    {
        private Timer timer;

        private int currentIndex;

        private LevelGoalFlag goalFlag;

        private long targetGold;

        private Timer totalTimer;

        private long startGold;

        public StarDownState(InGameCardController owner, HierarchicalStateMachine hsm) :
            base(owner, hsm)
        {
            timer = new Timer(owner.starDownDuration);
            if (InGameGameData.Instance.UseExternal)
            {
                goalFlag = GameStateManager.Instance.SelectedLevelNode.NestLevelStateMsg.GoalFlag;
            }
        }

        public override void OnEnter()
        {
            timer.Reset();
            currentIndex = 0;
            owner.rewardCount = 0;
            // The first star is shown at once. WaitMenuAnimationState only enters this state when
            // StarCount is at least 1.
            owner.stars[currentIndex].SetActive(true);
            if (GameAudioManager.GetInstance())
            {
                GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.AddStarA, this);
            }
            
            var player = PlayerCharacter.Instance;
            if ((goalFlag & LevelGoalFlag.LevelGoalA) == 0)
            {
                owner.starRewards[currentIndex].gameObject.SetActive(true);
                var clearRewardAnmator = owner.starRewards[currentIndex];
                clearRewardAnmator.logWarnings = false;
                clearRewardAnmator.Play("StarRewardsPop", 0, 0f);
                var rewards = GameStateManager.Instance.SelectedLevelNode.NestLevelData.FirstStarRewards;
                if (rewards.Count > 0)
                {
                    var reward = owner.starRewards[currentIndex].GetComponentInChildren<Text>();
                    var firstReward = rewards[0];
                    // With a positive avatar bonus, the label shows the amount times (1 + bonus)
                    // with text 935: 20 with a bonus of 1 shows 40. Without a bonus it shows plain
                    // "+20".
                    var percent = player.GetAvatarReward();
                    if (percent > 0)
                    {
                        reward.text = string.Format("<color=yellow><size=45>+{0}{1}</size></color>", firstReward.Amount * (1 + percent), Localization.Instance.Get(935));
                    }
                    else
                    {
                        reward.text = "+" + firstReward.Amount;
                    }
                }
            }
            // The gold count-up spans starDownDuration plus one unit per star. For example, 0.5
            // plus 3 stars gives 3.5 seconds, so it ends after the last star appears.
            totalTimer = new Timer(owner.starDownDuration + InGameGameData.Instance.StarCount);
            startGold = owner.GoldCount;
            if (InGameGameData.Instance.UseExternal)
            {
                targetGold = PlayerCharacter.Instance.PlayerMsg.Diamond;
            }
        }

        public override void Update()
        {
            timer.Update();
            totalTimer.Update();
            // Lerps from the gold shown on entry to the target and rounds the result: 100 to 160
            // at half time shows 130.
            owner.GoldCount = Mathf.RoundToInt(Mathf.Lerp(startGold, targetGold, totalTimer.NormalizedTime));
            if (timer.IsEnd)
            {
                currentIndex++;
                // currentIndex has already been advanced, so reaching StarCount means every earned
                // star is out and the state returns to Idle.
                if (currentIndex >= InGameGameData.Instance.StarCount)
                {
                    hsm.ChangeState("IdleState");
                }
                else
                {
                    timer.Reset();
                    owner.stars[currentIndex].SetActive(true);
                    var aAudioManager = GameAudioManager.GetInstance();
                    if (aAudioManager != null)
                    {
                        // Stars two and three get their own sounds; the first star's sound plays
                        // in OnEnter.
                        if (currentIndex == 1)
                        {
                            aAudioManager.PlayMultipleAudio(AudioName.AddStarB, this);
                        }
                        else if (currentIndex == 2)
                        {
                            aAudioManager.PlayMultipleAudio(AudioName.AddStarC, this);
                        }
                    }
                    var player = PlayerCharacter.Instance;
                    if (currentIndex == 1 && (goalFlag & LevelGoalFlag.LevelGoalB) == 0)
                    {
                        owner.starRewards[currentIndex].gameObject.SetActive(true);
                        var clearRewardAnmator = owner.starRewards[currentIndex];
                        clearRewardAnmator.logWarnings = false;
                        clearRewardAnmator.Play("StarRewardsPop", 0, 0f);
                        var rewards = GameStateManager.Instance.SelectedLevelNode.NestLevelData.SecondStarRewards;
                        if (rewards.Count > 0)
                        {
                            var reward = owner.starRewards[currentIndex].GetComponentInChildren<Text>();
                            var firstReward = rewards[0];
                            var percent = player.GetAvatarReward();
                            if (percent > 0)
                            {
                                reward.text = string.Format("<color=yellow><size=45>+{0}{1}</size></color>", firstReward.Amount * (1 + percent), Localization.Instance.Get(935));
                            }
                            else
                            {
                                reward.text = "+" + firstReward.Amount;
                            }
                        }
                    }
                    else if (currentIndex == 2 && (goalFlag & LevelGoalFlag.LevelGoalC) == 0)
                    {
                        owner.starRewards[currentIndex].gameObject.SetActive(true);
                        var clearRewardAnmator = owner.starRewards[currentIndex];
                        clearRewardAnmator.logWarnings = false;
                        clearRewardAnmator.Play("StarRewardsPop", 0, 0f);

                        var rewards = GameStateManager.Instance.SelectedLevelNode.NestLevelData.ThirdStarRewards;
                        if (rewards.Count > 0)
                        {
                            var reward = owner.starRewards[currentIndex].GetComponentInChildren<Text>();
                            var firstReward = rewards[0];
                            var percent = player.GetAvatarReward();
                            if (percent > 0)
                            {
                                reward.text = string.Format("<color=yellow><size=45>+{0}{1}</size></color>", firstReward.Amount * (1 + percent), Localization.Instance.Get(935));
                            }
                            else
                            {
                                reward.text = "+" + firstReward.Amount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Snaps gold to the target in case the state is left before the count-up finishes.
        /// </summary>
        public override void OnExit()
        {
            owner.GoldCount = targetGold;
        }

        /// <summary>
        /// Completes the state's visible result at once: shows every earned star and the final
        /// gold.
        /// </summary>
        public void ForceExit()
        {
            for (int i = 0; i < InGameGameData.Instance.StarCount; ++i)
            {
                owner.stars[i].SetActive(true);
            }
            owner.GoldCount = targetGold;
        }
    }

    /// <summary>
    /// Blocks input through the bound mask for as long as this state is active.
    /// </summary>
    private class WaitState : State<InGameCardController>
    {
        public WaitState(InGameCardController owner, HierarchicalStateMachine hsm) :
            base(owner, hsm)
        {
        }

        public override void OnEnter()
        {
            owner.EnableInputMask = true;
        }

        public override void OnExit ()
        {
            owner.EnableInputMask = false;
        }
    }
    #endregion
}
