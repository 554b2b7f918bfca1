/*
 * Drives one tile of a row and column puzzle grid. It animates the tile through a hierarchical
 * state machine, lets the player drag the tile to a neighboring cell or tap it to turn its road
 * piece, and answers path queries that walk from tile to tile across MapManager's map. Start
 * registers every animation state and enters IdleState in design mode or InitState otherwise;
 * Update then ticks the machine each frame, and the input handlers act only while the tile is
 * idle. The rotate and move states publish the tile in GamePlayStateController.currentRotateBlock,
 * and every tile ignores new drags and taps while that is set. terrainDirection holds Direction
 * flags naming the open sides, so the path code tests it bitwise, and the path walk leaves
 * connectState and lastConnectDirection marked on each tile it reaches.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class BlockItem : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler
{
    /// <summary>
    /// Records how far the path walk has reached a tile. HalfConnect is set only on a Both tile
    /// that has been crossed along one axis; Connected is set on any other tile that is reached,
    /// and on a Both tile once its gathered flags equal Both.
    /// </summary>
    public enum ConnectState
    {
        None,
        HalfConnect,
        Connected
    }

    /// <summary>
    /// Pairs a side or orientation with a scene transform. rotateItems uses one entry per tile
    /// orientation as the sprite to show, and positionItems uses one per side as a path anchor. The
    /// renderer is filled in at runtime by UpdateSpriteByDirection, ResetRotate or DoRotate, and
    /// the two rotations are scratch values that the rotate states set on enter and lerp between.
    /// </summary>
    [Serializable]
    public class PositionItem
    {
        public Direction direction;
        public Transform targetTransform;
        internal SpriteRenderer renderer;
        internal Quaternion targetRotattion;
        internal Quaternion startRotation;
    }

    /// <summary>
    /// Resting state with no behavior of its own. Drag, tap and undo entry points all require the
    /// machine to be in it, so every other state ends by returning here.
    /// </summary>
    private class IdleState : State<BlockItem>
    {
        public IdleState(BlockItem owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
        }
    }

    /// <summary>
    /// Keeps the tile at scale zero for the timer's duration, then hands over to ScaleInState. It
    /// is the first state outside design mode and the one ResetItem forces.
    /// </summary>
    public class InitState : State<BlockItem>
    {
        private Timer timer;

        public InitState(BlockItem owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            this.timer = new Timer(this.owner.initDuration, false);
        }

        /// <summary>
        /// Swaps in a new timer of the given duration. initDuration is read only when Start
        /// constructs this state, so a later change to the wait must go through here, and OnEnter
        /// resets whichever timer is current.
        /// </summary>
        public void ResetTimerDuration(float duration)
        {
            this.timer = new Timer(duration, false);
        }

        public override void OnEnter()
        {
            this.timer.Reset();
            this.owner.transform.localScale = Vector3.zero;
        }

        public override void Update()
        {
            this.timer.Update();

            if (this.timer.IsEnd)
            {
                this.hsm.ChangeState("ScaleInState", true);
            }
        }
    }

    /// <summary>
    /// Grows the tile along scaleInCurve over scaleInDuration, starting from a 0.2 scale, then
    /// returns to idle. OnExit forces scale one, so a curve that ends at another value leaves no
    /// lasting size change.
    /// </summary>
    private class ScaleInState : State<BlockItem>
    {
        private Timer timer;
        private Vector3 startScale = Vector3.zero;

        public ScaleInState(BlockItem owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            this.timer = new Timer(this.owner.scaleInDuration, false);
        }

        public override void OnEnter()
        {
            this.timer.Reset();
            this.startScale = new Vector3(0.2f, 0.2f, 0.2f);
            this.owner.transform.localScale = this.startScale;
        }

        public override void Update()
        {
            this.timer.Update();

            if (this.timer.IsEnd)
            {
                this.hsm.ChangeState(IdleStateName, true);
            }

            var scale = this.owner.scaleInCurve.Evaluate(this.timer.NormalizedTime);
            this.owner.transform.localScale = Vector3.one * scale;
        }

        public override void OnExit()
        {
            this.owner.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Shrinks the tile linearly from scale one to zero over scaleOutDuration. OnExit pins the
    /// scale at zero, so the tile stays invisible after it returns to idle. FadeOut is the entry
    /// point.
    /// </summary>
    private class ScaleOutState : State<BlockItem>
    {
        private Timer timer;
        private Vector3 targetScale = Vector3.zero;

        public ScaleOutState(BlockItem owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            this.timer = new Timer(this.owner.scaleOutDuration, false);
        }

        public override void OnEnter()
        {
            this.timer.Reset();
            this.targetScale = Vector3.zero;
        }

        public override void Update()
        {
            this.timer.Update();

            if (this.timer.IsEnd)
            {
                this.hsm.ChangeState(IdleStateName, true);
            }

            this.owner.transform.localScale = Vector3.Lerp(Vector3.one, this.targetScale, this.timer.NormalizedTime);
        }

        public override void OnExit()
        {
            this.owner.transform.localScale = Vector3.zero;
        }
    }

    /// <summary>
    /// Plays a short pulse by scaling the tile with selectCurve over selectDuration. It is the
    /// feedback for a tap on a tile that cannot rotate and for a drag that did not move the tile,
    /// and OnExit restores scale one.
    /// </summary>
    private class SelectScaleState : State<BlockItem>
    {
        private Timer timer;

        public SelectScaleState(BlockItem owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            this.timer = new Timer(this.owner.selectDuration, false);
        }

        public override void OnEnter()
        {
            this.timer.Reset();
        }

        public override void Update()
        {
            this.timer.Update();

            if (this.timer.IsEnd)
            {
                this.hsm.ChangeState(IdleStateName, true);
            }

            var scale = this.owner.selectCurve.Evaluate(this.timer.NormalizedTime);
            this.owner.transform.localScale = Vector3.one * scale;
        }

        public override void OnExit()
        {
            this.owner.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Animates a quarter turn opposite to RotateState. The sprite for the orientation given by
    /// GetReverseRotateTargetDirection fades in and turns to identity, while the current
    /// orientation's sprite fades out and turns toward +90 degrees around Z. terrainDirection
    /// changes only at the end, in NormalExit, so path queries during the animation still see the
    /// old shape.
    /// </summary>
    private class ReverseRotateState : State<BlockItem>
    {
        private Timer timer;
        private Quaternion targetRotation;
        private PositionItem targetRenderer;
        private PositionItem currentRenderer;

        public ReverseRotateState(BlockItem owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            this.timer = new Timer(this.owner.rotateDuration, false);
        }

        public override void OnEnter()
        {
            this.timer.Reset();

            this.targetRotation = this.owner.transform.localRotation * Quaternion.Euler(0, 0, 90);

            var targetDirection = this.owner.GetReverseRotateTargetDirection(this.owner.terrainDirection);
            // GetRotateTargetRenderer returns null when rotateItems has no entry for a direction,
            // so every orientation a rotatable tile can reach needs an entry there.
            this.targetRenderer = this.owner.GetRotateTargetRenderer(targetDirection);
            this.currentRenderer = this.owner.GetRotateTargetRenderer(this.owner.terrainDirection);

            this.targetRenderer.startRotation = this.targetRenderer.targetTransform.localRotation;
            this.targetRenderer.targetRotattion = Quaternion.identity;
            this.targetRenderer.targetTransform.localRotation = Quaternion.Euler(0, 0, -90);

            this.currentRenderer.targetRotattion = Quaternion.Euler(0, 0, 90);
            this.currentRenderer.startRotation = this.currentRenderer.targetTransform.localRotation;

            // The incoming sprite is made fully transparent before it is activated, so it does not
            // appear at full alpha on the first frame.
            var color = this.targetRenderer.renderer.color;

            color.a = 0;
            this.targetRenderer.renderer.color = color;

            this.targetRenderer.targetTransform.gameObject.SetActive(true);

            GamePlayStateController.Instance.currentRotateBlock = this.owner;
        }

        public override void Update()
        {
            this.timer.Update();

            // NormalExit runs only when the timer finishes, and before the state is left, so the
            // new direction is committed and paths are rebuilt. OnExit alone never changes
            // terrainDirection.
            if (this.timer.IsEnd)
            {
                this.NormalExit();
                this.hsm.ChangeState(IdleStateName, true);
            }

            // t runs from 0 to 1 over rotateDuration, and both sprites turn and cross-fade with
            // the same t. For example, at t = 0.5 the outgoing sprite is halfway to its end angle
            // and has fadeOutCurve(0.5) alpha.
            var t = this.timer.NormalizedTime;
            this.targetRenderer.targetTransform.localRotation =
                Quaternion.Lerp(this.targetRenderer.startRotation, this.targetRenderer.targetRotattion, t);
            this.currentRenderer.targetTransform.localRotation =
                Quaternion.Lerp(this.currentRenderer.startRotation, this.currentRenderer.targetRotattion, t);

            var color = this.targetRenderer.renderer.color;
            color.a = this.owner.fadeInCurve.Evaluate(t);
            this.targetRenderer.renderer.color = color;

            color = this.currentRenderer.renderer.color;
            color.a = this.owner.fadeOutCurve.Evaluate(t);
            this.currentRenderer.renderer.color = color;

            // Character curves are refreshed on every frame while the tile turns.
            MapManager.Instance.UpdateCharacterBezier();
        }

        /// <summary>
        /// Sets the outgoing sprite's angle back to identity so it is upright when next shown,
        /// clears the shared busy flag, and asks the task view to recheck the step count after
        /// every rotation.
        /// </summary>
        public override void OnExit()
        {
            this.currentRenderer.targetTransform.localRotation = Quaternion.identity;

            GamePlayStateController.Instance.currentRotateBlock = null;

            TaskViewModel.Instance.CheckStepEnough();
        }

        /// <summary>
        /// Commits the turn. It updates terrainDirection to match the incoming sprite, rebuilds all
        /// paths, hides the outgoing sprite and restores its alpha to one. DoRotate and
        /// UpdateSpriteByDirection only toggle active state, so without this they would show the
        /// sprite transparent.
        /// </summary>
        public void NormalExit()
        {
            this.UpdateDirection();
            MapManager.Instance.ForceUpdateAllPath();

            this.currentRenderer.targetTransform.gameObject.SetActive(false);

            var color = this.currentRenderer.renderer.color;
            color.a = 1;
            this.currentRenderer.renderer.color = color;
        }

        /// <summary>
        /// Must stay in step with GetReverseRotateTargetDirection, so the committed direction
        /// matches the sprite that was faded in. Corners cycle LeftForward, LeftBack, RightBack,
        /// RightForward; straight pieces toggle between ForwardBack and LeftRight; any other value,
        /// such as Both or None, is left unchanged.
        /// </summary>
        private void UpdateDirection()
        {
            switch (this.owner.terrainDirection)
            {
                case Direction.LeftForward:
                    this.owner.terrainDirection = Direction.LeftBack;
                    break;
                case Direction.LeftBack:
                    this.owner.terrainDirection = Direction.RightBack;
                    break;
                case Direction.RightBack:
                    this.owner.terrainDirection = Direction.RightForward;
                    break;
                case Direction.RightForward:
                    this.owner.terrainDirection = Direction.LeftForward;
                    break;
                case Direction.ForwardBack:
                    this.owner.terrainDirection = Direction.LeftRight;
                    break;
                case Direction.LeftRight:
                    this.owner.terrainDirection = Direction.ForwardBack;
                    break;
            }
        }
    }

    /// <summary>
    /// Forward quarter turn. The incoming sprite from GetRotateTargetDirection starts at +90
    /// degrees and turns to identity while fading in, and the current sprite turns to -90 while
    /// fading out. Unlike the reverse state, it plays the move sound and publishes the busy flag
    /// before it sets anything up.
    /// </summary>
    private class RotateState : State<BlockItem>
    {
        private Timer timer;
        private Quaternion targetRotation;
        private PositionItem targetRenderer;
        private PositionItem currentRenderer;

        public RotateState(BlockItem owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            this.timer = new Timer(this.owner.rotateDuration, false);
        }

        public override void OnEnter()
        {
            // The audio manager may be absent, in which case the sound is skipped.
            if (GameAudioManager.GetInstance())
            {
                GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.PlotMove, this);
            }

            GamePlayStateController.Instance.currentRotateBlock = this.owner;

            this.timer.Reset();

            var targetDirection = this.owner.GetRotateTargetDirection(this.owner.terrainDirection);
            this.targetRenderer = this.owner.GetRotateTargetRenderer(targetDirection);
            this.currentRenderer = this.owner.GetRotateTargetRenderer(this.owner.terrainDirection);

            this.targetRenderer.targetRotattion = Quaternion.identity;
            // The sprite is turned to +90 before startRotation is read, so the lerp begins from
            // +90.
            this.targetRenderer.targetTransform.localRotation = Quaternion.Euler(0, 0, 90);
            this.targetRenderer.startRotation = this.targetRenderer.targetTransform.localRotation;

            this.currentRenderer.targetRotattion = Quaternion.Euler(0, 0, -90);
            this.currentRenderer.startRotation = this.currentRenderer.targetTransform.localRotation;

            var color = this.targetRenderer.renderer.color;
            color.a = 0;
            this.targetRenderer.renderer.color = color;

            this.targetRenderer.targetTransform.gameObject.SetActive(true);
        }

        public override void Update()
        {
            this.timer.Update();

            if (this.timer.IsEnd)
            {
                this.NormalExit();
                this.hsm.ChangeState(IdleStateName, true);
            }

            var t = this.timer.NormalizedTime;
            this.targetRenderer.targetTransform.localRotation =
                Quaternion.Lerp(this.targetRenderer.startRotation, this.targetRenderer.targetRotattion, t);
            this.currentRenderer.targetTransform.localRotation =
                Quaternion.Lerp(this.currentRenderer.startRotation, this.currentRenderer.targetRotattion, t);

            var color = this.targetRenderer.renderer.color;
            color.a = this.owner.fadeInCurve.Evaluate(t);
            this.targetRenderer.renderer.color = color;

            color = this.currentRenderer.renderer.color;
            color.a = this.owner.fadeOutCurve.Evaluate(t);
            this.currentRenderer.renderer.color = color;

            MapManager.Instance.UpdateCharacterBezier();
        }

        public override void OnExit()
        {
            GamePlayStateController.Instance.currentRotateBlock = null;

            this.currentRenderer.targetTransform.localRotation = Quaternion.identity;

            TaskViewModel.Instance.CheckStepEnough();
        }

        public void NormalExit()
        {
            this.UpdateDirection();
            MapManager.Instance.ForceUpdateAllPath();

            this.currentRenderer.targetTransform.gameObject.SetActive(false);

            var color = this.currentRenderer.renderer.color;
            color.a = 1;
            this.currentRenderer.renderer.color = color;
        }

        /// <summary>
        /// Mirrors GetRotateTargetDirection: corners go LeftForward, RightForward, RightBack,
        /// LeftBack and back to the start, and straight pieces toggle. One step of this table
        /// followed by one step of the reverse table returns any corner or straight piece to where
        /// it began.
        /// </summary>
        private void UpdateDirection()
        {
            switch (this.owner.terrainDirection)
            {
                case Direction.LeftForward:
                    this.owner.terrainDirection = Direction.RightForward;
                    break;
                case Direction.LeftBack:
                    this.owner.terrainDirection = Direction.LeftForward;
                    break;
                case Direction.RightBack:
                    this.owner.terrainDirection = Direction.LeftBack;
                    break;
                case Direction.RightForward:
                    this.owner.terrainDirection = Direction.RightBack;
                    break;
                case Direction.ForwardBack:
                    this.owner.terrainDirection = Direction.LeftRight;
                    break;
                case Direction.LeftRight:
                    this.owner.terrainDirection = Direction.ForwardBack;
                    break;
            }
        }
    }

    /// <summary>
    /// Slides the tile to moveTargetPosition over moveDuration, and outside design mode also scales
    /// it by moveScale. Paths are rebuilt once, halfway through. OnExit snaps the tile to the exact
    /// target, so the final position does not depend on the easing reaching it.
    /// </summary>
    private class MoveState : State<BlockItem>
    {
        private Timer timer;
        private Vector3 startPosition;

        /// <summary>
        /// Fraction of the move after which paths are rebuilt; enableLogic makes the rebuild happen
        /// only once per move.
        /// </summary>
        private const float updatePathPoint = 0.5f;
        private bool enableLogic = false;

        public MoveState(BlockItem owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            this.timer = new Timer(this.owner.moveDuration, false);
        }

        public override void OnEnter()
        {
            if (GameAudioManager.GetInstance())
            {
                GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.PlotMove, this);
            }

            GamePlayStateController.Instance.currentRotateBlock = this.owner;

            this.timer.Reset();
            this.startPosition = this.owner.transform.localPosition;
            this.enableLogic = false;
        }

        public override void Update()
        {
            this.timer.Update();

            if (this.timer.IsEnd)
            {
                this.hsm.ChangeState(IdleStateName, true);
            }

            // Lerps from the current position rather than from startPosition, so each frame covers
            // a fraction of the remaining distance. At normalized time 0.5 the tile moves half of
            // what is left on that frame, which gives an ease-out that lands exactly only at t = 1
            // or on exit.
            this.owner.transform.localPosition = Vector3.Lerp(this.owner.transform.localPosition,
                this.owner.moveTargetPosition, this.timer.NormalizedTime);

            if (GamePlayStateController.Instance.gameMode != GamePlayStateController.GameMode.DesignMode)
            {
                var scale = this.owner.moveScale.Evaluate(this.timer.NormalizedTime);
                this.owner.transform.localScale = Vector3.one * scale;
            }

            if (!this.enableLogic && this.timer.NormalizedExceed(updatePathPoint))
            {
                this.enableLogic = true;
                MapManager.Instance.ForceUpdateAllPath();
            }
        }

        /// <summary>
        /// Clears the busy flag, places the tile exactly on its target, drops the trail reference,
        /// and rechecks the step count when a TaskViewModel exists.
        /// </summary>
        public override void OnExit()
        {
            GamePlayStateController.Instance.currentRotateBlock = null;

            this.owner.transform.localPosition = this.owner.moveTargetPosition;

            if (this.owner.dragTrail)
            {
                this.owner.dragTrail = null;
            }

            if (TaskViewModel.Instance)
            {
                TaskViewModel.Instance.CheckStepEnough();
            }
        }
    }

    /// <summary>
    /// Column of this tile in MapManager.map, used as the second index of map[row, column];
    /// rowIndex is the first index.
    /// </summary>
    public int columnIndex;

    /// <summary>
    /// State name used by every idle check and every transition back to rest.
    /// </summary>
    private const string IdleStateName = "IdleState";

    public AnimationCurve moveScale;
    /// <summary>
    /// Sides through which the last GetExitDirection call entered and left this tile.
    /// </summary>
    internal Direction inDirection;
    internal Direction outDirection;
    public float moveDuration;
    private bool dragging;

    public AnimationCurve scaleInCurve;

    public float scaleInDuration;
    public float scaleOutDuration = 0.75f;
    public int scaleInPriority = 1;
    public AnimationCurve selectCurve;
    public float selectDuration;
    /// <summary>
    /// Decides drag eligibility (Draggable, SpikeWeed), path availability (Draggable, GoalZone) and
    /// the rule that keeps a StartPoint from linking straight into a GoalZone.
    /// </summary>
    public TerrainType terrainType;

    public GameObject[] randomSprites;
    public GameObject rotateFlag;

    /// <summary>
    /// One entry per orientation the tile can show; the rotate states and the sprite helpers look
    /// entries up by direction.
    /// </summary>
    [Header("Rotate Block")] public PositionItem[] rotateItems;

    public float initDuration = 1.0f;
    public float rotateDuration = 0.5f;
    public AnimationCurve fadeOutCurve;

    public AnimationCurve fadeInCurve;

    [Header("HiddenBlock")] public Animator hiddenView;
    public GameObject editorFlag;

    /// <summary>
    /// Side chosen by GetStartPointNextBlock, or None when no neighbor fits.
    /// </summary>
    internal Direction startPointCalculatedDirection;
    /// <summary>
    /// Set by GetPositionByGlobalDirection to the exit anchor when this tile is a corner, and
    /// cleared for other shapes. The extended GetNextConnectedBlock reads it on the next tile to
    /// obtain a facing vector.
    /// </summary>
    internal Transform endPoint;
    internal MapTerrainType mapTerrainType;
    /// <summary>
    /// When false, a tap only pulses the tile; when true, a tap rotates it.
    /// </summary>
    internal bool enableRotate;
    internal IntIndexVector2 originalIndex;
    internal CollectItem ownedCollect;

    /// <summary>
    /// Hidden when the tile is rotated by a tap.
    /// </summary>
    internal GameObject hintItem;
    internal ParticleSystem dragTrail;
    private bool moveSuccess;

    /// <summary>
    /// Path anchors, one per side, looked up by GetPositionByGlobalDirection, GetStartPosition and
    /// GetPositionTransform.
    /// </summary>
    public PositionItem[] positionItems;
    public int rowIndex;
    /// <summary>
    /// Open sides of the tile as Direction flags. Corner and straight values change with each
    /// rotation, and ResetRotate restores originalDirection.
    /// </summary>
    public Direction terrainDirection;
    internal InitState initState;
    protected HierarchicalStateMachine hsm;
    /// <summary>
    /// Written by GetNextConnectedBlock on the tile it reaches.
    /// </summary>
    internal BlockItem.ConnectState connectState;
    /// <summary>
    /// Accumulates the axis flags along which a Both tile has been crossed.
    /// </summary>
    internal Direction lastConnectDirection;
    internal bool tutorialMode;

    /// <summary>
    /// When set, Start skips the sprite setup, so the rotateItems renderers stay uncached until
    /// ResetRotate or DoRotate runs.
    /// </summary>
    internal bool hiddenBlock;
    internal Direction originalDirection;

    /// <summary>
    /// Destination for MoveState. DoBlockDrag writes it, and MoveState applies it exactly on exit.
    /// </summary>
    private Vector3 moveTargetPosition;

    /// <summary>
    /// Builds the state machine. Every state is created before Init, AddStates lets subclasses add
    /// more to the same list, and initState is kept so its wait can be changed later. Each state
    /// copies its duration from the fields when it is constructed here, so editing those fields
    /// afterwards has no effect. Design mode starts idle so tiles appear at once; play mode starts
    /// in InitState, which hides the tile and then scales it in.
    /// </summary>
    private void Start()
    {
        this.hsm = new HierarchicalStateMachine(false, this.gameObject);

        var states = new System.Collections.Generic.List<IState>();
        states.Add(new IdleState(this, this.hsm));
        states.Add(new MoveState(this, this.hsm));
        states.Add(new ScaleInState(this, this.hsm));
        states.Add(new SelectScaleState(this, this.hsm));
        states.Add(this.initState = new InitState(this, this.hsm));
        states.Add(new RotateState(this, this.hsm));
        states.Add(new ReverseRotateState(this, this.hsm));
        states.Add(new ScaleOutState(this, this.hsm));

        this.AddStates(states);


        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
        {
            this.hsm.Init(states, IdleStateName);
        }
        else
        {
            this.hsm.Init(states, "InitState");
        }

        // Shows only the sprite that matches the starting terrainDirection.
        this.UpdateSpriteByDirection();
    }

    // Update is called once per frame
    private void Update()
    {
        this.hsm.Update();
    }

    /// <summary>
    /// Empty hook that Start calls after the built-in states are listed and before Init, so states
    /// added here belong to the machine from the start.
    /// </summary>
    protected virtual void AddStates(System.Collections.Generic.List<IState> sourceStatesList)
    {
    }

    /// <summary>
    /// Caches each sprite's renderer, which the rotate states use for fading, and activates only
    /// the rotateItems entry whose direction equals terrainDirection. Hidden tiles skip this
    /// entirely.
    /// </summary>
    private void UpdateSpriteByDirection()
    {
        if (this.hiddenBlock) return;

        foreach (var item in this.rotateItems)
        {
            item.renderer = item.targetTransform.GetComponent<SpriteRenderer>();
            if (item.direction != this.terrainDirection)
            {
                item.targetTransform.gameObject.SetActive(false);
            }
            else
            {
                item.targetTransform.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Design mode needs only an idle tile and the map editor's approval. In play mode the tile
    /// must be Draggable or SpikeWeed, idle, the game must be in its normal state, and no step item
    /// or endless-step mode may be active. Taps go through this gate too, so the same rules decide
    /// whether a tile can pulse or rotate.
    /// </summary>
    private bool CheckCanDrag()
    {
        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
        {
            return this.hsm.In(IdleStateName) && GamePlayStateController.Instance.mapEditor.CheckBlockCanMove(this);
        }

        var gameController = GamePlayStateController.Instance;
        return (this.terrainType == TerrainType.Draggable || this.terrainType == TerrainType.SpikeWeed) &&
               this.hsm.In(IdleStateName) &&
               gameController.CheckIsNormalState() &&
               !gameController.isUsingStepItem && !gameController.useEndlessStepEnabled;
    }

    /// <summary>
    /// Steps row and column one cell toward direction: Forward decreases the row, Back increases
    /// it, and Left and Right change the column. Any other value, including corners and None,
    /// leaves both unchanged.
    /// </summary>
    private void InitRowColumnIndex(Direction direction, ref int row, ref int column)
    {
        switch (direction)
        {
            case Direction.Right:
                column++;
                break;
            case Direction.Left:
                column--;
                break;
            case Direction.Forward:
                row--;
                break;
            case Direction.Back:
                row++;
                break;
        }
    }

    /// <summary>
    /// Finds the first neighbor a path can leave this tile into, trying exitDirection first and
    /// then Right, Left, Forward and Back in that order. A neighbor qualifies when it exists, is
    /// available, and has its side facing this tile open. On success, startPointCalculatedDirection
    /// and exitDirection are both set to the side used; otherwise both become None and the result
    /// is false, with row and column left at the last cell examined.
    /// </summary>
    private bool GetStartPointNextBlock(MapManager manager, ref int row, ref int column, ref Direction exitDirection)
    {
        // 检查入方向是否合规, 不合规查其他方向
        row = this.rowIndex;
        column = this.columnIndex;

        //第一优先是exit的方向
        InitRowColumnIndex(exitDirection, ref row, ref column);

        // If exitDirection is not a single side, the indices stay on this tile and
        // ReverseDirection gives None, so the flag test is zero and the search falls through to
        // the fixed order.
        if (column >= manager.mapColumnCount || row >= manager.mapRowCount || column < 0 ||
            row < 0) { }
        else if (manager.map[row, column] != null &&
                 (manager.map[row, column].terrainDirection & BlockItem.ReverseDirection(exitDirection)) != 0 &&
                 manager.map[row, column].IsAvailableBlock())
        {
            this.startPointCalculatedDirection = exitDirection;
            return true;
        }

        row = this.rowIndex;
        column = this.columnIndex + 1;
        // Only the column moved, so only that bound is checked; the row is this tile's own.
        if (column >= manager.mapColumnCount) { }
        else if (manager.map[row, column] != null &&
                 (manager.map[row, column].terrainDirection & Direction.Left) != 0 &&
                 manager.map[row, column].IsAvailableBlock())
        {
            this.startPointCalculatedDirection = Direction.Right;
            exitDirection = Direction.Right;
            return true;
        }

        row = this.rowIndex;
        column = this.columnIndex - 1;
        if (column < 0) { }
        else if (manager.map[row, column] != null &&
                 (manager.map[row, column].terrainDirection & Direction.Right) != 0 &&
                 manager.map[row, column].IsAvailableBlock())
        {
            this.startPointCalculatedDirection = Direction.Left;
            exitDirection = Direction.Left;
            return true;
        }

        row = this.rowIndex - 1;
        column = this.columnIndex;
        if (row < 0) { }
        else if (manager.map[row, column] != null &&
                 (manager.map[row, column].terrainDirection & Direction.Back) != 0 &&
                 manager.map[row, column].IsAvailableBlock())
        {
            this.startPointCalculatedDirection = Direction.Forward;
            exitDirection = Direction.Forward;
            return true;
        }

        row = this.rowIndex + 1;
        column = this.columnIndex;
        if (row >= manager.mapRowCount) { }
        else if (manager.map[row, column] != null &&
                 (manager.map[row, column].terrainDirection & Direction.Forward) != 0 &&
                 manager.map[row, column].IsAvailableBlock())
        {
            this.startPointCalculatedDirection = Direction.Back;
            exitDirection = Direction.Back;
            return true;
        }

        this.startPointCalculatedDirection = Direction.None;
        exitDirection = Direction.None;
        return false;
    }

    /// <summary>
    /// Orientation after one forward turn. Corners cycle LeftForward to RightForward to RightBack
    /// to LeftBack and back, straight pieces toggle, and any other value is returned unchanged.
    /// </summary>
    private Direction GetRotateTargetDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.LeftForward:
                return Direction.RightForward;
            case Direction.LeftBack:
                return Direction.LeftForward;
            case Direction.RightBack:
                return Direction.LeftBack;
            case Direction.RightForward:
                return Direction.RightBack;
            case Direction.ForwardBack:
                return Direction.LeftRight;
            case Direction.LeftRight:
                return Direction.ForwardBack;
            default:
                return direction;
        }
    }

    /// <summary>
    /// Inverse of GetRotateTargetDirection: for example, RightForward becomes LeftForward here, and
    /// GetRotateTargetDirection takes LeftForward back to RightForward. DoRotate applies this table
    /// repeatedly.
    /// </summary>
    private Direction GetReverseRotateTargetDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.LeftForward:
                direction = Direction.LeftBack;
                break;
            case Direction.LeftBack:
                direction = Direction.RightBack;
                break;
            case Direction.RightBack:
                direction = Direction.RightForward;
                break;
            case Direction.RightForward:
                direction = Direction.LeftForward;
                break;
            case Direction.ForwardBack:
                direction = Direction.LeftRight;
                break;
            case Direction.LeftRight:
                direction = Direction.ForwardBack;
                break;
        }

        return direction;
    }

    /// <summary>
    /// First rotateItems entry with the given orientation, or null when there is none.
    /// </summary>
    private PositionItem GetRotateTargetRenderer(Direction direction)
    {
        foreach (var item in this.rotateItems)
        {
            if (item.direction != direction) continue;
            return item;
        }

        return null;
    }

    /// <summary>
    /// enterDirection is the direction of travel. For a corner it becomes the side entered through,
    /// so moving Right enters through Left; if the corner lacks that side the result is None, and
    /// otherwise the exit is the corner's remaining flag, for example Forward for LeftForward when
    /// that value holds the Left and Forward bits. Other shapes pass travel straight through
    /// without an openness check. inDirection and outDirection are updated except when None is
    /// returned.
    /// </summary>
    public Direction GetExitDirection(Direction enterDirection)
    {
        if (this.terrainDirection == Direction.LeftBack || this.terrainDirection == Direction.LeftForward ||
            this.terrainDirection == Direction.RightBack || this.terrainDirection == Direction.RightForward)
        {
            enterDirection = BlockItem.ReverseDirection(enterDirection);
            if ((this.terrainDirection & enterDirection) == 0)
            {
                return Direction.None;
            }

            var targetDirection = ~enterDirection & this.terrainDirection;

            this.inDirection = enterDirection;
            this.outDirection = targetDirection;
            return targetDirection;
        }

        this.inDirection = BlockItem.ReverseDirection(enterDirection);
        this.outDirection = enterDirection;
        return enterDirection;
    }

    /// <summary>
    /// Returns the anchor for the side the traveller leaves through. For a corner, direction is
    /// treated as travel: it is reversed to the entry side, the exit is the other flag, and a
    /// corner lacking the entry side returns null. Other shapes look the given direction up
    /// directly. endPoint becomes the found anchor for corners and null for other shapes, and stays
    /// as it was when nothing is found.
    /// </summary>
    public Transform GetPositionByGlobalDirection(Direction direction)
    {
        var rotateCorner = false;

        if (this.terrainDirection == Direction.LeftBack || this.terrainDirection == Direction.LeftForward ||
            this.terrainDirection == Direction.RightBack || this.terrainDirection == Direction.RightForward)
        {
            var reverseDir = BlockItem.ReverseDirection(direction);
            if ((reverseDir & this.terrainDirection) == 0)
            {
                return null;
            }

            var targetDirection = ~reverseDir & this.terrainDirection;
            direction = targetDirection;
            rotateCorner = true;
        }

        foreach (var item in this.positionItems)
        {
            if (item.direction == direction)
            {
                this.endPoint = rotateCorner ? item.targetTransform : null;
                return item.targetTransform;
            }
        }

        return null;
    }

    /// <summary>
    /// Anchor on the side that a traveller moving in direction enters through, or null when no
    /// positionItems entry matches.
    /// </summary>
    public Transform GetStartPosition(Direction direction)
    {
        direction = BlockItem.ReverseDirection(direction);
        foreach (var item in this.positionItems)
        {
            if (item.direction == direction)
            {
                return item.targetTransform;
            }
        }

        return null;
    }

    /// <summary>
    /// Plain lookup by side, with no reversal and no corner handling.
    /// </summary>
    public Transform GetPositionTransform(Direction direction)
    {
        foreach (var item in this.positionItems)
        {
            if (item.direction == direction)
            {
                return item.targetTransform;
            }
        }

        return null;
    }

    /// <summary>
    /// One step of the path walk. It finds the neighbor in exitDirection, returning null at the map
    /// edge, and reports through hitConnected whether that neighbor was already Connected.
    /// nextBlock receives the neighbor even when it does not connect, so callers can see what
    /// blocked the path, except in the StartPoint-to-GoalZone case, which returns before assigning
    /// it. The neighbor is marked and returned only when its side facing this tile is open.
    /// </summary>
    public virtual BlockItem GetNextConnectedBlock(ref Direction exitDirection, MapManager manager,
        ref BlockItem nextBlock, ref bool hitConnected)
    {
        var nextBlockRow = 0;
        var nextBlockColumn = 0;
        switch (exitDirection)
        {
            case Direction.Right:
                nextBlockRow = this.rowIndex;
                nextBlockColumn = this.columnIndex + 1;
                if (nextBlockColumn >= manager.mapColumnCount)
                {
                    return null;
                }

                break;
            case Direction.Left:
                nextBlockRow = this.rowIndex;
                nextBlockColumn = this.columnIndex - 1;
                if (nextBlockColumn < 0)
                {
                    return null;
                }

                break;
            case Direction.Forward:
                nextBlockRow = this.rowIndex - 1;
                nextBlockColumn = this.columnIndex;
                if (nextBlockRow < 0)
                {
                    return null;
                }

                break;
            case Direction.Back:
                nextBlockRow = this.rowIndex + 1;
                nextBlockColumn = this.columnIndex;
                if (nextBlockRow >= manager.mapRowCount)
                {
                    return null;
                }

                break;
        }

        if (this.terrainDirection == Direction.RightForward || this.terrainDirection == Direction.RightBack ||
            this.terrainDirection == Direction.LeftForward || this.terrainDirection == Direction.LeftBack)
        {
            // Called only for its side effect of setting this tile's endPoint; the returned
            // transform is discarded.
            GetPositionByGlobalDirection(exitDirection);
        }

        var nextBlockTmp = manager.map[nextBlockRow, nextBlockColumn];
        hitConnected = false;
        if (nextBlockTmp)
        {
            if (nextBlockTmp.connectState == BlockItem.ConnectState.Connected)
            {
                hitConnected = true;
            }
        }

        // A start point never links directly into an adjacent goal zone.
        if (this.terrainType == TerrainType.StartPoint && nextBlockTmp &&
            nextBlockTmp.terrainType == TerrainType.GoalZone)
        {
            return null;
        }

        nextBlock = nextBlockTmp;

        if (nextBlockTmp && (nextBlockTmp.terrainDirection & BlockItem.ReverseDirection(exitDirection)) != 0)
        {
            // A Both tile can be crossed once per axis. needDirectionFill is the travel axis, for
            // example Right plus Left when moving Right. The first crossing on an axis adds it and
            // marks HalfConnect, crossing the same axis again sets hitConnected instead, and once
            // the gathered flags equal Both the tile becomes Connected.
            if (nextBlockTmp.terrainDirection == Direction.Both)
            {
                var needDirectionFill = exitDirection | BlockItem.ReverseDirection(exitDirection);
                if ((nextBlockTmp.lastConnectDirection & needDirectionFill) == needDirectionFill)
                {
                    //该方向已经连接过
                    hitConnected = true;
                }
                else
                {
                    nextBlockTmp.lastConnectDirection |= needDirectionFill;
                    if (nextBlockTmp.lastConnectDirection == Direction.Both)
                    {
                        nextBlockTmp.connectState = BlockItem.ConnectState.Connected;
                    }
                    else
                    {
                        nextBlockTmp.connectState = BlockItem.ConnectState.HalfConnect;
                    }
                }
            }
            else
            {
                // Any other shape counts as fully used after a single visit.
                nextBlockTmp.connectState = BlockItem.ConnectState.Connected;
            }


            return nextBlockTmp;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same walk as the other overload. In addition, when the neighbor connects and has an
    /// endPoint, its forward vector is copied into forward so the caller can orient along a
    /// corner's exit. That endPoint is whatever the neighbor's last GetPositionByGlobalDirection
    /// call left.
    /// </summary>
    public virtual BlockItem GetNextConnectedBlock(object owner, ref Direction exitDirection, MapManager manager,
        ref Vector3 forward, ref BlockItem nextBlock, ref bool hitConnected)
    {
        var nextBlockRow = 0;
        var nextBlockColumn = 0;
        switch (exitDirection)
        {
            case Direction.Right:
                nextBlockRow = this.rowIndex;
                nextBlockColumn = this.columnIndex + 1;
                if (nextBlockColumn >= manager.mapColumnCount)
                {
                    return null;
                }

                break;
            case Direction.Left:
                nextBlockRow = this.rowIndex;
                nextBlockColumn = this.columnIndex - 1;
                if (nextBlockColumn < 0)
                {
                    return null;
                }

                break;
            case Direction.Forward:
                nextBlockRow = this.rowIndex - 1;
                nextBlockColumn = this.columnIndex;
                if (nextBlockRow < 0)
                {
                    return null;
                }

                break;
            case Direction.Back:
                nextBlockRow = this.rowIndex + 1;
                nextBlockColumn = this.columnIndex;
                if (nextBlockRow >= manager.mapRowCount)
                {
                    return null;
                }

                break;
        }

        if (this.terrainDirection == Direction.RightForward || this.terrainDirection == Direction.RightBack ||
            this.terrainDirection == Direction.LeftForward || this.terrainDirection == Direction.LeftBack)
        {
            GetPositionByGlobalDirection(exitDirection);
        }

        var nextBlockTmp = manager.map[nextBlockRow, nextBlockColumn];
        hitConnected = false;
        if (nextBlockTmp)
        {
            if (nextBlockTmp.connectState == BlockItem.ConnectState.Connected)
            {
                hitConnected = true;
            }
        }

        if (this.terrainType == TerrainType.StartPoint && nextBlockTmp &&
            nextBlockTmp.terrainType == TerrainType.GoalZone)
        {
            return null;
        }

        nextBlock = nextBlockTmp;

        if (nextBlockTmp && (nextBlockTmp.terrainDirection & BlockItem.ReverseDirection(exitDirection)) != 0)
        {
            if (nextBlockTmp.endPoint)
            {
                forward = nextBlockTmp.endPoint.forward;
            }

            if (nextBlockTmp.terrainDirection == Direction.Both)
            {
                var needDirectionFill = exitDirection | BlockItem.ReverseDirection(exitDirection);
                if ((nextBlockTmp.lastConnectDirection & needDirectionFill) == needDirectionFill)
                {
                    //该方向已经连接过
                    hitConnected = true;
                }
                else
                {
                    nextBlockTmp.lastConnectDirection |= needDirectionFill;
                    if (nextBlockTmp.lastConnectDirection == Direction.Both)
                    {
                        nextBlockTmp.connectState = BlockItem.ConnectState.Connected;
                    }
                    else
                    {
                        nextBlockTmp.connectState = BlockItem.ConnectState.HalfConnect;
                    }
                }
            }
            else
            {
                nextBlockTmp.connectState = BlockItem.ConnectState.Connected;
            }


            return nextBlockTmp;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Whether a search from a start point may step into this tile; subclasses can override it to
    /// widen or narrow the rule.
    /// </summary>
    public virtual bool IsAvailableBlock()
    {
        return this.terrainType == TerrainType.Draggable ||
               this.terrainType == TerrainType.GoalZone;
    }

    /// <summary>
    /// Unit vectors for the four sides: Forward is +Y and Right is +X, so the board lies in the XY
    /// plane.
    /// </summary>
    private static Vector3 Forward = new Vector3(0, 1, 0);
    private static Vector3 Back = new Vector3(0, -1, 0);
    private static Vector3 Left = new Vector3(-1, 0, 0);
    private static Vector3 Right = new Vector3(1, 0, 0);

    /// <summary>
    /// Opposite side for the four single directions. Corners, straight pairs, Both and None all
    /// give None, which makes any flag test against the result fail.
    /// </summary>
    public static Direction ReverseDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.Right: return Direction.Left;
            case Direction.Left: return Direction.Right;
            case Direction.Forward: return Direction.Back;
            case Direction.Back: return Direction.Forward;
        }

        return Direction.None;
    }

    /// <summary>
    /// Returns the zero vector for anything but the four single sides.
    /// </summary>
    public static Vector3 GetVector3ByDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.Right: return Right;
            case Direction.Left: return Left;
            case Direction.Forward: return Forward;
            case Direction.Back: return Back;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Starts the slide to targetPosition. A tile whose mapTerrainType name begins with DragNone
    /// gets a depth based on its row; for example, row 2 gives LayerDragNone + 3 ×
    /// LayerDragNoneOffset. The target can be stored after the state change because
    /// MoveState.OnEnter only records the current position, and the target is read later in Update
    /// and OnExit.
    /// </summary>
    public void DoBlockDrag(Vector3 targetPosition)
    {
        if (this.mapTerrainType.ToString().StartsWith("DragNone"))
        {
            targetPosition.z = MapManager.LayerDragNone +
                               MapManager.LayerDragNoneOffset * (this.rowIndex + 1);
        }

        this.hsm.ChangeState("MoveState", true);
        this.moveTargetPosition = targetPosition;
    }

    /// <summary>
    /// Runs on each drag event once OnBeginDrag has accepted the gesture. BlockDragController turns
    /// the pointer data into a swipe, and until a swipe exists the method waits. row and column are
    /// captured before MapManager tries the move, so the tutorial check uses the cell where the
    /// drag began.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (!this.dragging)
        {
            return;
        }

        if (!this.CheckCanDrag())
        {
            return;
        }

        var direction = BlockDragController.Instance.UpdateCurrentSwipe(eventData, this.gameObject);

        if (direction == InputUtility.SwipeDirection.None)
        {
            this.moveSuccess = false;
            return;
        }

        var row = this.rowIndex;
        var column = this.columnIndex;
        var moveSuccess = MapManager.Instance.MoveBlockItem(direction, this);

        // A failed move ends the drag at once. OnEndDrag sees dragging still true and moveSuccess
        // false, so it plays the select pulse, and during a drag tutorial the hand hint returns
        // for the expected tile.
        if (!moveSuccess)
        {
            // The sound depends only on the first character's wait state, so CharacterList must
            // not be empty here.
            var character = MapManager.Instance.CharacterList[0];
            if (GameAudioManager.GetInstance() && character.IsWaitState)
            {
                GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.StaticPlot, this);
            }

            this.moveSuccess = false;
            this.OnEndDrag(eventData);

            if (TutorialManager.Instance.EnableDrag)
            {
                var blockCheck = TutorialManager.Instance.CheckMatchTutorial(row, column, false, this);
                if (blockCheck)
                {
                    TutorialManager.Instance.SetEnableHand(true);
                }
            }

            return;
        }

        GamePlayStateController.Instance.DisableHint.Execute();
        // Swipe data is released here, so the later OnEndDrag skips the pulse and only clears
        // dragging. While the tile is not idle, any further OnDrag call in the same gesture fails
        // CheckCanDrag.
        this.moveSuccess = true;
        BlockDragController.Instance.ReleaseCurrentSwipeData(this.gameObject);
        if (TutorialManager.Instance.EnableDrag)
        {
            var blockCheck = TutorialManager.Instance.CheckMatchTutorial(row, column, false, this);
            if (blockCheck)
            {
                TutorialManager.Instance.CompleteDragTutorial();
            }
        }
    }

    /// <summary>
    /// Accepts a drag only when no tile is rotating or moving, the tile matches the active drag
    /// tutorial step if there is one, the tile is idle, and CheckCanDrag passes. A refused drag
    /// leaves dragging false, so OnDrag and OnEndDrag then do nothing for that gesture.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (GamePlayStateController.Instance.currentRotateBlock)
            return;

        this.moveSuccess = false;
        if (TutorialManager.Instance.EnableDrag)
        {
            var blockCheck = TutorialManager.Instance.CheckMatchTutorial(this.rowIndex, this.columnIndex, false, this);
            if (!blockCheck)
            {
                return;
            }

            TutorialManager.Instance.SetEnableHand(false);
        }

        if (!this.hsm.In(IdleStateName))
        {
            return;
        }

        // When an idle tile refuses the drag, the static sound plays if the first character is
        // waiting.
        if (!this.CheckCanDrag())
        {
            var character = MapManager.Instance.CharacterList[0];
            if (GameAudioManager.GetInstance() && character.IsWaitState)
            {
                GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.StaticPlot, this);
            }

            return;
        }

        this.dragging = true;
        BlockDragController.Instance.CreateSwipeData(eventData, this.gameObject);
    }

    /// <summary>
    /// Plays the select pulse when a started drag ended without a move and the pulse is not already
    /// running, then clears dragging. It can run twice per gesture, once from OnDrag after a failed
    /// move and once from the event system; the second call finds dragging false and returns.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!this.moveSuccess && this.dragging && !this.hsm.In("SelectScaleState"))
        {
            this.hsm.ChangeState("SelectScaleState", true);
        }

        if (!this.dragging)
        {
            return;
        }

        this.dragging = false;

        if (!this.CheckCanDrag())
        {
            return;
        }

        // Released only while the tile is still draggable; after a successful move, OnDrag has
        // already released it.
        BlockDragController.Instance.ReleaseCurrentSwipeData(this.gameObject);
    }

    /// <summary>
    /// Ignored while any tile is rotating or moving, or while this tile is busy or being dragged. A
    /// fixed tile only pulses. A rotatable tile turns (forward in play, reverse in design mode),
    /// records the rotation with MapManager and, in play, counts a step. In design mode the map
    /// editor may also select the tile, whether or not it rotated.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (GamePlayStateController.Instance.currentRotateBlock)
            return;

        if (!this.hsm.In(IdleStateName) || this.dragging)
        {
            return;
        }

        if (!this.enableRotate)
        {
            if (this.CheckCanDrag())
            {
                this.hsm.ChangeState("SelectScaleState", true);
            }
        }
        else
        {
            if (this.CheckCanDrag())
            {
                // In tutorial mode, only the tile the tutorial expects may rotate; a match hides
                // the hand and completes the step.
                if (this.tutorialMode)
                {
                    var blockCheck =
                        TutorialManager.Instance.CheckMatchTutorial(this.rowIndex, this.columnIndex, true, this);
                    if (!blockCheck)
                    {
                        return;
                    }

                    TutorialManager.Instance.SetEnableHand(false);
                    TutorialManager.Instance.CompleteDragTutorial();
                }

                GamePlayStateController.Instance.DisableHint.Execute();
                if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
                {
                    this.hsm.ChangeState("ReverseRotateState", true);
                }
                else
                {
                    this.hsm.ChangeState("RotateState", true);
                }

                if (this.hintItem)
                {
                    this.hintItem.SetActive(false);
                }

                MapManager.Instance.PushRotateRecord(this.rowIndex, this.columnIndex);

                if (GamePlayStateController.Instance.gameMode != GamePlayStateController.GameMode.DesignMode)
                {
                    InGameGameData.Instance.MoveStepForward();
                }
            }
        }

        if (GamePlayStateController.Instance.gameMode != GamePlayStateController.GameMode.DesignMode)
        {
            return;
        }

        if (!GamePlayStateController.Instance.mapEditor.CheckBlockCanSelect(this))
        {
            return;
        }

        GamePlayStateController.Instance.mapEditor.OnSelectItem(this);
    }

    /// <summary>
    /// Undo is allowed only while the tile is at rest.
    /// </summary>
    public bool CanUndo()
    {
        return this.hsm.In(IdleStateName);
    }

    /// <summary>
    /// Undoes a tap rotation by playing the turn opposite to the one OnPointerClick chose for the
    /// current mode. Unless the tile is idle, it does nothing and returns false.
    /// </summary>
    public bool DoReverseRotate()
    {
        if (!this.hsm.In(IdleStateName))
        {
            return false;
        }

        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
        {
            this.hsm.ChangeState("RotateState", true);
        }
        else
        {
            this.hsm.ChangeState("ReverseRotateState", true);
        }

        return true;
    }

    /// <summary>
    /// Forces InitState whatever the current state is, so the tile hides and then scales in again.
    /// </summary>
    public void ResetItem()
    {
        this.hsm.ForceChangeState("InitState");
    }

    /// <summary>
    /// Shows only randomSprites[activeIndex]. An index outside the array hides them all, and an
    /// empty array does nothing.
    /// </summary>
    public void InitSprite(int activeIndex)
    {
        if (this.randomSprites.Length > 0)
        {
            for (var i = 0; i < this.randomSprites.Length; i++)
            {
                this.randomSprites[i].SetActive(i == activeIndex);
            }
        }
    }

    /// <summary>
    /// Shrinks the tile away through ScaleOutState, except a draggable tile with no open sides,
    /// which is left as it is.
    /// </summary>
    public void FadeOut()
    {
        if (this.terrainType == TerrainType.Draggable &&
            this.terrainDirection == Direction.None)
            return;
        this.hsm.ChangeState("ScaleOutState", true);
    }

    /// <summary>
    /// Returns the tile to originalDirection without animation. It caches the renderers and shows
    /// the matching sprite at full alpha, so a sprite left transparent by a rotate state is fully
    /// visible again.
    /// </summary>
    public void ResetRotate()
    {
        this.terrainDirection = this.originalDirection;
        foreach (var item in this.rotateItems)
        {
            item.renderer = item.targetTransform.GetComponent<SpriteRenderer>();
            if (item.direction != this.terrainDirection)
            {
                item.targetTransform.gameObject.SetActive(false);
            }
            else
            {
                item.targetTransform.gameObject.SetActive(true);
                var color = item.renderer.color;
                color.a = 1;

                item.renderer.color = color;
            }
        }
    }

    /// <summary>
    /// Applies count reverse turns at once: LeftForward with count 1 becomes LeftBack, a corner
    /// returns to its start after 4, and a straight piece after 2. A count of zero or less only
    /// refreshes which sprite is shown, and sprite alpha is never touched.
    /// </summary>
    public void DoRotate(int count)
    {
        for (int i = 0; i < count; i++)
        {
            this.terrainDirection = GetReverseRotateTargetDirection(this.terrainDirection);
        }

        foreach (var item in this.rotateItems)
        {
            item.renderer = item.targetTransform.GetComponent<SpriteRenderer>();
            if (item.direction != this.terrainDirection)
            {
                item.targetTransform.gameObject.SetActive(false);
            }
            else
            {
                item.targetTransform.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Shows or hides a tile's true shape. Sprites for other orientations are always hidden; the
    /// current one stays visible in design mode and is hidden in play while flag is true. Nothing
    /// happens when there is no hiddenView.
    /// </summary>
    public void AddHiddenFlag(bool flag)
    {
        if (this.hiddenView == null) return;
        foreach (var item in this.rotateItems)
        {
            if (item.direction != this.terrainDirection)
            {
                item.targetTransform.gameObject.SetActive(false);
            }
            else if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
            {
                item.targetTransform.gameObject.SetActive(true);
            }
            else
            {
                item.targetTransform.gameObject.SetActive(!flag);
            }
        }

        // Design mode shows a static marker: the animator is disabled, its children are hidden,
        // and editorFlag follows flag.
        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
        {
            this.hiddenView.enabled = false;
            this.hiddenView.gameObject.SetActive(flag);
            foreach (Transform child in this.hiddenView.transform)
            {
                child.gameObject.SetActive(false);
            }

            this.editorFlag.SetActive(flag);
        }
        else
        {
            // Play mode animates. Setting flag shows the view and starts the HiddenIdle clip;
            // clearing it plays HiddenFadeOut only if the view is active, and the view is not
            // deactivated here.
            if (flag)
            {
                this.hiddenView.gameObject.SetActive(true);
                this.hiddenView.Play("HiddenIdle", 0);
            }
            else
            {
                if (this.hiddenView.gameObject.activeSelf)
                {
                    this.hiddenView.Play("HiddenFadeOut", 0);
                }
            }
        }
    }
}
