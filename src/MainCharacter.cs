/*
 * Moves the player character from block to block using a hierarchical state machine. It waits,
 * counts down while idle, then moves. Each time a move timer ends, it asks MapManager for the next
 * direction and enters a forward, turn, goal-zone or dead state. The nested AccelerationState is
 * updated every frame after the state machine. It sets currentMoveScale and the animator's
 * SpeedScale for click, pre-goal and goal-zone acceleration. ChangeToIdleState sets the pending
 * start and target transforms, and every move state interpolates between them along a line or a
 * Bezier curve.
 */
using Gravity.DataBinding;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


// player's state consists of: idle,move. when idle, we can't click Accelerate, we auto enter move state after has been idle for a time limit.
// for normal state: either idle or move we can move to next block using current direction.
// for special state: move to goal zone we need the last action to win the game, so it must be move state and should be moving straight forward.
public class MainCharacter : BindableMonoBehaviour, IMoveOwner {
    #region AccelerationState

    //if we change the state on update,then the prefix stop acceleration will invalid,because we start accelerate in late update
    public class AccelerationState {
        /// <summary>
        /// None restores normal speed. ClickAcceleration and PreGoalZoneMove both apply speedScale
        /// and animationSpeedScale. GoalZoneAcceleration applies the goal-zone scales, and
        /// StartAcceleration refuses to replace it with a click boost.
        /// </summary>
        public enum AccelerationType {
            None,
            ClickAcceleration,
            GoalZoneAcceleration,
			PreGoalZoneMove
        }

        MainCharacter owner;

        AccelerationType state;

        /// <summary>
        /// Counts clickAccelerateDuration from the last accepted click. When it ends and the button
        /// is not held, Update drops the state back to None.
        /// </summary>
        Timer timer;
        // wait this timer to continue test event
        // we shouldn't use identical timer for different event

        // after specific time start acceleration combo 
        private float currentAccelerationTime;

        /// <summary>
        /// Set once a click boost has lasted more than twice the click duration, so abilityTimer is
        /// reset only at the start of that stretch. Cleared whenever the state returns to None.
        /// </summary>
        private bool accelerationCombo;

        // the ability of continuous acceleration should order resource,
        // and will expire for a while,so we useTimer count down for the expire
        private const float abilityDuration = 5.0f;
        /// <summary>
        /// Started by the combo and updated only while the combo lasts. It is also reset on every
        /// switch into ClickAcceleration or PreGoalZoneMove.
        /// </summary>
        private Timer abilityTimer;

        public AccelerationState(MainCharacter character) {
            owner = character;
            abilityTimer = new Timer(abilityDuration, false);
            timer = new Timer(owner.clickAccelerateDuration, false);
        }
        /// <summary>
        /// Latched true the first time abilityTimer ends during a combo and never cleared in this
        /// class, so that branch runs at most once per AccelerationState instance.
        /// </summary>
        private bool abilityApplyed;

        /// <summary>
        /// Side effects run only on a real change. A ClickAcceleration request while the state
        /// machine is in IdleState is ignored, and assigning the current value again resets
        /// nothing.
        /// </summary>
        public AccelerationType State {
            get { return state; } set {
                if (owner.hsm.In("IdleState") && value == AccelerationType.ClickAcceleration) return;
                if (state == value) return;
                state = value;
                switch (state) {
                    case AccelerationType.None:
                        owner.currentMoveScale = owner.normalSpeedScale;
                        // Skipped in IdleState, so ending a boost there leaves the animator speed
                        // as it is.
                        if (!owner.hsm.In("IdleState")) owner.animator.SetFloat("SpeedScale", 1);
                        currentAccelerationTime = 0;
                        accelerationCombo = false;
                        break;
                    case AccelerationType.ClickAcceleration:
                        owner.currentMoveScale = owner.speedScale;
                        owner.animator.SetFloat("SpeedScale", owner.animationSpeedScale);
                        currentAccelerationTime = 0;
                        abilityTimer.Reset();
                        break;
					case AccelerationType.PreGoalZoneMove :
						owner.currentMoveScale = owner.speedScale;
						owner.animator.SetFloat("SpeedScale", owner.animationSpeedScale);
                        currentAccelerationTime = 0;
                        abilityTimer.Reset();
						break;
                    case AccelerationType.GoalZoneAcceleration:
                        owner.currentMoveScale = owner.goalZoneSpeedScale;
                        // Entering the goal-zone boost keeps currentAccelerationTime and the combo
                        // flag. They are cleared only by a later switch to None.
                        owner.animator.SetFloat("SpeedScale", owner.goalZoneAnimation);
                        break;
                }
            }
        }

        /// <summary>
        /// Turning the pre-goal move off falls back to None unless goal-zone acceleration has
        /// already replaced it, so the final boost is not cut short.
        /// </summary>
        public void EnablePreGoalZoneMove(bool flag){
			if (flag){
				this.State = AccelerationType.PreGoalZoneMove;
			}else{
				if (this.State != AccelerationType.GoalZoneAcceleration){
					this.State = AccelerationType.None;
				}
			}
		}
        public void EnableGoalZoneAcceleration(bool flag) {
            if (flag) {
                // Releasing the held flag first stops a held button from stretching the boost.
                // Setting it to false does not run AccelerateCommand, because the setter executes
                // the command only on a change to true.
                owner.AccelerationHeld = false;
                this.State = AccelerationType.GoalZoneAcceleration;
            } else {
                if (this.State == AccelerationType.GoalZoneAcceleration)
                    this.State = AccelerationType.None;
            }
        }

        public void StopAcceleration() {
            // only stop input trigger acceleration
            // can't not change goal zone acceleration
            if (this.State != AccelerationType.ClickAcceleration) return;
            this.State = AccelerationType.None;
        }

        /// <summary>
        /// Accepted only in AutoMove mode, outside goal-zone acceleration, and while a move state
        /// has set canClickAccelerate. The state setter ignores a repeated ClickAcceleration, but
        /// timer.Reset still runs, so each extra click extends the boost.
        /// </summary>
        public void StartAcceleration() {
            if (GamePlayStateController.Instance.gameMode != GamePlayStateController.GameMode.AutoMove) return;

            if (this.State == AccelerationType.GoalZoneAcceleration || !owner.canClickAccelerate)
                return;
            this.State = AccelerationType.ClickAcceleration;
            timer.Reset();
        }

        /// <summary>
        /// Example with clickAccelerateDuration 0.25: after more than 0.5 s of uninterrupted click
        /// boost, the combo starts and abilityTimer begins counting its 5 s.
        /// </summary>
        public void Update() {
            if (this.State != AccelerationType.ClickAcceleration) return;
            // ensure the animation time with the movement duration
            if (this.State == AccelerationType.ClickAcceleration) {
                currentAccelerationTime += Time.deltaTime;
                if (currentAccelerationTime > timer.Duration * 2) {
                    if (!accelerationCombo) {
                        abilityTimer.Reset();
                        accelerationCombo = true;
                    }
                    // reset count down for expire ability
                    abilityTimer.Update();
                    if (abilityTimer.IsEnd && !abilityApplyed) {
                        abilityApplyed = true;
                        //first trigger access ability
                    }
                }
            }
            // AccelerationHeld also requires CanClickAccelerate, so once a move state exits, a
            // held button no longer keeps the boost and it ends when this timer expires.
            timer.Update();
            if (timer.IsEnd && !owner.AccelerationHeld) 
                this.State = AccelerationType.None;
        }
    }

    #endregion
    public enum GoalZoneConnectState {
        None,
        Done
    }

    /// <summary>
    /// DownCount values from 1 up to this number play the countdown sound while the countdown is
    /// enabled.
    /// </summary>
    const int countDownIndex = 5;

    public string bindName = "MainCharacter";
    public float moveSpeed = 3f;
    /// <summary>
    /// Start computes crossBlockDuration as blockWidth / moveSpeed. For example, width 3 at speed 3
    /// gives 1 s per block, and the move states size their timers from this value.
    /// </summary>
    public float blockWidth;
    public float speedScale = 1;
    public float goalZoneSpeedScale = 3;
    /// <summary>
    /// Length of one click boost. It is read once, when Start builds AccelerationState.
    /// </summary>
    public float clickAccelerateDuration = 0.25f;
    /// <summary>
    /// Seconds IdleState counts down before the character starts moving by itself.
    /// </summary>
    public float maxWaitTime = 6f;

    [FormerlySerializedAs("rotationAnimationSpeedMultiplier")]
    public float animationSpeedScale = 2f;
    public float goalZoneAnimation = 2f;

    public float victoryDuration = 2f;

    /// <summary>
    /// Duration given to DeadState's timer.
    /// </summary>
    public float failCardEscapeDuration = 0.75f;

    public Transform characterModel;

    public Transform moveGuider;

    /// <summary>
    /// Fraction of a block move after which, with no blocks remaining, OnMoveEdge is reported on
    /// every frame.
    /// </summary>
    public float guiderHintRatio = 0.6f;

    public GameObject model;

    /// <summary>
    /// Scale restored when acceleration returns to None and on ResetCharacter.
    /// </summary>
    float normalSpeedScale = 1f;

    public AnimationCurve turnRotateCurve;

    BooleanEvent countDownEvent = new BooleanEvent();

    public BooleanEvent CountDownEvent {
        get {
            return countDownEvent;
        }
        set {
            SetProperty(ref countDownEvent, value);
        }
    }

    public Transform cardPoint;
    public ParticleSystem moveInFx;
    public bool enableDebug = false;
    /// <summary>
    /// Created in Start and updated in Update after the state machine.
    /// </summary>
    internal AccelerationState accelerationState;
    /// <summary>
    /// End point of the current block crossing. ChangeToIdleState sets it, StartMoveState lerps to
    /// it, and the turn states also read its rotation and right axis.
    /// </summary>
    internal Transform pendingTargetPosition;
    /// <summary>
    /// Start point of the current crossing. Move reads it on every call, and the handle setup in
    /// UpdateBezierHandles uses its right axis.
    /// </summary>
    internal Transform pendingStartPosition;
    internal BlockItem nextBlock;
    internal GoalZoneConnectState pendingGoalZoneConnected = GoalZoneConnectState.None;
    internal Transform pendingCurrentPosition;
    internal BlockItem currentBlock;
    /// <summary>
    /// Copies of the pending transforms, taken in CheckMoveDirection just before the map is asked
    /// for the next move.
    /// </summary>
    internal Transform previousTargetPosition;
    internal Transform previousStartPosition;
    internal IntIndexVector2 originalIndex;
    internal Direction preferDirection;
    /// <summary>
    /// Passed by reference to the map check. At zero or below, the move states report nearing the
    /// edge past guiderHintRatio.
    /// </summary>
    internal int remainBlockCount;
    /// <summary>
    /// True only between OnEnter and OnExit of the start, forward and turn move states. It gates
    /// clicking, holding and CanAccelerate.
    /// </summary>
    bool canClickAccelerate = false;
    /// <summary>
    /// Speed multiplier exposed as MoveScale. AccelerationState sets it, PauseCharacter zeroes it
    /// and ResumeCharacter restores it.
    /// </summary>
    float currentMoveScale = 1;
    Vector3 startPosition;
    float crossBlockDuration;
    Vector3 currentHandleIn;
    Vector3 currentHandleOut;
    Direction pendingDirection;
    HierarchicalStateMachine hsm;
    Animator animator;
    AnimatorStateController animatorStateController;
    CharacterController characterController;

    /// <summary>
    /// Turned on only while in IdleState, so DownCount plays its sound only during the idle
    /// countdown.
    /// </summary>
    public bool EnableDownCount {
        get { return enableDownCount; }
        set { SetProperty(ref enableDownCount, value); }
    }
    bool enableDownCount;

    /// <summary>
    /// Raises CountDownEvent for every changed value. Example: an idle timer of 4.6 rounds to 5 and
    /// plays the sound; 0.4 rounds to 0, which still raises the event but plays no sound.
    /// </summary>
    public int DownCount {
        get { return downCount; }
        set {
            if (SetProperty(ref downCount, value)) {
                CountDownEvent.Invoke(true);
                if (EnableDownCount && value <= countDownIndex && value > 0 && GameAudioManager.GetInstance()) {
                    GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.CountDown, this);
                }
            }
        }
    }
    int downCount;

    /// <summary>
    /// True only while WaitState is active.
    /// </summary>
    public bool IsWaitState { get; set; }

	public bool CanClickAccelerate{
		get{return canClickAccelerate;}
	}

    bool characterPaused;
    /// <summary>
    /// Scale saved by PauseCharacter and put back by ResumeCharacter.
    /// </summary>
    float speedRef;

    public ICommand AccelerateCommand {
        get { return accelerateCommand; }
        set { SetProperty(ref accelerateCommand, value); }
    }

    ICommand accelerateCommand;

    /// <summary>
    /// Reports held only while clicking is allowed. The setter runs AccelerateCommand only when the
    /// stored value changes to true, so keeping the button down does not fire it again.
    /// </summary>
    public bool AccelerationHeld {
        get {
            return accelerationHeld && CanClickAccelerate;
        }
        set {
            if (!SetProperty(ref accelerationHeld, value)) return;
            if (accelerationHeld)
                AccelerateCommand.Execute();
        }
    }

    bool accelerationHeld;

    bool accClicked;

    public float MoveScale {
        get {
            return currentMoveScale;
        }
    }

    /// <summary>
    /// Order matters here. crossBlockDuration must exist before the states are built, because the
    /// move states size their timers in their constructors. The state machine begins in WaitState
    /// with the model hidden.
    /// </summary>
    void Start() {
        currentMoveScale = 1;
        crossBlockDuration = blockWidth / moveSpeed;
        accelerationState = new AccelerationState(this);
        characterController = GetComponentInChildren<CharacterController>();
        model.SetActive(false);
        hsm = new HierarchicalStateMachine(enableDebug, gameObject);
        hsm.Init(new List<IState> {
            new IdleState (this, hsm),
            new WaitState (this, hsm),
            new MoveState (this, hsm),
            new TurnLeftState(this, hsm),
            new TurnRightState(this, hsm),
            new StartMoveState (this, hsm),
            new GoalZoneMoveState(this, hsm),
            new VictoryState(this,hsm),
            new DeadState(this,hsm)
        }, "WaitState");

        // CanAccelerate decides whether the command may run; OnPointerClick is what it runs.
        AccelerateCommand = new RelayCommand(OnPointerClick, CanAccelerate);

        // Registers this component as a binding source under bindName, so bound UI can reach its
        // properties.
        var bindingManager = BindingManager.Instance;
        if (bindingManager != null) {
            bindingManager.AddSource(this, bindName);
        }
    }

    void OnDestroy() {
        BindingManager.Instance.RemoveSource(this);
    }

    /// <summary>
    /// The state machine runs before the acceleration state, so acceleration sees any state change
    /// made this frame.
    /// </summary>
    void Update() {
        hsm.Update();
        accelerationState.Update();
    }

    /// <summary>
    /// Must be called before any state or acceleration change touches the animator. It starts the
    /// animator at normal speed.
    /// </summary>
    public void UpdateAnimator(Animator pAnimator) {
        animator = pAnimator;
        animatorStateController = pAnimator.GetComponent<AnimatorStateController>();
        animator.SetFloat("SpeedScale", 1);
    }

    /// <summary>
    /// With the help panel enabled, it returns true and stops the accelerate button's flicker,
    /// turning the image white. Otherwise it needs an unpaused game, AutoMove mode, a normal game
    /// state and canClickAccelerate.
    /// </summary>
    bool CanAccelerate() {
        if (GamePlayStateController.Instance.EnableHelpPanel) {
            var starFlyController = StarFlyController.Instance;
            if (starFlyController && starFlyController.accFlickerAnimator.enabled)
            {
                starFlyController.accFlickerAnimator.enabled = false;
                var accImage = starFlyController.accFlickerAnimator.GetComponent<Image>();
                accImage.color = Color.white;
            }
            return true;
        }
        if (GamePlayStateController.Instance.gamePaused) return false;
        var instance = GamePlayStateController.Instance;
        var canClick = instance.gameMode == GamePlayStateController.GameMode.AutoMove &&
                       instance.CheckIsNormalState() && CanClickAccelerate;

        //这关加速按钮核心玩法，需求要闪三下
        int id = GameStateManager.Instance.SelectedLevelNode.LevelID;
        // For this level only, the flicker animator is switched on while clicking is possible and
        // accClicked is false, and switched off otherwise.
        if (id == 86)
        {
            var starFlyController = StarFlyController.Instance;
            if (starFlyController && starFlyController.accFlickerAnimator.enabled)
            {
                if (!canClick || accClicked)
                {
                    starFlyController.accFlickerAnimator.enabled = false;
                    var accImage = starFlyController.accFlickerAnimator.GetComponent<Image>();
                    if (accClicked && canClick)
                    {
                        accImage.color = Color.white;
                    }
                }
            }
            else if (starFlyController && !starFlyController.accFlickerAnimator.enabled && canClick && !accClicked)
            {
                starFlyController.accFlickerAnimator.enabled = true;
            }
        }

        return canClick;
    }

    /// <summary>
    /// Called when a move timer ends. It does nothing while a block is rotating; otherwise it
    /// chooses the next state from the map's answer and may start the drag tutorial.
    /// </summary>
    void SwitchNextMovePattern() {
        if (GamePlayStateController.Instance.currentRotateBlock)
            return;
        var nextDirection = CheckMoveDirection();
        SwitchNextMovePattern(nextDirection);
        if (nextDirection != Direction.None && TutorialManager.Instance.CheckMoveBlockTutorialEnabled())
            TutorialManager.Instance.InitDragTutorial();
    }

    /// <summary>
    /// A goal-zone block ahead overrides any real direction and enters GoalZoneMoveState.
    /// Direction.None always leads on to the death branch, even when the next block is a goal zone.
    /// </summary>
    void SwitchNextMovePattern(Direction direction) {
        if (direction != Direction.None && nextBlock && nextBlock.terrainType == TerrainType.GoalZone) {
            currentBlock = nextBlock;
            hsm.ChangeState("GoalZoneMoveState");
        } else {
            ChangeMoveState(direction);
        }
    }

    /// <summary>
    /// currentBlock advances to nextBlock only for real moves. None records a fall off the cliff as
    /// the fail mode before entering DeadState.
    /// </summary>
    void ChangeMoveState(Direction direction) {
        switch (direction) {
            case Direction.Right:
                hsm.ChangeState("TurnRightState");
                currentBlock = nextBlock;
                break;
            case Direction.Left:
                hsm.ChangeState("TurnLeftState");
                currentBlock = nextBlock;
                break;
            case Direction.Forward:
                hsm.ChangeState("MoveState");
                currentBlock = nextBlock;
                break;
            case Direction.None:
                GamePlayStateController.Instance.failMode = GamePlayStateController.FailMode.DownCliff;
                hsm.ChangeState("DeadState");
                break;
        }
    }

    /// <summary>
    /// Keeps the previous pending transforms before the map check. The check receives this
    /// character and updates remainBlockCount by reference. Without a MapManager it returns None,
    /// which ends in DeadState.
    /// </summary>
    Direction CheckMoveDirection() {
        var mapManager = MapManager.Instance;
        if (mapManager == null)
            return Direction.None;
        var preBlock = nextBlock;
        previousStartPosition = pendingStartPosition;
        previousTargetPosition = pendingTargetPosition;
        var moveResult = mapManager.CheckCharacterMoveDirection(this, ref remainBlockCount);
        return moveResult;
    }

    /// <summary>
    /// The in handle comes from the guider's right axis and the out handle from the opposite of the
    /// target's right axis, both scaled by the same factor. They act as the turn curve's tangents.
    /// </summary>
    void UpdateCurrentBezierHandle() {
        currentHandleIn = moveGuider.right * 1.38f;
        currentHandleOut = -pendingTargetPosition.right * 1.38f;
    }

    /// <summary>
    /// Places the character at normalizedTime along the current segment, with z flattened to 0.
    /// Forward lerps from start to target, None lerps toward pendingCurrentPosition, and Left and
    /// Right evaluate the same Bezier with the current handles. Without a target it does nothing.
    /// </summary>
    void Move(float normalizedTime, Direction direction) {
        if (pendingTargetPosition == null) {
            return;
        }
        // to avoid close edge of block, simulate the move not much close edge.
        if (remainBlockCount <= 0 && normalizedTime >= guiderHintRatio) {
            GamePlayStateController.Instance.OnMoveEdge();
        }
        // Overwrites the startPosition set in OnEnter, so moves always begin at the pending start
        // transform.
        startPosition = pendingStartPosition.position;
        if (direction == Direction.None) {
            var result = Vector3.Lerp(startPosition, pendingCurrentPosition.position, normalizedTime);
            result.z = 0;
            transform.position = result;
        } else if (direction == Direction.Left) {
            var result = BezierCurvy.Bezier(startPosition + currentHandleIn, startPosition,
                pendingTargetPosition.position, pendingTargetPosition.position + currentHandleOut, normalizedTime);
            result.z = 0;
            transform.position = result;
        } else if (direction == Direction.Right) {
            var result = BezierCurvy.Bezier(startPosition + currentHandleIn, startPosition,
                pendingTargetPosition.position, pendingTargetPosition.position + currentHandleOut, normalizedTime);
            result.z = 0;
            transform.position = result;
        } else if (direction == Direction.Forward) {
            var result = Vector3.Lerp(startPosition, pendingTargetPosition.position, normalizedTime);
            result.z = 0;
            transform.position = result;
        }
    }

    void SwitchToStartMoveState() {
        hsm.ChangeState("StartMoveState");
    }

    /// <summary>
    /// Records the pitfall as the fail mode, then dies through the same DeadState as a cliff fall.
    /// </summary>
    public void CollidePitfall() {
        GamePlayStateController.Instance.failMode = GamePlayStateController.FailMode.CollidePitfall;
        hsm.ChangeState("DeadState");
    }

    /// <summary>
    /// The initial state and the state ResetCharacter returns to. StartMove is allowed to leave it
    /// in every mode.
    /// </summary>
    class WaitState : State<MainCharacter> {
        public WaitState(MainCharacter owner, HierarchicalStateMachine hsm) : base(owner, hsm) {

        }

        public override void OnEnter() {
            owner.IsWaitState = true;
            owner.startPosition = owner.transform.position;
        }

        public override void OnExit() {
            owner.IsWaitState = false;
        }
    }

    /// <summary>
    /// Counts maxWaitTime down and publishes the rounded seconds through DownCount. Example with 6
    /// s: DownCount steps 6, 5 … 0, and once the timer goes below zero it switches to
    /// StartMoveState at normal animator speed.
    /// </summary>
    class IdleState : State<MainCharacter> {
        const int PlayAudioCount = 3;
        float timer;
        public IdleState(MainCharacter owner, HierarchicalStateMachine hsm) : base(owner, hsm) {

        }

        public override void OnEnter() {
            timer = owner.maxWaitTime;
            owner.EnableDownCount = true;
            GamePlayStateController.Instance.playerWait = true;
        }

        public override void Update() {
            timer -= Time.deltaTime;
            owner.DownCount = Mathf.RoundToInt(timer);
            if (timer < 0) {
                hsm.ChangeState("StartMoveState");
                owner.animator.SetFloat("SpeedScale", 1);
            }
        }

        public override void OnExit() {
            owner.EnableDownCount = false;
            GamePlayStateController.Instance.playerWait = false;
        }
    }

    /// <summary>
    /// Covers half a block in a straight line, from the current position to pendingTargetPosition,
    /// over half of crossBlockDuration. It then asks for the next move, and clicking is allowed
    /// throughout.
    /// </summary>
    class StartMoveState : State<MainCharacter> {
        MoveTimer timer;
        public StartMoveState(MainCharacter owner, HierarchicalStateMachine hsm) : base(owner, hsm) {
            timer = new MoveTimer(owner, owner.crossBlockDuration * 0.5f, false);
        }

        public override void OnEnter() {
            timer.Reset();
            owner.startPosition = owner.transform.position;
            owner.canClickAccelerate = true;
            owner.animator.SetInteger("Speed", 1);
        }

        public override void Update() {
            timer.Update();
            var normalizedTime = timer.NormalizedTime;
            var result = Vector3.Lerp(owner.startPosition, owner.pendingTargetPosition.position, normalizedTime);
            result.z = 0;
            owner.transform.position = result;
            if (owner.remainBlockCount <= 0 && normalizedTime >= owner.guiderHintRatio)
                GamePlayStateController.Instance.OnMoveEdge();
            if (timer.IsEnd) {
                owner.SwitchNextMovePattern();
                owner.pendingDirection = Direction.None;
            }
        }

        public override void OnExit() {
            owner.canClickAccelerate = false;
        }
    }

    /// <summary>
    /// Crosses one block in a straight line over crossBlockDuration, then chooses the next move.
    /// </summary>
    class MoveState : State<MainCharacter> {
        MoveTimer timer;

        public MoveState(MainCharacter owner, HierarchicalStateMachine hsm) : base(owner, hsm) {
            timer = new MoveTimer(owner, owner.crossBlockDuration, false);
        }
        public override void OnEnter() {
            timer.Reset();
            owner.startPosition = owner.transform.position;
            owner.canClickAccelerate = true;
        }

        public override void Update() {
            timer.Update();
            owner.Move(timer.NormalizedTime, Direction.Forward);
            // The guider matches the target rotation on every frame, so a following turn builds
            // its handles from the correct axis.
            owner.moveGuider.rotation = owner.pendingTargetPosition.rotation;
            if (timer.IsEnd) {
                owner.SwitchNextMovePattern();
            }
        }

        public override void OnExit() {
            owner.canClickAccelerate = false;
        }
    }

    /// <summary>
    /// Turns over one block. The guider slerps toward the target rotation while the position
    /// follows the Bezier. The model's yaw eases by -90 degrees along turnRotateCurve.
    /// </summary>
    class TurnLeftState : State<MainCharacter> {
        MoveTimer timer;
        Quaternion startRotation;
        Quaternion modelRotation;
        Quaternion targetModelRotation;

        public TurnLeftState(MainCharacter owner, HierarchicalStateMachine hsm) : base(owner, hsm) {
            timer = new MoveTimer(owner, owner.crossBlockDuration, false);
        }

        public override void OnEnter() {
            timer.Reset();
            startRotation = owner.moveGuider.rotation;
            owner.startPosition = owner.transform.position;
            owner.UpdateCurrentBezierHandle();
            owner.canClickAccelerate = true;
            // Built from the current local rotation, so successive turns add up.
            targetModelRotation = owner.characterModel.localRotation * Quaternion.Euler(0, -90, 0);
            modelRotation = owner.characterModel.localRotation;
        }

        public override void Update() {
            timer.Update();
            var normalizedTime = timer.NormalizedTime;
            //bezier
            owner.moveGuider.rotation = Quaternion.Slerp(startRotation, owner.pendingTargetPosition.rotation,
                normalizedTime);
            owner.Move(normalizedTime, Direction.Left);
            owner.characterModel.localRotation = Quaternion.Slerp(modelRotation, targetModelRotation, owner.turnRotateCurve.Evaluate(normalizedTime));
            if (timer.IsEnd) {
                // Snaps to the exact target rotation before choosing the next move, removing any
                // leftover slerp gap.
                owner.moveGuider.rotation = owner.pendingTargetPosition.rotation;
                owner.SwitchNextMovePattern();
            }
        }
        public override void OnExit ()
        {
			owner.canClickAccelerate = false;
        }
    }

    /// <summary>
    /// Mirrors TurnLeftState, easing the model's yaw by +90 degrees instead.
    /// </summary>
    class TurnRightState : State<MainCharacter> {
        MoveTimer timer;
        Quaternion startRotation;
        Quaternion modelRotation;
        Quaternion targetModelRotation;

        public TurnRightState(MainCharacter owner, HierarchicalStateMachine hsm) : base(owner, hsm) {
            timer = new MoveTimer(owner, owner.crossBlockDuration, false);
        }

        public override void OnEnter() {
            owner.startPosition = owner.transform.position;
            timer.Reset();
            startRotation = owner.moveGuider.rotation;
            owner.UpdateCurrentBezierHandle();
            owner.canClickAccelerate = true;
            targetModelRotation = owner.characterModel.localRotation * Quaternion.Euler(0, 90, 0);
            modelRotation = owner.characterModel.localRotation;
        }

        public override void Update() {
            timer.Update();
            var normalizedTime = timer.NormalizedTime;
            //bezier
            owner.moveGuider.rotation = Quaternion.Slerp(startRotation, owner.pendingTargetPosition.rotation,
                normalizedTime);
            owner.Move(normalizedTime, Direction.Right);
            owner.characterModel.localRotation = Quaternion.Slerp(modelRotation, targetModelRotation, owner.turnRotateCurve.Evaluate(normalizedTime));
            if (timer.IsEnd) {
                owner.moveGuider.rotation = owner.pendingTargetPosition.rotation;
                owner.SwitchNextMovePattern();
            }
        }
        public override void OnExit ()
        {
			owner.canClickAccelerate = false;
        }
    }

    /// <summary>
    /// Settles the result on entry. If the win check passes and the goal block holds a card, the
    /// card is moved onto cardPoint and the victory audio plays. The game is then ended as won, and
    /// VictoryState follows partway through the move.
    /// </summary>
    class GoalZoneMoveState : State<MainCharacter> {
        MoveTimer timer;

        public GoalZoneMoveState(MainCharacter owner, HierarchicalStateMachine hsm) : base(owner, hsm) {
            timer = new MoveTimer(owner, owner.crossBlockDuration, false);
        }

        public override void OnEnter() {
            timer.Reset();
            owner.startPosition = owner.transform.position;
            owner.animator.SetInteger("Speed", 1);
            owner.animator.Play("Null", 1);

            var hasCollected = GamePlayStateController.Instance.CheckWillWin();
            // SwitchNextMovePattern set currentBlock to the goal-zone block before entering this
            // state.
            var goalBlock = owner.currentBlock as StartGoalBlock;
            if (goalBlock && goalBlock.card && hasCollected) {
                // The card is reparented to the character and centred on cardPoint, so it travels
                // with the model.
                goalBlock.card.transform.SetParent(owner.cardPoint);
                goalBlock.card.transform.localPosition = Vector3.zero;
                goalBlock.cardRoot.SetActive(false);

                if (GameAudioManager.GetInstance()) {
                    GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Victory);
                    GameAudioManager.GetInstance().
                        FadeOutInAudio(1.0f, 1.0f, 2.5f, 0.5f, AudioName.InGame_BGM);
                }
            }



            // Plays the collect sound only when the win check passes and the game controller
            // reports a card.
            if (GamePlayStateController.Instance.ContainsCard() && hasCollected) {
                if (GameAudioManager.GetInstance()) {
                    GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CollectItem);
                }
            }

            ParticleSystemPlayHelper.PlayFx(goalBlock.goalZoneFx, true);
            // Called whatever hasCollected says. VictoryState later uses the same win check to
            // choose the Win or Fail animation.
            GamePlayStateController.Instance.EndGame(true);
        }

        public override void Update() {
            timer.Update();
            owner.Move(timer.NormalizedTime, Direction.Forward);

            // Leaves for VictoryState once the timer reports exceeding 0.5, after which Move is no
            // longer called.
            if (timer.NormalizedExceed(0.5f))
                hsm.ChangeState("VictoryState");
        }
    }

    /// <summary>
    /// Ends the game as lost on entry. It stops the run animation, triggers Fail, and makes the
    /// goal-zone card disappear.
    /// </summary>
    class DeadState : State<MainCharacter> {
        Timer timer;
        bool timerEnd;

        public DeadState(MainCharacter owner, HierarchicalStateMachine hsm) : base(owner, hsm) {
            timer = new Timer(owner.failCardEscapeDuration, false);
        }

        public override void OnEnter() {
            GamePlayStateController.Instance.EndGame(false);
            owner.animator.SetInteger("Speed", 0);
            owner.animator.SetTrigger("Fail");
            timer.Reset();
            MapManager.Instance.goalZone.CardDisappear();
        }
    }

    /// <summary>
    /// Sets the model to a fixed local yaw of 90 degrees. It plays Win or Fail from the win check,
    /// so reaching the goal without meeting the win condition still shows the fail animation.
    /// </summary>
    class VictoryState : State<MainCharacter> {
        public VictoryState(MainCharacter owner, HierarchicalStateMachine hsm) : base(owner, hsm) {

        }

        public override void OnEnter() {
            owner.animator.SetInteger("Speed", 0);
            owner.characterModel.localRotation = Quaternion.Euler(0, 90, 0);
            if (GamePlayStateController.Instance.CheckWillWin()) {
                owner.animator.SetTrigger("Win");
            } else {
                owner.animator.SetTrigger("Fail");
            }
        }
    }

    /// <summary>
    /// Builds the curve handles from the start transform's right axis instead of the guider's, with
    /// the same scale factor as UpdateCurrentBezierHandle.
    /// </summary>
    public void UpdateBezierHandles() {
        currentHandleIn = -pendingStartPosition.right * 1.38f;
        currentHandleOut = -pendingTargetPosition.right * 1.38f;
    }

    public void Jump() {
        animator.SetTrigger("Jump");
    }

    /// <summary>
    /// Run through AccelerateCommand. StartAcceleration applies its own mode and state checks.
    /// </summary>
    public void OnPointerClick() {
        accelerationState.StartAcceleration();
    }

    /// <summary>
    /// Puts the character on a start block. The guider's right axis is turned into a map direction,
    /// from which the start and target transforms are looked up. The model is shown, and IdleState
    /// is entered only in AutoMove mode.
    /// </summary>
    public void ChangeToIdleState(BlockItem startPoint) {

        currentBlock = startPoint;
        var direction = MapManager.TransformForwardToDirection(moveGuider.right);
        pendingTargetPosition = startPoint.GetPositionByGlobalDirection(direction);
        pendingStartPosition = startPoint.GetStartPosition(direction);
        model.SetActive(true);
        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.AutoMove)
            hsm.ChangeState("IdleState");
    }

    public void PlayMoveInFx() {
        ParticleSystemPlayHelper.PlayFx(moveInFx, true);
    }

    public void StartMove() {
        // In AutoMove mode it starts only from WaitState or IdleState, so it cannot restart a move
        // in progress. In other modes it always enters StartMoveState.
        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.AutoMove && !hsm.In("WaitState") && !hsm.In("IdleState")) return;
        hsm.ChangeState("StartMoveState");
    }

    /// <summary>
    /// Returns to WaitState, hides the model and restores normal speed.
    /// </summary>
    public void ResetCharacter() {
        hsm.ChangeState("WaitState");
        model.SetActive(false);
        characterPaused = false;
        currentMoveScale = normalSpeedScale;
    }

    /// <summary>
    /// False before Start has built the state machine and while in IdleState.
    /// </summary>
    public bool CanPauseCharacter() {
        return hsm != null && !hsm.In("IdleState");
    }

    /// <summary>
    /// The current scale is stored in speedRef before it is zeroed.
    /// </summary>
    public void PauseCharacter() {
        animator.SetFloat("SpeedScale", 0);
        characterPaused = true;
        speedRef = currentMoveScale;
        currentMoveScale = 0;
    }

    /// <summary>
    /// Restores the saved scale, but sets the animator speed to 1 rather than to any boosted value.
    /// </summary>
    public void ResumeCharacter() {
        animator.SetFloat("SpeedScale", 1);
        characterPaused = false;
        currentMoveScale = speedRef;
    }
}
