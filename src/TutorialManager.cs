/*
 * Runs in-level tutorials. On start it requests a saved bit mask of completed tutorial flags. For
 * each level it can show an intro panel, an item preview and a sequence of drag demonstrations in
 * which a hand moves between two map blocks. Completed flags are OR-ed into the mask and sent
 * through LocalServerService. It is registered as the binding source "TutorialManager" for
 * EnableLevelIntro, LevelIntro and ExitEvent, and most entry points return early in endless
 * levels.
 */
using UnityEngine;
using System.Collections.Generic;

using Gravity;
using Gravity.DOB;
using Gravity.DataBinding;

public class TutorialManager : BindableMonoBehaviour {
    #region Singleton
    private static TutorialManager instance;
    public static TutorialManager Instance {
        get {
            if(!instance) {
                instance = FindObjectOfType<TutorialManager>();
            }
            return instance;
        }
    }
    #endregion

    /// <summary>
    /// Item-preview tutorial for one level, keyed by levelID in Awake; type is the bit tested and
    /// set in the completion mask.
    /// </summary>
    [System.Serializable]
    public class TutorialConfig {
        public TutorialFlag type;
        public int levelID;
        public string iconName;
        public bool needLocalizeIcon;
    }

    [System.Serializable]
    public class TutorialIntroConfig {
        public TutorialFlag type;
        public int levelID;
        public string descKey;
    }

    /// <summary>
    /// One drag step, in which the hand moves from the start block to the end block. isRotate
    /// switches to the screen-space click hand and must match the player's action. needPlayer also
    /// requires the first character to stand on the dragged block.
    /// </summary>
    [System.Serializable]
    public class TutorialDragConfig {
        public TutorialFlag type;
        public int levelID = 1;
        public IntIndexVector2 start;
        public IntIndexVector2 end;
        public bool isRotate;
        public bool needPlayer;
    }

    public TutorialConfig[] configs;
    public TutorialDragConfig[] dragConfigs;
    public TutorialIntroConfig[] introConfigs;

    public float dragDuration;
    public float waitTime;
    public float animationDelayTime = 0.5f;

    private Timer animationTimer;

    /// <summary>
    /// enableDelay is true while the delay after the exit command runs; exit blocks a second
    /// ExitPanel until CheckIfNeedPopLevelIntro shows a new intro.
    /// </summary>
    private bool enableDelay = false;
    private bool exit = false;
    public bool EnableDrag {
        get {
            return enableDrag;
        }
    }

    private bool enableClickHand = false;
    public bool EnableClickHand
    {
        get
        {
            return enableClickHand;
        }
        set
        {
            enableClickHand = value;
        }
    }

    private bool enableLevelIntro = false;
    public bool EnableLevelIntro
    {
        get
        {
            return enableLevelIntro;
        }
        set
        {
            this.SetProperty(ref enableLevelIntro, value);
        }
    }

    private string levelIntro;
    public string LevelIntro
    {
        get
        {
            return levelIntro;
        }
        set
        {
            this.SetProperty(ref levelIntro, value);
        }
    }

    private BooleanEvent exitEvent = new BooleanEvent();
    public BooleanEvent ExitEvent
    {
        get
        {
            return exitEvent;
        }
        set
        {
            this.SetProperty(ref exitEvent, value);
        }
    }

    private Dictionary<int,TutorialConfig> configDictionary;
    private Dictionary<int, TutorialIntroConfig> introConfigDictionary;
    /// <summary>
    /// Bit mask of completed tutorials: each TutorialFlag is tested with &amp; and set with |=, and
    /// server replies replace the whole value.
    /// </summary>
    private uint tutorialState = 0;
    
    private Vector3 dragStartPosition;
    private Vector3 dragEndPosition;
    private Timer timer;
    private bool enableDrag;
    private GameObject hand;
    
    /// <summary>
    /// Position in currentLevelDragConfig of the next step to start; InitDragTutorial advances it
    /// even when it then skips that step.
    /// </summary>
    private int tutorialIndex = 0;

    private TutorialDragConfig dragConfig;
    private List<TutorialDragConfig> currentLevelDragConfig;

    private Timer waitTimer;
    private bool enableWait;

    /// <summary>
    /// Level whose intro was shown, read when the intro delay ends so that level's item tutorial
    /// check can run.
    /// </summary>
    private int cachedLevelID;

    public ICommand ExitPanelCommand { get; set; }

    #region MonoBehaviour
    /// <summary>
    /// A duplicate levelID in configs or introConfigs makes Dictionary.Add throw, so each level may
    /// have at most one of each.
    /// </summary>
    void Awake() {
        instance = this;
        configDictionary = new Dictionary<int, TutorialConfig>();
        foreach(var config in configs) {
            configDictionary.Add(config.levelID, config);
        }
        introConfigDictionary = new Dictionary<int, TutorialIntroConfig>();
        foreach (var config in introConfigs)
        {
            introConfigDictionary.Add(config.levelID, config);
        }
        // The timers copy their durations from the inspector fields here, so later edits to those
        // fields do not reach them.
        timer = new Timer(dragDuration);
        waitTimer = new Timer(waitTime);
        animationTimer = new Timer(animationDelayTime);
        ExitPanelCommand = new RelayCommand(ExitPanel);

        ClientService.Instance.ReplyGetTriggerTutorialStateEvent += Instance_ReplyGetTutorialFlagEvent;
        ClientService.Instance.ReplySetTriggerTutorialStateEvent += Instance_ReplySetTutorialFlagEvent;
        // The state request is sent only after both reply handlers are subscribed, so even an
        // immediate reply is handled.
        LocalServerService.Instance.GetTriggerTutorialState();
        BindingManager.Instance.AddSource(this, "TutorialManager");
    }

    void Update() {
        UpdateIntroAnimationTimer();

        // When the pause between drag steps ends, the step selected in CompleteDragTutorial is
        // started.
        if(enableWait) {
            waitTimer.Update();
            if(waitTimer.IsEnd) {
                enableWait = false;
                InitDragTutorial();
            }
        }

        // The hand loops: it moves from start to end over dragDuration, then the timer resets and
        // the hand jumps back to the start.
        if(!enableDrag || !hand) {
            return;
        }
        timer.Update();
        hand.transform.position = Vector3.Lerp(dragStartPosition, dragEndPosition, timer.NormalizedTime);
        if(timer.IsEnd) {
            timer.Reset();
        }
    }

    /// <summary>
    /// Callers OR the bit in locally before sending, so a failed reply leaves that local value as
    /// it is.
    /// </summary>
    private void Instance_ReplySetTutorialFlagEvent(TutorialResult result, uint flag)
    {
        if(result == TutorialResult.Success) {
            tutorialState = flag;
        }
    }

    private void Instance_ReplyGetTutorialFlagEvent(uint flag)
    {
        tutorialState = flag;
    }

    private void OnDisable() {
        instance = null;
    }

    private void OnDestroy() {
        ClientService.Instance.ReplyGetTriggerTutorialStateEvent -= Instance_ReplyGetTutorialFlagEvent;
        ClientService.Instance.ReplySetTriggerTutorialStateEvent -= Instance_ReplySetTutorialFlagEvent;
        BindingManager.Instance.RemoveSource(this);
    } 
    #endregion
    
    /// <summary>
    /// Needs dragConfig to be set. It converts the step's grid indices to world positions through
    /// MapManager, puts the hand at the start, restarts the loop timer and turns the hand on.
    /// </summary>
    void SetMapData() {
        var config = dragConfig;
        var map = MapManager.Instance;

        hand = map.tutorialHand;

        dragStartPosition = map.GetBlockPositionByIndex(config.start.rowIndex, config.start.columnIndex);
        dragEndPosition = map.GetBlockPositionByIndex(config.end.rowIndex, config.end.columnIndex);
        hand.transform.position = dragStartPosition;
        timer.Reset();
        enableDrag = true;
        SetEnableHand(true, dragStartPosition);
    }

    /// <summary>
    /// Runs only after ExitPanel. It advances timer, which was built from dragDuration, with
    /// unscaled time so it keeps going at time scale 0. When the timer ends, it closes the intro,
    /// returns to NormalState and runs the cached level's item tutorial check.
    /// </summary>
    void UpdateIntroAnimationTimer()
    {
        if (!enableDelay)
        {
            return;
        }

        timer.Update(Time.unscaledDeltaTime);
        if (timer.IsEnd)
        {
            enableDelay = false;
            ExitEvent.Invoke(false);
            EnableLevelIntro = false;
            LevelStateMachine.Instance.ChangeState("NormalState");
            CheckIfNeedPopTutorial(cachedLevelID);
        }
    }

    /// <summary>
    /// These guards make the exit command fire once per intro, because only
    /// CheckIfNeedPopLevelIntro clears exit.
    /// </summary>
    void ExitPanel()
    {
        if (exit || enableDelay)
        {
            return;
        }
        ExitEvent.Invoke(true);
        animationTimer.Reset();
        enableDelay = true;
        exit = true;
    }

    /// <summary>
    /// Only the level's first drag step decides: the result is true while its DragMoveBlock or
    /// DragMoveBlockA bit is still clear in the mask, and any other first-step type gives false.
    /// </summary>
    public bool CheckMoveBlockTutorialEnabled()
    {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
            return false;
        }

        // Returns false if LoadCurrentLevelConfig has not built the list yet.
        if(currentLevelDragConfig == null || currentLevelDragConfig.Count == 0) {
            return false;
        }

        if(currentLevelDragConfig[0].type == TutorialFlag.DragMoveBlock) {
            return (tutorialState & (uint)TutorialFlag.DragMoveBlock) == 0;
        }
        if(currentLevelDragConfig[0].type == TutorialFlag.DragMoveBlockA) {
            return (tutorialState & (uint)TutorialFlag.DragMoveBlockA) == 0;
        }
        return false;
    }

    /// <summary>
    /// Called after a step is performed. With two steps, starting the first sets the index to 1.
    /// Completing it then selects step 2 and starts it after waitTime through Update, which sets
    /// the index to 2. Completing step 2 then matches the count and saves only that last step's
    /// flag.
    /// </summary>
    public void CompleteDragTutorial() {
        if(tutorialIndex == currentLevelDragConfig.Count) {
            var config = dragConfig;
            tutorialState |= (uint)config.type;
            LocalServerService.Instance.SetTriggerTutorialState(tutorialState);
        }
        else {
            dragConfig = currentLevelDragConfig[tutorialIndex];
            enableWait = true;
            waitTimer.Reset();
        }
    }

    #region Query Methods
    /// <summary>
    /// Accepts a drag only if it begins at the step's start block with the same rotate mode and,
    /// for needPlayer steps, on the block where the first character stands.
    /// </summary>
    public bool CheckMatchTutorial(int row, int column, bool isRotate, BlockItem block) {  
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
            return false;
        }
        if(dragConfig == null && currentLevelDragConfig != null) {
            return false;
        }

        var flag = (dragConfig.start.rowIndex == row) &&
            (dragConfig.start.columnIndex == column) &&
            (dragConfig.isRotate == isRotate);
        if(dragConfig.needPlayer) {
            var character = MapManager.Instance.CharacterList[0];
            if(character.currentBlock != block) {
                flag = false;
            }
        }
        return flag;
    }

    /// <summary>
    /// The matching check for the drop: it compares the end block and, for needPlayer steps, the
    /// character's block.
    /// </summary>
    public bool CheckTargetMatch(int row, int column, BlockItem block) {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
            return false;
        }
        if(dragConfig == null && currentLevelDragConfig != null) {
            return false;
        }
        var flag = (dragConfig.end.rowIndex == row) &&
            (dragConfig.end.columnIndex == column);
        if(dragConfig.needPlayer) {
            var character = MapManager.Instance.CharacterList[0];
            if(character.currentBlock != block) {
                flag = false;
            }
        }
        return flag;
    }

    /// <summary>
    /// With no active step this reports completed; otherwise the result depends on whether the
    /// step's bit is set in the mask.
    /// </summary>
    public bool CheckTutorialHadCompleted() {
        if(dragConfig == null) {
            return true;
        }

        if(((uint)dragConfig.type & tutorialState) == 0) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// For a rotate step, this passes Vector3.zero as the click hand's world position.
    /// </summary>
    public void SetEnableHand(bool flag) {
        SetEnableHand(flag, Vector3.zero);
    }

    /// <summary>
    /// Needs dragConfig to be set. Rotate steps use the screen-space click hand; other steps toggle
    /// the map hand picked up in SetMapData, if there is one.
    /// </summary>
    public void SetEnableHand(bool flag, Vector3 position) {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
            return;
        }
        if(dragConfig.isRotate) {
            TutorialClickHandController.Instance.SetHand(flag, position);
            return;
        }
        if (!hand) {
            return;
        }
        hand.SetActive(flag);
    }
    #endregion

    #region Init Methods
    /// <summary>
    /// 每次加载地图都先将新手的信息保存
    /// </summary>
    public void LoadCurrentLevelConfig() {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
            return;
        }
        // Drag steps are only collected when UseExternal is true; otherwise currentLevelDragConfig
        // keeps its previous value or stays null.
        if (!InGameGameData.Instance.UseExternal) {
            return;
        }
        var levelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
        currentLevelDragConfig = new List<TutorialDragConfig>();                        
        var map = MapManager.Instance;
        foreach(var config in dragConfigs) {
            if(config.levelID != levelID) {
                continue;
            }
            currentLevelDragConfig.Add(config);

            // A step's start block is flagged tutorialMode only when a block exists at that cell,
            // so the map must already be built.
            if(map.map[config.start.rowIndex, config.start.columnIndex]) {
                map.map[config.start.rowIndex, config.start.columnIndex].tutorialMode = true;
            }
        }
    }

    /// <summary>
    /// 每次索引新的拖拽配置信息后都需要调用
    /// </summary>
    public bool InitDragTutorial() {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
            return false;
        }
        if (!InGameGameData.Instance.UseExternal) {
            return false;
        }
        var levelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
        // Returns false once every step of the level has been taken.
        if(currentLevelDragConfig.Count <= tutorialIndex) {
            return false;
        }
        dragConfig = currentLevelDragConfig[tutorialIndex];

        // The index advances before the checks below, so a step that is already done or belongs to
        // another level is skipped for good instead of retried.
        tutorialIndex++;

        if(((uint)dragConfig.type & tutorialState) != 0) {
            return false;
        }
        if(dragConfig.levelID != levelID) {
            return false;
        }

        SetMapData();
        return true;
    }

    #endregion

    #region Load Methods
    /// <summary>
    /// Shows each level's intro only once. It pauses the level, sets the localized text and the
    /// flag that bound views read, then marks and saves the intro bit. It also caches levelID so
    /// the item tutorial check runs after the panel closes.
    /// </summary>
    public bool CheckIfNeedPopLevelIntro(int levelID)
    {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
            return false;
        }
        if (!introConfigDictionary.ContainsKey(levelID))
        {
            return false;
        }
        var config = introConfigDictionary[levelID];
        if ((tutorialState & (uint)config.type) != 0)
        {
            return false;
        }
        LevelStateMachine.Instance.ChangeState("PauseState");
        LevelIntro = Localization.Instance.Get(config.descKey);
        SceneChangeController.Instance.ForceExitFadeOut();
        EnableLevelIntro = true;
        exit = false;
        tutorialState |= (uint)config.type;
        LocalServerService.Instance.SetTriggerTutorialState(tutorialState);
        cachedLevelID = levelID;
        return true;
    }

    /// <summary>
    /// A level whose item tutorial hasn't been seen opens a preview panel with CheckDragTutorial as
    /// its close callback, so drag steps wait for that panel. The flag is saved as soon as the
    /// panel opens. A level without one, or already seen, goes straight to choosing the drag step.
    /// </summary>
    public void CheckIfNeedPopTutorial(int levelID) {      
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
            return;
        }
        if (!configDictionary.ContainsKey(levelID))
        {
            if(CheckMoveBlockTutorialEnabled()) {
                // For a pending move-block tutorial, only dragConfig is selected and the hand is
                // not started; otherwise InitDragTutorial starts the next step if it is not done.
                dragConfig = currentLevelDragConfig[tutorialIndex];
            } else {
                InitDragTutorial();
            }
            return;
        }
        var config = configDictionary[levelID];
        if ((tutorialState & (uint)config.type) != 0) {
            if(CheckMoveBlockTutorialEnabled()) {
                dragConfig = currentLevelDragConfig[tutorialIndex];
            } else {
                InitDragTutorial();
            }
            return;
        }
        string iconName = config.iconName;
        if (config.needLocalizeIcon)
        {
            iconName = Localization.Instance.GetLocalizedImageName(iconName);
        }
        // The keys follow the flag's name: a type named X reads Tutorial.X and Tutorial.XName.
        var tutorialKey = string.Format("Tutorial.{0}", config.type.ToString());
        var tutorialItemKey = string.Format("Tutorial.{0}Name", config.type.ToString());

        string tutorialDesc = Localization.Instance.Get(tutorialKey);
        string tutorialItemName = Localization.Instance.Get(tutorialItemKey);
        SceneChangeController.Instance.ForceExitFadeOut();
        NewCollectItemViewModel.Instance.EnableTutorialItemPreview(tutorialItemName, iconName, tutorialDesc, CheckDragTutorial);
        tutorialState |= (uint)config.type;
        LocalServerService.Instance.SetTriggerTutorialState(tutorialState);
    }

    /// <summary>
    /// Makes the same drag-step choice as CheckIfNeedPopTutorial, run as the preview panel's close
    /// callback.
    /// </summary>
    void CheckDragTutorial() {
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
            return;
        }
        if(CheckMoveBlockTutorialEnabled()) {
            dragConfig = currentLevelDragConfig[tutorialIndex];
        } else {
            InitDragTutorial();
        }
    }
    #endregion
}
