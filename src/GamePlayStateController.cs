/*
 * Runs a puzzle level's in-game flow as a hierarchical state machine. The flow goes through
 * preparation, idle play, resetting and connecting to the goal zone, then success, failure or the
 * endless-mode outcomes, and every path ends in a statistics state. The MonoBehaviour registers
 * itself as a data-binding source, so its properties and RelayCommands drive the HUD. The nested
 * states read and write its fields directly through owner. Item buttons either send a request to
 * the server service and act in the reply handlers, or, when UseExternal is off, call those
 * handlers directly as though the server had succeeded. Public entry points such as PrepareGame,
 * ConnectGoalZone and EndGame switch states, and the GuiderType setter together with a timer in
 * Update controls which power-up guide is shown.
 */
using Gravity.DataBinding;
using Gravity.DOB;
using Gravity.Platform;
using GooglePlayGames.BasicApi;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 遊戲狀態管理器(開始準備,正常遊戲中以及失敗,成功狀態)
/// </summary>
public class GamePlayStateController : BindableMonoBehaviour
{
    /// <summary>
    /// Minimum star count a normal level needs to pass; EndGame, CheckWillWin and PrecomputeWillWin
    /// compare StarCount or finished tasks against it.
    /// </summary>
    private static readonly int NormalCollectCount  = 1;
    /// <summary>
    /// Minimum star count when the level holds a card (ContainsCard is true). It has the same value
    /// as NormalCollectCount, so GetCollectCountCondition returns 1 either way.
    /// </summary>
    private static readonly int CardLevelCollectCount = 1;
    /// <summary>
    /// When UseExternal is on, ConnectGoalZone shows the acceleration hand only on the level with
    /// this ID.
    /// </summary>
    private static readonly int AccTutorialLevelID = 1;
    /// <summary>
    /// Name under which Start registers this object with the BindingManager.
    /// </summary>
    private static readonly string BindName = "GamePlayStateController";
    /// <summary>
    /// State names passed to the state machine; they must match the names the nested state classes
    /// register under.
    /// </summary>
    private static readonly string IdleStateName = "IdleState";
    private static readonly string EditorStateName = "EditorState";
    /// <summary>
    /// Number of resets after which CheckThreeTimesOverResetLevel requests the key guide.
    /// </summary>
    private static readonly int MaxResetLevel = 3;
    //Config
    public GameMode gameMode;
    /// <summary>
    /// Durations below are in seconds and are turned into Timer instances by Start or by the state
    /// constructors, so changing them after Start has no effect on timers that already exist.
    /// </summary>
    public float prepareDuration = 1.0f;
    /// <summary>
    /// PrepareState plays the move-in effect once the remaining prepare time drops below this
    /// value.
    /// </summary>
    public float moveInFxPoint = 2.0f;
    public float resetDuration = 1.0f;
    public float preConnectGoalDuration = 2.0f;
    public float blockDelayTime = 0.1f;
    public float failDuration = 3.0f;
    public float victoryDuration = 3.0f;
    /// <summary>
    /// Length of the guider timer built in Start; Update clears GuiderType when this timer ends.
    /// </summary>
    public float itemHintDuration = 3.0f;
    /// <summary>
    /// Idle seconds without an operation after which CheckTenSecondsNoOpration requests the key
    /// guide.
    /// </summary>
    public float maxWaitTime = 15.0f;
    /// <summary>
    /// Elapsed time in GameSuccessState after which one gameplay screenshot is captured.
    /// </summary>
    public float captureScreenPoint = 0.5f;
    public float rippleDuration = 0.75f;
    public float characterJumpDuration = 0.25f;
    /// <summary>
    /// Length of the endless countdown; Start shows it as the initial CountDown, and IdleState runs
    /// its own timer of this length.
    /// </summary>
    public float endlessLevelTime = 120.0f;
    public bool enableDebug = false;
    public MapEditorViewModel mapEditor = null;
    public Camera mainCamera = null;
    public RippleEffect rippleEffect = null;
    /// <summary>
    /// Awake hooks this object's flip-done callback, which moves the machine from FlipCardState to
    /// StatisticState.
    /// </summary>
    public RnadomGachaboxViewModel randomGachabox = null;

    /// <summary>
    /// Other scripts set this while a block is rotating; CanResetLevel and CanUndo test it with
    /// Unity's object truth check and refuse while it is set.
    /// </summary>
    internal BlockItem currentRotateBlock;
    internal PrepareState prepareState;
    internal bool isFirstGetCard;
    /// <summary>
    /// Reason passed to InGameCardController.LevelFail when a non-endless level ends in failure.
    /// </summary>
    internal FailMode failMode;
    internal PowerUpType currentUseItemType;
    /// <summary>
    /// True while the time item has paused the characters. UseTimeItemCommand and ResetLevelCommand
    /// clear it, and TimeCount shows an empty string while it is set.
    /// </summary>
    internal bool gamePaused;
    /// <summary>
    /// Guides that have already been shown. The GuiderType setter rejects any value in this list,
    /// and no code here removes entries, so KeyGuide and TimeGuide can each appear at most once
    /// during this controller's life.
    /// </summary>
    private List<PowerUpGuider> pendingGuider = new List<PowerUpGuider>();
    /// <summary>
    /// Reward factor taken from the server's reply to a successful story or endless level end.
    /// </summary>
    internal int rewardScaleFactor;
    /// <summary>
    /// Set while the step item's animation is running; CanUseStep refuses during that time, and
    /// OnStepUseOver clears it.
    /// </summary>
    internal bool isUsingStepItem;
    /// <summary>
    /// While true, CheckTenSecondsNoOpration stops counting idle time.
    /// </summary>
    internal bool playerWait;
    /// <summary>
    /// Number of steps that OnStepUseOver adds to each task's MaxProgress.
    /// </summary>
    internal int selectedSteps;
    /// <summary>
    /// Set by the first OnStepNotEnough in an endless level. From then on reset, undo and the step
    /// item are disabled and the endless step box does not reopen.
    /// </summary>
    internal bool useEndlessStepEnabled;
    /// <summary>
    /// Set once the path reaches the goal zone; after that the GuiderType setter only accepts None.
    /// </summary>
    internal bool connectGoalZone;

    private BooleanEvent resetEvent = new BooleanEvent();
    /// <summary>
    /// Set by ResetLevelCommand and cleared in ResetState.OnEnter; HelpCommand is ignored while it
    /// is set.
    /// </summary>
    private bool resetClicked;
    private bool helpClicked;
    /// <summary>
    /// Latched true by the first screenshot in GameSuccessState and never cleared here, so the
    /// capture happens only once per controller.
    /// </summary>
    private bool enableCaptureScreen;
    private ServiceProviderManager serviceProvider;
    private SocialController socialController;
    private bool enableHint;
    private bool enableFailView;
    private bool enableSuccessView;
    private bool disableInfo;
    private string sceneName;
    private bool enableHelpPanel;
    private bool enableAccMask;
    private bool enableStep;
    private bool enableRecord;
    private bool isRecording;
    private bool disableUICamera;
    private string timeDisplay;
    /// <summary>
    /// Remaining endless time in whole seconds; the setter keeps TimeDisplay in step with it.
    /// </summary>
    private int countDown;
    private Timer timer;
    private int operationCount;
    private int resetLevelCount;
    /// <summary>
    /// Idle seconds counted by CheckTenSecondsNoOpration; OperationCount changes, ResetState and
    /// clearing the guider set it back to zero.
    /// </summary>
    private float waitTime;
    private PowerUpGuider guiderType;
    private bool enableAccHand;
    /// <summary>
    /// Built in Start. Until then CheckIsNormalState returns false, and other members that use hsm
    /// must not be called.
    /// </summary>
    private HierarchicalStateMachine hsm;
    private List<IState> debugStates;
    /// <summary>
    /// Only declared here; none of the code shown reads or writes it.
    /// </summary>
    private bool pendingFever;
    private static GamePlayStateController instance;



    /// <summary>
    /// Invoked with true by ResetState.OnEnter so listeners can rebuild after a level reset.
    /// </summary>
    public BooleanEvent ResetEvent
    {
        get { return resetEvent; }
        set { SetProperty(ref resetEvent, value); }
    }

    /// <summary>
    /// The countdown HUD shows only for endless levels.
    /// </summary>
    public bool EnableCountDown
    {
        get
        {
            return EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel;
        }
    }

    public int CountDown
    {
        get { return countDown; }
        set
        {
            // Text is rebuilt only when the value actually changes. For example, 125 gives minute
            // 2 and second 5, so the display reads "00:02:05". The hour field is fixed at 00, and
            // zero or below shows red zeros.
            if (SetProperty(ref countDown, value))
            {
                if (countDown <= 0)
                {
                    TimeDisplay = "<color=red>00:00:00</color>";
                }
                else
                {
                    int minute = countDown / 60;
                    int second = countDown % 60;
                    TimeDisplay = string.Format("00:{0}:{1}", minute.ToString("00"), second.ToString("00"));
                }
            }
        }
    }

    public string TimeDisplay
    {
        get { return timeDisplay; }
        set { SetProperty(ref timeDisplay, value); }
    }

    public bool DisableUICamera
    {
        get { return disableUICamera; }
        set { SetProperty(ref disableUICamera, value); }
    }

    public bool EnableAccHand
    {
        get { return enableAccHand; }
        set { SetProperty(ref enableAccHand, value); }
    }

    /// <summary>
    /// 指讓自己重置計時器
    /// </summary>
    public int OperationCount
    {
        get { return operationCount; }
        set
        {
            // Setting the same count does nothing. Any new value restarts the idle timer, which is
            // how player operations postpone the key guide.
            if (operationCount == value)
            {
                return;
            }
            waitTime = 0.0f;
            operationCount = value;
        }
    }

    public PowerUpGuider GuiderType
    {
        get { return guiderType; }
        set
        {
            // Once the goal zone is connected, only clearing the guide is allowed.
            if (connectGoalZone && value != PowerUpGuider.None)
            {
                return;
            }

            // A new guide must rank above the current one in enum order, so a lower guide cannot
            // replace a higher one. For example, with StepsGuide showing, KeyGuide (1 <= 2) is
            // rejected, while TimeGuide (3) is accepted.
            if (value != PowerUpGuider.None && value <= guiderType)
            {
                return;
            }

            // Guides already shown once are refused. None is never added to the list, so clearing
            // the guide always gets past this check.
            if (pendingGuider.Contains(value))
            {
                return;
            }

            // Clearing an active guide restarts both the idle wait and the reset counter, so
            // either trigger must build up again from zero.
            if (guiderType != value && value == PowerUpGuider.None)
            {
                waitTime = 0.0f;
                resetLevelCount = 0;
            }

            // In external mode, level 1 never shows a guide.
            if (value != PowerUpGuider.None && InGameGameData.Instance.UseExternal && (GameStateManager.Instance.SelectedLevelNode.LevelID == 1))
            {
                return;
            }


            // Only a real change restarts the guider timer, so the guide stays visible for another
            // itemHintDuration. KeyGuide and TimeGuide are then recorded as shown; StepsGuide is
            // not recorded and can return.
            if (SetProperty(ref guiderType, value))
            {
                // timer is created in Start, so this setter relies on Start having run before any
                // guide is set.
                timer.Reset();
                if (guiderType != PowerUpGuider.None && 
                    guiderType != PowerUpGuider.StepsGuide)
                {
                    pendingGuider.Add(guiderType);
                }
            }
        }
    }

    /// <summary>
    /// Test button shows only in development builds, matching the guard inside FakeSuccess.
    /// </summary>
    public bool EnableTestButton
    {
        get { return Debug.isDebugBuild; }
    }

    public bool DisableRecordButton
    {
        get { return false; }
    }


    public bool IsRecording
    {
        get
        {
            return isRecording;
        }
        set
        {
            SetProperty(ref isRecording, value);
        }
    }

    public bool EnableRecord
    {
        get
        {
            return enableRecord;
        }
        set
        {
            SetProperty(ref enableRecord, value);
        }
    }

    public bool EnableStep
    {
        get { return enableStep; }
        set { SetProperty(ref enableStep, value); }
    }

    public bool EnableAccMask
    {
        get { return enableAccMask; }
        set { SetProperty(ref enableAccMask, value); }
    }

    public bool EnableHelpPanel
    {
        get { return enableHelpPanel; }
        set
        {
            // Opening or closing the panel changes the HintCount, StepCount and TimeCount text,
            // because they read empty while the panel is open. The level state machine is paused
            // while the panel is open and returned to normal when it closes.
            if (SetProperty(ref enableHelpPanel, value))
            {
                NotifyPropertyChanged("HintCount");
                NotifyPropertyChanged("StepCount");
                NotifyPropertyChanged("TimeCount");
                if (enableHelpPanel)
                {
                    LevelStateMachine.Instance.ChangeState("PauseState");
                }
                else
                {
                    LevelStateMachine.Instance.ChangeState("NormalState");
                }
            }
        }
    }
    /// <summary>
    /// Count text for the hint button. It is empty while the help panel is open, "+" when the
    /// player owns none (prompting a purchase) and the owned count otherwise. Without external data
    /// it always shows "+".
    /// </summary>
    public string HintCount
    {
        get
        {
            if (enableHelpPanel)
            {
                return string.Empty;
            }

            if (InGameGameData.Instance.UseExternal)
            {
                long value = PlayerCharacter.Instance.PlayerMsg.Hint;
                if (value == 0)
                {
                    return "+";
                }
                else
                {
                    return value.ToString();
                }
            }
            else
            {
                return "+";
            }

        }
    }
    /// <summary>
    /// Same display rules as HintCount for the step item, with one addition: the count shows only
    /// when the first task tracks step count, otherwise the text is empty. TaskList must then hold
    /// at least one task.
    /// </summary>
    public string StepCount
    {
        get
        {
            if (enableHelpPanel)
            {
                return string.Empty;
            }

            if (InGameGameData.Instance.UseExternal)
            {
                long value = PlayerCharacter.Instance.PlayerMsg.Step;
                KPIType type = KPIType.CollectCount;
                if (InGameGameData.Instance.UseExternal)
                {
                    type = TaskViewModel.Instance.TaskList[0].dataType;
                }
                if (type != KPIType.StepCount)
                {
                    return string.Empty;
                }
                if (value == 0)
                {
                    return "+";
                }
                else
                {
                    return value.ToString();
                }
            }
            else
            {
                return "+";
            }
        }
    }

    /// <summary>
    /// Same display rules as HintCount for the time item, with one addition: the text is also empty
    /// while the game is paused by that item.
    /// </summary>
    public string TimeCount
    {
        get
        {
            if (enableHelpPanel)
            {
                return string.Empty;
            }

            if (InGameGameData.Instance.UseExternal)
            {
                long value = PlayerCharacter.Instance.PlayerMsg.Still;
                if (gamePaused)
                {
                    return string.Empty;
                }

                if (value == 0)
                {
                    return "+";
                }
                else
                {
                    return value.ToString();
                }
            }
            else
            {
                return "+";
            }
        }
    }

    /// <summary>
    /// The two help texts pick between localized string IDs according to whether the step item is
    /// enabled for this level.
    /// </summary>
    public string ItemHelpDesc
    {
        get
        {
            if (EnableStep)
            {
                return Localization.Instance.Get(919);
            }
            else
            {
                return Localization.Instance.Get(918);
            }
        }
    }

    public string StepHelpDesc
    {
        get
        {
            if (!EnableStep)
            {
                return Localization.Instance.Get(919);
            }
            else
            {
                return Localization.Instance.Get(907);
            }
        }
    }

    public string SceneName
    {
        get { return sceneName; }
        set { SetProperty(ref sceneName, value); }
    }

    public bool DisableInfo
    {
        get { return disableInfo; }
        set { SetProperty(ref disableInfo, value); }
    }

    public bool EnableHint
    {
        get { return enableHint; }
        set
        {
            SetProperty(ref enableHint, value);
        }
    }

    public bool EnableSuccessView
    {
        get { return enableSuccessView; }
        set
        {
            // The native ad is requested only on the change to true, not each time the value is
            // set to true again.
            bool ret = SetProperty(ref enableSuccessView, value);
            if (ret && enableSuccessView)
            {
                ClientService.Instance.ServerService.ViewAd(AdCategory.NativeAd);
            }
        }
    }

    public bool EnableFailView
    {
        get { return enableFailView; }
        set { SetProperty(ref enableFailView, value); }
    }

    /// <summary>
    /// RelayCommands created in Start; their can-execute methods are the Can... methods below.
    /// </summary>
    public ICommand ResetLevel
    {
        get; set;
    }

    public ICommand Undo
    {
        get; set;
    }

    public ICommand Hint
    {
        get; set;
    }

    public ICommand DisableHint
    {
        get; set;
    }

    public ICommand Help
    {
        get; set;
    }

    public ICommand UseStep
    {
        get; set;
    }

    public ICommand UseTimePause
    {
        get; set;
    }

    public ICommand TestLevel
    {
        get; private set;
    }

    public ICommand StartRecord
    {
        get; private set;
    }

    public static GamePlayStateController Instance
    {
        get
        {
            // Unity's bool check on instance also treats a destroyed object as missing. After
            // OnDisable clears the field, the getter searches the scene again.
            if (!instance)
            {
                instance = FindObjectOfType<GamePlayStateController>();
            }
            return instance;
        }
    }

    void Awake()
    {
        // Claims the singleton before any Start runs, so other scripts' Start methods can reach it
        // through Instance.
        instance = this;

        if (randomGachabox != null)
        {
            // When the gacha flip finishes, EnterFlipCard changes state, and FlipCardState.OnExit
            // then shows the earned card.
            randomGachabox.OnFlipDone = EnterFlipCard;
        }

        // Subscriptions to the server replies; OnDestroy removes each of them.
        ClientService.Instance.ReplyUseHintItemEvent += Instance_ReplyUseHintItemEvent;
        ClientService.Instance.ReplyUseStepItemEvent += Instance_ReplyUseStepItemEvent;
        ClientService.Instance.ReplyUseStillItemEvent += Instance_ReplyUseTimeItemEvent;
        ClientService.Instance.ReplyEndStoryLevelEvent += Instance_ReplyEndStoryLevelEvent;
        ClientService.Instance.ReplyEndEndlessLevelEvent += Instance_ReplyEndEndlessLevelEvent;
    }

    void OnDisable()
    {
        instance = null;
    }

    void Start()
    {
        // Each command pairs an action with a can-execute check. Undo goes straight to MapManager,
        // and the test command runs FakeSuccess.
        ResetLevel = new RelayCommand(ResetLevelCommand, CanResetLevel);
        Undo = new RelayCommand(MapManager.Instance.UndoCommand, CanUndo);
        Hint = new RelayCommand(UseHintCommand, CanHint);
        DisableHint = new RelayCommand(() => {
            DisableHintCommand();
        });
        Help = new RelayCommand(HelpCommand, CheckCanClickHelp);
        UseStep = new RelayCommand(UseStepCommand, CanUseStep);
        UseTimePause = new RelayCommand(UseTimeItemCommand, CanUseTimeItem);
        TestLevel = new RelayCommand(FakeSuccess);
        StartRecord = new RelayCommand(StartRecordCommand);

        socialController = SocialController.Instance;
        serviceProvider = ServiceProviderManager.Instance;

        // A single guider timer is shared by every guide; the GuiderType setter resets it and
        // Update advances it.
        timer = new Timer(itemHintDuration, false);

        BindingManager bindingManager = BindingManager.Instance;
        if (bindingManager != null)
        {
            bindingManager.AddSource(this, BindName);
        }

        // Every state gets this controller as owner. prepareState is also kept in a field so other
        // code can call ResetTimerDuration on it.
        hsm = new HierarchicalStateMachine(enableDebug, this.gameObject);
        List<IState> states = new List<IState>();
        states.Add(new IdleState(this, hsm));
        states.Add(new ConnectGoalZoneState(this, hsm));
        states.Add(prepareState=new PrepareState(this, hsm));
        states.Add(new GameOverState(this, hsm));
        states.Add(new EditorState(this, hsm));
        states.Add(new ResetState(this, hsm));
        states.Add(new GameSuccessState(this, hsm));
        states.Add(new PreConnectGoalZoneState(this, hsm));
        states.Add(new StatisticState(this, hsm));
        states.Add(new FakeSuccessState(this, hsm));

        states.Add(new EndlessContinueState(this, hsm));
        states.Add(new EndlessSuccessState(this, hsm));
        states.Add(new EndlessOverState(this, hsm));
        states.Add(new EndlessSuccessWaitState(this, hsm));
        states.Add(new FlipCardState(this, hsm));

        // Design mode starts in the editor state; every other mode starts by preparing. This uses
        // the inspector value of gameMode, because the level data can change gameMode only further
        // down.
        if (gameMode == GameMode.DesignMode)
        {
            hsm.Init(states, EditorStateName);
        }
        else
        {
            hsm.Init(states, "PrepareState");
        }

        mainCamera = MapManager.Instance.sceneCamera;
        LevelNodeInfo level = GameStateManager.Instance.SelectedLevelNode;

        // Level title: endless levels format a localized string with the 1-based level number
        // (CurrentLevel 0 shows as 1) and start the countdown at endlessLevelTime rounded. Daily
        // levels use their own name, and other levels format the localized string with the node's
        // level name.
        if (InGameGameData.Instance.UseExternal)
        {
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                SceneName = string.Format(Localization.Instance.Get(903), EndlessLevelDataContainer.Instance.CurrentLevel + 1);
                CountDown = Mathf.RoundToInt(endlessLevelTime);
            }
            else if (EndlessLevelDataContainer.Instance.levelType == LevelType.DailyLevel)
            {
                SceneName = EndlessLevelDataContainer.Instance.LevelName;
            }
            else
            {
                SceneName = string.Format(Localization.Instance.Get(903), level.LevelName);
            }
        }
        else
        {
            SceneName = "SNOW WHITE";
        }

        if (InGameGameData.Instance.UseExternal)
        {
            // Level category 0 makes a normal level with the step item enabled; any other category
            // makes an auto-move level without it.
            LevelData lData = level.NestLevelData;
            if (lData.LevelCategory == 0)
            {
                gameMode = GameMode.Normal;
                EnableStep = true;
            }
            else
            {
                gameMode = GameMode.AutoMove;
                EnableStep = false;
            }
            NotifyPropertyChanged("StepCount");
        }

        // Forwards changes in the player's item counts to the matching HUD count text.
        if (PlayerCharacter.Instance.PlayerMsg != null)
        {
            PlayerCharacter.Instance.PlayerMsg.PropertyChanged += PlayerMsg_PropertyChanged;
        }

        // The social controller subscription sits inside this check, but OnDestroy removes it
        // under its own null check.
        if (serviceProvider != null)
        {
            serviceProvider.StopRecordComplete += OnStopRecordComplete;
            serviceProvider.StartRecordComplete += OnStartRecordComplete;
            socialController.CaptureOverlayOperate += OnCaptureOverlayOperate;
        }

        // The record button starts enabled and not recording.
        ResetRecordState();
    }

    /// <summary>
    /// Used as the gacha box's flip-done callback.
    /// </summary>
    private void EnterFlipCard()
    {
        hsm.ChangeState("StatisticState", true);
    }

    void PlayerMsg_PropertyChanged(object arg1, string propertyName)
    {
        if (propertyName == "Hint")
        {
            NotifyPropertyChanged("HintCount");
        }
        else if (propertyName == "Step")
        {
            NotifyPropertyChanged("StepCount");
        }
        else if (propertyName == "Still")
        {
            NotifyPropertyChanged("TimeCount");
        }
    }

    private void Update()
    {
        hsm.Update();

        // The guider timer advances only while a guide is shown; when it runs out, the guide is
        // cleared through the setter, which also restarts the idle and reset counters.
        if (GuiderType != PowerUpGuider.None)
        {
            timer.Update();
            if (timer.IsEnd)
            {
                GuiderType = PowerUpGuider.None;
            }
        }
    }

    /// <summary>
    /// Undoes every subscription made in Awake and Start, plus the binding registration.
    /// </summary>
    void OnDestroy()
    {
        if (serviceProvider != null)
        {
            serviceProvider.StopRecordComplete -= OnStopRecordComplete;
            serviceProvider.StartRecordComplete -= OnStartRecordComplete;
        }
        if (socialController != null)
        {
            socialController.CaptureOverlayOperate -= OnCaptureOverlayOperate;
        }
        BindingManager bindingManager = BindingManager.Instance;
        if (bindingManager != null)
        {
            bindingManager.RemoveSource(this);
        }
        if (PlayerCharacter.Instance.PlayerMsg != null)
        {
            PlayerCharacter.Instance.PlayerMsg.PropertyChanged -= PlayerMsg_PropertyChanged;
        }
        ClientService.Instance.ReplyUseHintItemEvent -= Instance_ReplyUseHintItemEvent;
        ClientService.Instance.ReplyUseStepItemEvent -= Instance_ReplyUseStepItemEvent;
        ClientService.Instance.ReplyUseStillItemEvent -= Instance_ReplyUseTimeItemEvent;
        ClientService.Instance.ReplyEndStoryLevelEvent -= Instance_ReplyEndStoryLevelEvent;
        ClientService.Instance.ReplyEndEndlessLevelEvent -= Instance_ReplyEndEndlessLevelEvent;
    }

    /// <summary>
    /// Both level-end replies store the reward factor only when the result is a success.
    /// </summary>
    void Instance_ReplyEndStoryLevelEvent(LevelResult result, LevelEndReplyMessage message)
    {
        if (result != LevelResult.Success)
        {
            return;
        }
        rewardScaleFactor = message.RewardFactor;
    }

    void Instance_ReplyEndEndlessLevelEvent(LevelResult result, LevelEndReplyMessage message)
    {
        if (result != LevelResult.Success)
        {
            return;
        }
        rewardScaleFactor = message.RewardFactor;
    }

    /// <summary>
    /// The item reply handlers run the item effect only when the result is a success. In offline
    /// mode the commands call them directly with Success.
    /// </summary>
    void Instance_ReplyUseHintItemEvent(HintItemResult result)
    {
        if (result == HintItemResult.Success)
        {
            MapManager.Instance.HintCommand();
        }
    }

    void Instance_ReplyUseStepItemEvent(HintItemResult result)
    {
        if (result == HintItemResult.Success)
        {
            // Marks the step item as busy before the fly animation starts. OnStepUseOver runs when
            // the animation finishes and applies the extra steps, and endless levels use the
            // multiple-step animation.
            isUsingStepItem = true;
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                StarFlyController.Instance.OnUseMultipleStepItem(OnStepUseOver);
            }
            else
            {
                StarFlyController.Instance.OnUseStepItem(OnStepUseOver);
            }
        }
    }

    void Instance_ReplyUseTimeItemEvent(HintItemResult result)
    {
        if (result == HintItemResult.Success)
        {
            StarFlyController.Instance.OnUseTimeItem();
            // Pauses every character and shows the empty time-count text until UseTimeItemCommand
            // or a reset clears gamePaused.
            gamePaused = true;
            foreach (MainCharacter character in MapManager.Instance.CharacterList)
            {
                character.PauseCharacter();
            }
            NotifyPropertyChanged("TimeCount");
        }
    }

    void StartRecordCommand()
    {
        socialController.LaunchVideoCapture();
    }

    private void ResetRecordState()
    {
        IsRecording = false;
        EnableRecord = true;
    }

    /// <summary>
    /// After a recording stops, recording and the record button are both switched off, whether or
    /// not the stop succeeded.
    /// </summary>
    void OnStopRecordComplete(bool isSuccess)
    {
        IsRecording = false;
        EnableRecord = false;
    }

    /// <summary>
    /// A failed start leaves the button and recording flags as they were.
    /// </summary>
    void OnStartRecordComplete(bool isSuccess)
    {
        if (isSuccess)
        {
            EnableRecord = false;
            IsRecording = true;
        }
    }

    /// <summary>
    /// Dismissing the capture overlay re-enables the record button; any other overlay state
    /// disables it and clears recording.
    /// </summary>
    void OnCaptureOverlayOperate(VideoCaptureOverlayState state)
    {
        if (state == VideoCaptureOverlayState.Dismissed)
        {
            EnableRecord = true;
            IsRecording = false;
        }
        else
        {
            EnableRecord = false;
            IsRecording = false;
        }
    }

    void UseStepCommand()
    {
        // The request order is: no owned steps pauses the level and opens the purchase box; an
        // endless level opens its own step box instead of asking the server; otherwise one step is
        // requested from the server. The effect happens in the reply handler.
        PlayConfirmAudio();
        currentUseItemType = PowerUpType.Step;
        if (InGameGameData.Instance.UseExternal)
        {
            if (PlayerCharacter.Instance.PlayerMsg.Step <= 0)
            {
                LevelStateMachine.Instance.ChangeState("PauseState");
                MessageBoxManager.Instance.Open("BuyHintMessageBox", new MessageBoxManager.MessageBoxArgs());
                return;
            }
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                MessageBoxManager.Instance.Open("EndlessStepMessageBox", new MessageBoxManager.MessageBoxArgs());
                return;
            }
            selectedSteps = 1;
            ClientService.Instance.ServerService.UseStepItem(1);
        }
        else
        {
            Instance_ReplyUseStepItemEvent(HintItemResult.Success);
        }
    }

    /// <summary>
    /// The help panel being open makes the step button clickable. Otherwise the button needs all of
    /// the following: the endless step box not yet triggered, a first task of type StepCount
    /// (CollectCount offline, so never offline), no step item in progress, and the idle state.
    /// </summary>
    bool CanUseStep()
    {
        if (EnableHelpPanel)
        {
            return true;
        }

        if (useEndlessStepEnabled)
        {
            return false;
        }

        KPIType type = KPIType.CollectCount;
        if (InGameGameData.Instance.UseExternal)
        {
            type = TaskViewModel.Instance.TaskList[0].dataType;
        }
        return type == KPIType.StepCount && !isUsingStepItem && CheckIsNormalState();
    }

    void UseTimeItemCommand()
    {
        // Using the time item dismisses the time guide it was pointing at.
        if (guiderType == PowerUpGuider.TimeGuide)
        {
            GuiderType = PowerUpGuider.None;
        }

        PlayConfirmAudio();
        // A second press while paused only resumes the characters and uses up nothing.
        if (gamePaused)
        {
            gamePaused = false;
            foreach (MainCharacter character in MapManager.Instance.CharacterList)
            {
                character.ResumeCharacter();
            }
            NotifyPropertyChanged("TimeCount");
            return;
        }

        currentUseItemType = PowerUpType.Still;
        if (InGameGameData.Instance.UseExternal)
        {
            // With no time items left, the level pauses and the purchase box opens; otherwise one
            // item is requested, and the pause happens in the reply handler.
            if (PlayerCharacter.Instance.PlayerMsg.Still <= 0)
            {
                LevelStateMachine.Instance.ChangeState("PauseState");
                MessageBoxManager.Instance.Open("BuyHintMessageBox", new MessageBoxManager.MessageBoxArgs());
            }
            else
            {
                ClientService.Instance.ServerService.UseStillItem(1);
            }
        }
        else
        {
            Instance_ReplyUseTimeItemEvent(HintItemResult.Success);
        }
        NotifyPropertyChanged("TimeCount");
    }

    bool CanUseTimeItem()
    {
        if (EnableHelpPanel)
        {
            return true;
        }

        // Reads the first character, so CharacterList must not be empty.
        MainCharacter character = MapManager.Instance.CharacterList[0];
        return character.CanPauseCharacter() && CheckIsNormalState();
    }

    void OnStepUseOver()
    {
        isUsingStepItem = false;
        // Adds selectedSteps to every task's limit, then measures what is left against the last
        // task. For example, MaxProgress 10 with 12 done becomes 11, so remain is -1: it shows in
        // red and triggers the not-enough path. A remain of 4 shows "4" and clears the steps
        // guide. A remain of 0 leaves TargetValueRemain unchanged and, in an endless level before
        // the goal connects, opens the endless step box.
        var taskList = TaskViewModel.Instance.TaskList;
        foreach (GameTaskModel model in taskList)
        {
            model.MaxProgress += selectedSteps;
        }
        TaskViewModel.Instance.TargetValue = Mathf.RoundToInt(taskList[taskList.Count - 1].MaxProgress);
        int remain = Mathf.RoundToInt(taskList[taskList.Count - 1].MaxProgress - taskList[taskList.Count - 1].CurrentDoneProgress);
        if (remain < 0)
        {
            TaskViewModel.Instance.TargetValueRemain = string.Format("<color=red>{0}</color>", remain);
            OnStepNotEnough();
        }
        else if (remain == 0)
        {
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel && !connectGoalZone)
            {
                MessageBoxManager.Instance.Open("EndlessStepMessageBox", new MessageBoxManager.MessageBoxArgs());
            }
        }
        else
        {
            TaskViewModel.Instance.TargetValueRemain = remain.ToString();
            OnStepEnough();
        }
        // RemainSteps is written in every case; EndlessContinueState passes it on to the next
        // endless level.
        TaskViewModel.Instance.RemainSteps = remain;
    }

    void UseHintCommand()
    {
        // Using the hint dismisses the key guide that was pointing at it.
        if (guiderType == PowerUpGuider.KeyGuide)
        {
            GuiderType = PowerUpGuider.None;
        }

        PlayConfirmAudio();
        currentUseItemType = PowerUpType.Hint;
        if (InGameGameData.Instance.UseExternal)
        {
            if (PlayerCharacter.Instance.PlayerMsg.Hint <= 0)
            {
                LevelStateMachine.Instance.ChangeState("PauseState");
                MessageBoxManager.Instance.Open("BuyHintMessageBox", new MessageBoxManager.MessageBoxArgs());
                return;
            }
            ClientService.Instance.ServerService.UseHintItem(1);
        }
        else
        {
            Instance_ReplyUseHintItemEvent(HintItemResult.Success);
        }
    }

    void DisableHintCommand()
    {
        // During the goal-zone states the hint button means "cancel the acceleration mask":
        // goal-zone acceleration is turned back on for every character. At other times it turns
        // off the map hint.
        if (hsm.In("PreConnectGoalZoneState", "ConnectGoalZoneState"))
        {
            foreach (MainCharacter character in MapManager.Instance.CharacterList)
            {
                character.accelerationState.EnableGoalZoneAcceleration(true);
            }
            EnableAccMask = false;
        }
        else
        {
            MapManager.Instance.DisableHintCommand();
        }
    }

    void ResetLevelCommand()
    {
        // Pressing reset while the help panel is open does nothing.
        if (EnableHelpPanel)
        {
            return;
        }
        resetClicked = true;
        PlayConfirmAudio();
        DisableHintCommand();
        EnableHelpPanel = false;
        // The counter is raised before the guide is cleared. Clearing an active guide sets the
        // counter back to zero, so three resets in a row only reach MaxResetLevel while no guide
        // is showing. For example, the third reset with no guide gives 3 and requests the key
        // guide, unless that guide was already shown.
        resetLevelCount++;

        // A reset ends any time-item pause.
        if (gamePaused)
        {
            gamePaused = false;
            NotifyPropertyChanged("TimeCount");
        }

        // Resetting rebuilds the level and, after resetDuration, goes back through PrepareState.
        hsm.ChangeState("ResetState", true);

        GuiderType = PowerUpGuider.None;
        CheckThreeTimesOverResetLevel();
    }

    bool CanResetLevel()
    {
        // Reset is blocked while a block rotates or the endless step box has been triggered.
        // Otherwise it is allowed only in the idle state, or when the help panel is open.
        if (Instance.currentRotateBlock)
        {
            return false;
        }
        if (useEndlessStepEnabled)
        {
            return false;
        }
        return hsm.In(IdleStateName) || EnableHelpPanel;
    }

    bool CanUndo()
    {
        if (currentRotateBlock)
        {
            return false;
        }
        if (useEndlessStepEnabled)
        {
            return false;
        }
        // Undo is offered only in normal mode, and then only when the map has a move to undo or
        // the help panel is open.
        return (EnableHelpPanel || MapManager.Instance.CanUndo()) && 
            gameMode == GameMode.Normal;
    }

    bool CanHint()
    {
        // The hint is available when none is active and play is idle, or when the help panel is
        // open.
        return EnableHelpPanel || (!EnableHint && CheckIsNormalState());
    }

    void HelpCommand()
    {
        // Help is ignored between a reset click and the reset state starting. helpClicked stays
        // set and later stops the level-2 flicker.
        if (resetClicked)
        {
            return;
        }
        helpClicked = true;
        PlayConfirmAudio();
        EnableHelpPanel = !EnableHelpPanel;
    }

    /// <summary>
    /// Called every frame by IdleState. While the player is not marked as waiting, it accumulates
    /// frame time, and once the total passes maxWaitTime with the help panel closed it asks for the
    /// key guide. The setter ignores repeat requests.
    /// </summary>
    void CheckTenSecondsNoOpration()
    {
        if (playerWait)
        {
            return;
        }
        waitTime += Time.deltaTime;
        if (waitTime > maxWaitTime && !enableHelpPanel)
        {
            GuiderType = PowerUpGuider.KeyGuide;
        }
    }

    void CheckThreeTimesOverResetLevel()
    {
        // Auto-move levels never get the key guide from repeated resets.
        if (resetLevelCount >= MaxResetLevel)
        {
            if (gameMode != GameMode.AutoMove)
            {
                GuiderType = PowerUpGuider.KeyGuide;
            }
        }
    }

    /// <summary>
    /// Requests the time guide; this only applies to auto-move levels.
    /// </summary>
    public void OnMoveEdge()
    {
        if (gameMode != GameMode.AutoMove)
        {
            return;
        }

        GuiderType = PowerUpGuider.TimeGuide;
    }
    public void OnStepNotEnough()
    {
        // The steps guide request goes through the setter, so it is refused if a higher guide such
        // as TimeGuide is showing. In an endless level before the goal connects, only the first
        // call opens the step box and locks the step-related commands.
        GuiderType = PowerUpGuider.StepsGuide;
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel && !connectGoalZone && !useEndlessStepEnabled)
        {
            useEndlessStepEnabled = true;
            MessageBoxManager.Instance.Open("EndlessStepMessageBox", new MessageBoxManager.MessageBoxArgs());
        }
    }
    /// <summary>
    /// Only clears the steps guide; other guides stay.
    /// </summary>
    public void OnStepEnough()
    {
        if (guiderType == PowerUpGuider.StepsGuide)
        {
            GuiderType = PowerUpGuider.None;
        }
    }
    /// <summary>
    /// Predicts whether the run will pass, using the task type of the first task (CollectCount when
    /// there are no tasks). For collection, it adds the active collectibles still on the remaining
    /// road to the current stars. With both thresholds at 1, a total of 2 returns true, and a total
    /// of 0 returns false unless it equals MaxStarCount while a card is present. For other task
    /// types it counts finished tasks instead and ignores the road.
    /// </summary>
    public bool PrecomputeWillWin(Queue<BlockItem> remainRoads)
    {
        ObservableList<GameTaskModel> taskList = TaskViewModel.Instance.TaskList;
        KPIType type = taskList.Count > 0 ? taskList[0].dataType : KPIType.CollectCount;
        if (type == KPIType.CollectCount)
        {
            int count = 0;
            foreach (BlockItem item in remainRoads)
            {
                if (item.ownedCollect == null || !item.ownedCollect.gameObject.activeSelf)
                {
                    continue;
                }
                count++;
            }
            int total = InGameGameData.Instance.StarCount + count;
            if (total == InGameGameData.MaxStarCount && ContainsCard())
            {
                return true;
            }
            if (total < CardLevelCollectCount && ContainsCard())
            {
                return false;
            }
            return total > 0;
        }
        else
        {
            int count = 0;
            foreach (var task in TaskViewModel.Instance.TaskList)
            {
                if (!task.IsDone)
                {
                    continue;
                }
                count++;
            }
            // Endless levels pass only when every star is earned, that is when finished tasks
            // reach MaxStarCount.
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                if (count < InGameGameData.MaxStarCount)
                {
                    return false;
                }
                return true;
            }
            if (count == InGameGameData.MaxStarCount && ContainsCard())
            {
                return true;
            }
            if (count < CardLevelCollectCount && ContainsCard())
            {
                return false;
            }
            return count >= NormalCollectCount;
        }
    }

    public int GetCollectCountCondition()
    {
        return ContainsCard() ? CardLevelCollectCount : NormalCollectCount;
    }

    /// <summary>
    /// Design mode never has a card. Offline play treats the level as having one, and online play
    /// asks whether the collection item set is complete.
    /// </summary>
    public bool ContainsCard()
    {
        if (instance.gameMode == GameMode.DesignMode)
        {
            return false;
        }
        if (!InGameGameData.Instance.UseExternal)
        {
            return true;
        }
        return InGameCollectItemController.Instance.IsCollectDone;
    }

    public bool IsGameOver()
    {
        return hsm.In("GameOverState");
    }

    /// <summary>
    /// Same mode rules as ContainsCard. Online, it returns the flag other code sets when the card
    /// is obtained for the first time.
    /// </summary>
    public bool IsFirstGetCard()
    {
        if (instance.gameMode == GameMode.DesignMode)
        {
            return false;
        }
        if (!InGameGameData.Instance.UseExternal)
        {
            return true;
        }
        return isFirstGetCard;
    }

    /// <summary>
    /// Restarts preparation from any state except the editor.
    /// </summary>
    public void PrepareGame()
    {
        if (hsm.In(EditorStateName))
        {
            return;
        }

        hsm.ChangeState("PrepareState", true);
    }

    /// <summary>
    /// Used as the Help command's can-execute check. The result is whether play is idle, but on
    /// external level 2 it also drives the help button flicker as a side effect. The flicker stops
    /// once help is unavailable or has been clicked, and the icon turns white when it was clicked
    /// while available. The flicker restarts when help is available and has not been clicked.
    /// </summary>
    public bool CheckCanClickHelp()
    {
        if (!InGameGameData.Instance.UseExternal)
        {
            return CheckIsNormalState();
        }
        bool ret = CheckIsNormalState();
        int levelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
        if (levelID == 2)
        {
            StarFlyController ctrl = StarFlyController.Instance;
            if (ctrl && ctrl.helpFlickerAnimator.enabled && (!ret || helpClicked))
            {
                ctrl.helpFlickerAnimator.enabled = false;
                Image img = ctrl.helpFlickerAnimator.GetComponent<Image>();
                if (helpClicked && ret)
                {
                    img.color = Color.white;
                }
            }
            else if (ctrl && !ctrl.helpFlickerAnimator.enabled && ret && !helpClicked)
            {
                ctrl.helpFlickerAnimator.enabled = true;
            }
        }
        return ret;
    }

    public bool CheckIsNormalState()
    {
        // hsm is built in Start, so earlier calls report that the game is not in a normal state.
        if (hsm == null)
        {
            return false;
        }
        // Normal state means idle play, or the editor state in design mode.
        return hsm.In(IdleStateName) || (gameMode == GameMode.DesignMode && hsm.In(EditorStateName));
    }

    /// <summary>
    /// Called when the drawn path reaches the goal zone. It blocks further guides, clears the
    /// current one, starts the pre-connect timer and shows the acceleration mask. The hand shows
    /// only on the tutorial level. If the remaining road cannot win, the goal card disappears.
    /// </summary>
    public void ConnectGoalZone(Queue<BlockItem> roadList)
    {
        if (hsm.In(EditorStateName))
        {
            return;
        }

        connectGoalZone = true;
        GuiderType = PowerUpGuider.None;
        hsm.ChangeState("PreConnectGoalZoneState", true);
        EnableAccMask = true;

        if (InGameGameData.Instance.UseExternal)
        {
            int levelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
            if (levelID == AccTutorialLevelID)
            {
                EnableAccHand = true;
            }
            else
            {
                EnableAccHand = false;
            }
        }

        if (!PrecomputeWillWin(roadList))
        {
            MapManager.Instance.goalZone.CardDisappear();
        }

        // Adds a star for each finished step-count task. The first task of any other type ends the
        // method, so stars are awarded and the star display updated only when every task tracks
        // step count.
        foreach (var task in TaskViewModel.Instance.TaskList)
        {
            if (task.dataType != KPIType.StepCount)
            {
                return;
            }

            if (task.IsDone)
            {
                InGameGameData.Instance.StarCount++;
            }
        }

        if (StarFlyController.Instance)
        {
            StarFlyController.Instance.EnableStar(InGameGameData.Instance.StarCount);
        }
    }

    public void EndGame(bool isSuccess)
    {
        if (hsm.In(EditorStateName))
        {
            return;
        }

        // For success, a non-endless level below the star minimum is turned into a
        // TargetUnCompleted failure. For example, a story level ending with 0 stars goes to
        // GameOverState. Endless successes wait in EndlessSuccessWaitState and then continue to
        // the next level.
        if (isSuccess)
        {
            if (EndlessLevelDataContainer.Instance.levelType != LevelType.EndlessLevel && ContainsCard() && InGameGameData.Instance.StarCount < CardLevelCollectCount)
            {
                InGameCardController.Instance.LevelFail(FailMode.TargetUnCompleted);
                hsm.ChangeState("GameOverState", true);
            }
            else if (EndlessLevelDataContainer.Instance.levelType != LevelType.EndlessLevel && InGameGameData.Instance.StarCount < NormalCollectCount)
            {
                InGameCardController.Instance.LevelFail(FailMode.TargetUnCompleted);
                hsm.ChangeState("GameOverState", true);
            }
            else
            {
                if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
                {
                    hsm.ChangeState("EndlessSuccessWaitState", true);
                }
                else
                {
                    hsm.ChangeState("GameSuccessState", true);
                }
            }
        }
        else
        {
            // An endless level that ends unsuccessfully still counts as a success when the endless
            // container's CheckSuccess passes; otherwise it ends in the endless over state.
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                if(EndlessLevelDataContainer.Instance.CheckSuccess())
                {
                    hsm.ChangeState("EndlessSuccessState", true);
                }
                else
                {
                    hsm.ChangeState("EndlessOverState", true);
                }
                return;
            }
            InGameCardController.Instance.LevelFail(failMode);
            hsm.ChangeState("GameOverState", true);
        }
    }

    /// <summary>
    /// Debug-only shortcut: from idle play, it skips to a success, or to the next level in endless
    /// mode.
    /// </summary>
    public void FakeSuccess()
    {
        if (!Debug.isDebugBuild)
        {
            return;
        }

        if (hsm.In("FakeSuccessState") || !CheckIsNormalState())
        {
            return;
        }

        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
        {
            hsm.ChangeState("EndlessContinueState", true);
        }
        else
        {
            hsm.ChangeState("FakeSuccessState", true);
        }
    }

    /// <summary>
    /// Uses the same thresholds as EndGame: endless needs MaxStarCount stars, and other levels need
    /// at least NormalCollectCount, or CardLevelCollectCount when a card is present.
    /// </summary>
    public bool CheckWillWin()
    {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
        {
            if (InGameGameData.Instance.StarCount < InGameGameData.MaxStarCount)
            {
                return false;
            }
            return true;
        }

        if (ContainsCard() && InGameGameData.Instance.StarCount < CardLevelCollectCount)
        {
            return false;
        }

        if (InGameGameData.Instance.StarCount < NormalCollectCount)
        {
            return false;
        }
        return true;
    }

    void PlayConfirmAudio()
    {
        // The confirm sound plays even while audio is paused, so button feedback works on the help
        // panel.
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlayAudioIgnorePause(AudioName.Confirm);
        }
    }

    #region 内部类

    /// <summary>
    /// 待機狀態(待機狀態中可以開始遊玩遊戲)
    /// </summary>
    class IdleState : State<GamePlayStateController>
    {
        /// <summary>
        /// Endless countdown timer. It is built once, and this class never resets it, so time keeps
        /// running down across returns to idle.
        /// </summary>
        private Timer timer;
        public IdleState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.endlessLevelTime, false);
        }

        public override void Update()
        {
            // Idle-guide counting runs for every level type; only endless levels go on to the
            // countdown.
            owner.CheckTenSecondsNoOpration();

            if (EndlessLevelDataContainer.Instance.levelType != LevelType.EndlessLevel)
            {
                return;
            }

            timer.Update();
            // The remaining time is rounded to whole seconds for display. When it reaches zero,
            // EndGame(false) lets the endless rules choose between the success state and the over
            // state.
            owner.CountDown = Mathf.RoundToInt(timer.RemainTime);
            if (owner.countDown <= 0)
            {
                owner.EndGame(false);
            }
        }
    }

    /// <summary>
    /// 編輯模式
    /// </summary>
    class EditorState : State<GamePlayStateController>
    {
        public EditorState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
        }
    }

    /// <summary>
    /// 重置關卡
    /// </summary>
    class ResetState : State<GamePlayStateController>
    {
        private Timer timer;

        public ResetState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer= new Timer(owner.resetDuration, false);
        }

        /// <summary>
        /// Clears level data and the map, notifies reset listeners, allows Help again and restarts
        /// the idle count. waitTime is zeroed directly because OperationCount only does that when
        /// its value changes.
        /// </summary>
        public override void OnEnter()
        {
            timer.Reset();
            InGameGameData.Instance.ResetData();
            MapManager.Instance.ResetMapData();
            owner.ResetEvent.Invoke(true);
            owner.resetClicked = false;
            owner.OperationCount = 0;
            owner.waitTime = 0.0f;
        }

        public override void Update()
        {
            timer.Update();
            // After resetDuration the level goes through the normal preparation again.
            if (timer.IsEnd)
            {
                hsm.ChangeState("PrepareState", true);
            }
        }
    }

    /// <summary>
    /// 準備狀態
    /// </summary>
    public class PrepareState : State<GamePlayStateController>
    {
        private Timer timer;
        private bool fxEnabled;

        public PrepareState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.prepareDuration, false);
        }

        /// <summary>
        /// Replaces the timer with one of a new length; the new timer is restarted on the next
        /// OnEnter.
        /// </summary>
        public void ResetTimerDuration(float duration)
        {
            timer=new Timer(duration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            fxEnabled = false;
        }

        public override void Update()
        {
            // The timer advances even while the scene is loading, but nothing completes until
            // loading is done, so a slow load can end the wait on the first frame after it
            // finishes.
            timer.Update();
            if(SceneChangeController.Instance && !SceneChangeController.Instance.CheckLoadDone())
            {
                return;
            }
            if (timer.IsEnd)
            {
                // Pathfinding starts before switching to idle. In external mode a tutorial is
                // checked only when CheckIfNeedPopLevelIntro returns false for the level.
                MapManager.Instance.StartPathFinding();
                hsm.ChangeState(IdleStateName, true);
                if (InGameGameData.Instance.UseExternal)
                {
                    int levelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
                    if (!TutorialManager.Instance.CheckIfNeedPopLevelIntro(levelID))
                    {
                        TutorialManager.Instance.CheckIfNeedPopTutorial(levelID);
                    }
                }

            }

            // The move-in sound and character effects play once per entry, when the remaining time
            // drops below moveInFxPoint. With the defaults (a 1.0 s duration against a 2.0 s
            // point) that is the first update after loading.
            if (timer.RemainTime < owner.moveInFxPoint && !fxEnabled)
            {
                if (GameAudioManager.GetInstance())
                {
                    GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Reborn);
                }
                foreach (MainCharacter character in MapManager.Instance.CharacterList)
                {
                    character.PlayMoveInFx();
                }
                fxEnabled = true;
            }
        }
    }

    class PreConnectGoalZoneState : State<GamePlayStateController>
    {
        private Timer timer;

        public PreConnectGoalZoneState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.preConnectGoalDuration, false);
        }

        /// <summary>
        /// Plays the link sound, then after preConnectGoalDuration starts every character moving,
        /// removes the map hint and enters ConnectGoalZoneState.
        /// </summary>
        public override void OnEnter()
        {
            timer.Reset();
            if (GameAudioManager.GetInstance())
            {
                GameAudioManager.GetInstance().PlaySingleAudio(AudioName.LinkLine);
            }
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                List<MainCharacter> charList = MapManager.Instance.CharacterList;
                foreach (MainCharacter character in charList)
                {
                    character.StartMove();
                }
                MapManager.Instance.DisableHintCommand();
                hsm.ChangeState("ConnectGoalZoneState", true);
            }
        }
    }

    class ConnectGoalZoneState : State<GamePlayStateController>
    {
        public ConnectGoalZoneState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {

        }

        /// <summary>
        /// Keeps the acceleration mask shown while the characters run to the goal.
        /// DisableHintCommand can hide it, and the end states hide it as well.
        /// </summary>
        public override void OnEnter()
        {
            owner.EnableAccMask = true;
        }
    }

    /// <summary>
    /// 遊戲結束狀態(指本關卡挑戰失敗)
    /// </summary>
    class GameOverState : State<GamePlayStateController>
    {
        private Timer timer;

        public GameOverState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.failDuration, false);
        }

        /// <summary>
        /// In external mode the failure is reported as a story level end with no stars, no
        /// collected items and 0 for every task KPI.
        /// </summary>
        public override void OnEnter()
        {
            //通知server失敗
            timer.Reset();

            if (InGameGameData.Instance.UseExternal)
            {
                LocalServerService service = LocalServerService.Instance;
                StoryLevelEndMessage endMessage = new StoryLevelEndMessage();
                endMessage.starNumber = LevelStarNumber.None;
                endMessage.collectItemCount = 0;
                endMessage.valueDictionary = new Dictionary<KPIType, int>();
                foreach(var pair in TaskViewModel.Instance.taskModelDictionary)
                {
                    endMessage.valueDictionary.Add(pair.Key, 0);
                }
                service.EndStoryLevel(endMessage);
            }
        }

        public override void Update()
        {
            timer.Update();
            // After failDuration the fail view appears, the info, hand and mask are hidden, and
            // recording stops in StatisticState.
            if (timer.IsEnd)
            {
                owner.EnableFailView = true;
                owner.DisableInfo = true;
                owner.EnableAccHand = false;
                owner.EnableAccMask = false;
                hsm.ChangeState("StatisticState", true);
            }
        }
    }

    /// <summary>
    /// 遊戲成功狀態
    /// </summary>
    class GameSuccessState : State<GamePlayStateController>
    {
        private Timer timer;

        public GameSuccessState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.victoryDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            if (InGameGameData.Instance.UseExternal)
            {
                // The fragment display is seeded from the player's diamonds before the result is
                // sent.
                InGameCardController.Instance.DreamFragment = PlayerCharacter.Instance.Diamond;
            }
            //通知server過關
            if (InGameGameData.Instance.UseExternal)
            {
                LocalServerService service = LocalServerService.Instance;
                StoryLevelEndMessage endMessage = new StoryLevelEndMessage();
                endMessage.starNumber = (LevelStarNumber)InGameGameData.Instance.StarCount;
                endMessage.valueDictionary = new Dictionary<KPIType, int>();
                endMessage.collectItemCount = InGameGameData.Instance.fragmentItemCount;
                foreach (var pair in TaskViewModel.Instance.taskModelDictionary)
                {
                    // Each KPI reports its progress rounded up; for example, 4.2 is sent as 5.
                    endMessage.valueDictionary.Add(pair.Key, Mathf.CeilToInt(pair.Value.CurrentDoneProgress));
                }
                // Story levels report through the story end; every other type reports through the
                // daily end.
                if (EndlessLevelDataContainer.Instance.levelType == LevelType.NormalLevel)
                {
                    service.EndStoryLevel(endMessage);
                }
                else
                {
                    service.EndDailyLevel(endMessage);
                }
            }
        }

        public override void Update()
        {
            timer.Update();
            // One screenshot is taken once the timer passes captureScreenPoint; the owner flag
            // stops any repeat.
            if (!owner.enableCaptureScreen && timer.Exceed(owner.captureScreenPoint))
            {
                owner.enableCaptureScreen = true;
                ScreenshotController.CaptureGameshot();
            }
            if (timer.IsEnd)
            {
                InGameCollectItemController collectCtrl = InGameCollectItemController.Instance;
                // A full collection earned for the first time opens the gacha box and waits in
                // FlipCardState. Every other case shows the success view and goes straight to
                // statistics.
                if (collectCtrl.CurrentCollectCount >= collectCtrl.MaxCollectCount && 
                    owner.isFirstGetCard)
                {
                    MessageBoxManager.Instance.Open("RandomGachaboxMessagebox", new MessageBoxManager.MessageBoxArgs());
                    hsm.ChangeState("FlipCardState", true);
                }
                else
                {
                    owner.EnableSuccessView = true;
                    owner.DisableInfo = true;
                    owner.EnableAccHand = false;
                    InGameCardController.Instance.NormalSuccess();
                    hsm.ChangeState("StatisticState", true);
                }
                owner.EnableAccMask = false;
            }
        }
    }

    class FlipCardState : State<GamePlayStateController>
    {
        public FlipCardState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {

        }

        /// <summary>
        /// Runs when the flip-done callback moves the machine on. It shows the success view, hides
        /// the goal card and sends the card to the UI target's screen position, with depth set to
        /// zero so the point lies in the screen plane.
        /// </summary>
        public override void OnExit()
        {
            owner.EnableSuccessView = true;
            owner.DisableInfo = true;
            owner.EnableAccHand = false;
            var zone = MapManager.Instance.goalZone;
            var cam = InGameCardController.Instance.uiCamera;
            Vector3 targetPos = cam.WorldToScreenPoint(StarFlyController.Instance.cardTarget.position);
            targetPos.z = 0;
            zone.card.SetActive(false);
            InGameCardController.Instance.OnGetCard(targetPos);
        }
    }

    class FakeSuccessState : State<GamePlayStateController>
    {
        private Timer timer;

        public FakeSuccessState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(0.1f, false);
        }

        /// <summary>
        /// Debug success in external mode: stars are set to MaxStarCount, the level's maximum
        /// collection amount is credited after the collection data is loaded, and the result is
        /// sent as a story level end.
        /// </summary>
        public override void OnEnter()
        {
            timer.Reset();
            if (InGameGameData.Instance.UseExternal)
            {
                InGameCardController.Instance.DreamFragment = PlayerCharacter.Instance.Diamond;
            }
            //通知server過關
            if (InGameGameData.Instance.UseExternal)
            {
                InGameGameData.Instance.StarCount = InGameGameData.MaxStarCount;
                LevelNodeInfo levelInfo = GameStateManager.Instance.SelectedLevelNode;
                InGameGameData.Instance.fragmentItemCount = levelInfo.NestLevelData.MaxCollectionAmount;
                LocalServerService service = LocalServerService.Instance;
                StoryLevelEndMessage endMessage = new StoryLevelEndMessage();
                endMessage.starNumber = (LevelStarNumber)InGameGameData.Instance.StarCount;
                endMessage.valueDictionary = new Dictionary<KPIType, int>();
                endMessage.collectItemCount = InGameGameData.Instance.fragmentItemCount;
                InGameCollectItemController.Instance.LoadData();
                InGameCollectItemController.Instance.CurrentCollectCount += endMessage.collectItemCount;
                foreach (var pair in TaskViewModel.Instance.taskModelDictionary)
                {
                    endMessage.valueDictionary.Add(pair.Key, Mathf.CeilToInt(pair.Value.CurrentDoneProgress));
                }
                service.EndStoryLevel(endMessage);
            }
        }

        public override void Update()
        {
            timer.Update();
            // After 0.1 s it behaves like GameSuccessState's end without the screenshot or gacha
            // box: a first full collection gets the card right away, otherwise it counts as a
            // normal success.
            if (timer.IsEnd)
            {
                owner.EnableSuccessView = true;
                owner.DisableInfo = true;
                owner.EnableAccHand = false;
                var zone = MapManager.Instance.goalZone;
                var cam = InGameCardController.Instance.uiCamera;
                Vector3 targetPos = cam.WorldToScreenPoint(StarFlyController.Instance.cardTarget.position);
                targetPos.z = 0;
                InGameCollectItemController collectCtrl = InGameCollectItemController.Instance;
                if (collectCtrl.CurrentCollectCount >= collectCtrl.MaxCollectCount &&
                    owner.isFirstGetCard)
                {
                    zone.card.SetActive(false);
                    InGameCardController.Instance.OnGetCard(targetPos);
                }
                else
                {
                    InGameCardController.Instance.NormalSuccess();
                }
                owner.EnableAccMask = false;
                hsm.ChangeState("StatisticState", true);
            }
        }
    }

    class EndlessSuccessState : State<GamePlayStateController>
    {
        private Timer timer;

        public EndlessSuccessState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(0.1f, false);
        }

        /// <summary>
        /// Reports the reached endless level count to the server, then shows success after 0.1 s.
        /// </summary>
        public override void OnEnter()
        {
            timer.Reset();
            if (InGameGameData.Instance.UseExternal)
            {
                EndlessEndMessage endMsg = new EndlessEndMessage();
                endMsg.LevelCount = EndlessLevelDataContainer.Instance.CurrentLevel;
                endMsg.levelID = EndlessLevelDataContainer.Instance.currentLevelID;
                ClientService.Instance.ServerService.EndEndlessLevel(endMsg);
            }
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                owner.EnableSuccessView = true;
                owner.DisableInfo = true;
                owner.EnableAccHand = false;
                owner.EnableAccMask = false;
                InGameCardController.Instance.NormalSuccess();
                hsm.ChangeState("StatisticState", true);
            }
        }
    }

    class EndlessSuccessWaitState : State<GamePlayStateController>
    {
        private Timer timer;

        public EndlessSuccessWaitState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.victoryDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
        }

        /// <summary>
        /// Holds for victoryDuration before moving to the next endless level.
        /// </summary>
        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState("EndlessContinueState", true);
            }
        }
    }

    class EndlessContinueState : State<GamePlayStateController>
    {
        private Timer timer;
        private bool loading;
        private bool rippleEffect;

        public EndlessContinueState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            // Constructed in Start, so the ripple effect from MapManager replaces any inspector
            // value, and MapManager must exist by then.
            owner.rippleEffect = MapManager.Instance.rippleEffect;
            timer = new Timer(owner.rippleDuration, false);
        }

        /// <summary>
        /// The character jumps and the endless container moves to the next level, carrying over the
        /// remaining steps. That level becomes the selected node, and the scene and config to load
        /// are recorded globally. The music fades, an ad is requested, and the one-shot flags are
        /// cleared.
        /// </summary>
        public override void OnEnter()
        {
            MainCharacter character = MapManager.Instance.CharacterList[0];
            character.Jump();
            LevelNodeInfo levelInfo = EndlessLevelDataContainer.Instance.MoveNextEndlessLevel(TaskViewModel.Instance.RemainSteps);
            GameStateManager.Instance.SelectedLevelNode = levelInfo;
            GlobalManager global = GlobalManager.Instance;
            global.nextSceneName = levelInfo.SceneAssetName;
            global.levelData.levelConfigID = levelInfo.AssetName;
            loading = false;
            rippleEffect = false;
            GameAudioManager.GetInstance().FadeOutBgm();
            ClientService.Instance.ServerService.ViewAd(AdCategory.NativeAd);
        }

        public override void Update()
        {
            // The ripple plays once, when the timer's NormalizedExceed check for
            // characterJumpDuration passes. It is centred on the character's viewport position
            // with the vertical coordinate flipped.
            if (!rippleEffect && timer.NormalizedExceed(owner.characterJumpDuration))
            {
                MainCharacter character = MapManager.Instance.CharacterList[0];
                rippleEffect = true;
                Vector2 portPos = Camera.main.WorldToViewportPoint(character.transform.position);
                portPos.y = 1 - portPos.y;
                owner.rippleEffect.Play(portPos); 
            }
            // After the load starts, the timer stops and no further load is requested.
            if (loading)
            {
                return;
            }
            timer.Update();
            if (timer.IsEnd)
            {
                loading = true;
                string sceneName = GameStateManager.Instance.SelectedLevelNode.SceneAssetName;
                SceneChangeController.Instance.OpenLevel(sceneName);
            }
        }
    }

    class EndlessOverState : State<GamePlayStateController>
    {
        private Timer timer;

        public EndlessOverState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.failDuration, false);
        }

        /// <summary>
        /// Reports an endless end with level count 0, then shows the fail view after failDuration.
        /// </summary>
        public override void OnEnter()
        {
            //通知server失敗
            timer.Reset();
            if (InGameGameData.Instance.UseExternal)
            {
                EndlessEndMessage endMsg = new EndlessEndMessage();
                endMsg.LevelCount = 0;
                endMsg.levelID = EndlessLevelDataContainer.Instance.currentLevelID;
                ClientService.Instance.ServerService.EndEndlessLevel(endMsg);
            }
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                owner.EnableFailView = true;
                owner.DisableInfo = true;
                owner.EnableAccHand = false;
                owner.EnableAccMask = false;
                hsm.ChangeState("StatisticState", true);
            }
        }
    }

    class StatisticState : State<GamePlayStateController>
    {
        public StatisticState(GamePlayStateController owner, HierarchicalStateMachine hsm)
            :base(owner, hsm)
        {

        }

        /// <summary>
        /// Every outcome path ends here, and any active screen recording is stopped.
        /// </summary>
        public override void OnEnter()
        {
            if (owner.serviceProvider != null)
            {
                owner.serviceProvider.StopRecording();
            }
        }
    }

    #endregion
    
    #region c# props
    /// <summary>
    /// Design mode starts in the editor state and has no card. Auto-move levels disable the step
    /// item, get the time guide at map edges and never get the key guide from resets.
    /// </summary>
    public enum GameMode
    {
        Normal,
        AutoMove,
        DesignMode
    }

    /// <summary>
    /// Passed to InGameCardController.LevelFail to describe the failure.
    /// </summary>
    public enum FailMode
    {
        TargetUnCompleted,
        DownCliff,
        CollidePitfall,
        StepOut
    }
    #endregion

    /// <summary>
    /// Order matters: the GuiderType setter only replaces a guide with a higher value, and None (0)
    /// clears it.
    /// </summary>
    public enum PowerUpGuider
    {
        None = 0,
        KeyGuide,
        StepsGuide,
        TimeGuide
    }
}
