/*
 * Drives a two-sided card reveal panel from data bindings and a state machine. Bound values set
 * the trigger event, the played, empty and side flags, and the slot. isLeftCompose picks which
 * ComposeItem every accessor property returns. The machine starts in HiddenState and jumps to
 * IdleState if the slot has already been played. Otherwise a trigger shows the click button, and a
 * click forces ContinueState → ScaleState → AlphaState → ReadState → IdleState. Leaving ScaleState
 * reports the slot, either to the server service for endless levels or to DirectorController.
 * Leaving ReadState tells DirectorController that playback has finished.
 */
using System;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

public class FadeEffectBinder : MonoBehaviour {

	private List<IBinding> bindings;
	private IDataContext dataContext;
	private HierarchicalStateMachine hsm;

	[Header("Binder Path")]
	public string triggerPath;
    public string emptyParth;
	public string isPlayPath;
	public string leftComposePath;
	public string SlotPath;

    public ComposeItem leftItem;
    public ComposeItem rightItem;
	public Image BgImage;
	public Sprite NormalBg;
	public Sprite StoryBg;

    [Serializable]
    public class ComposeItem
    {
        public CanvasGroup canvasGroupTarget;
        public Transform scaleTarget;
        public GameObject card;
        public Button clickButton;
        public Transform textObject;
        public GameObject fx;
        public ParticleSystem clickFx;
        public Transform clickText;
        public GameObject outlineFx;
        public ParticleSystem clickOutlineFx;
    }

    [Header("Parameter")]
	public float fadeDuration = 3f;
	/// <summary>
	/// ReadState's fade runs alpha from alphaIntervalMin up to alphaIntervalMax, and IdleState sets
	/// alphaIntervalMax directly.
	/// </summary>
	public float alphaIntervalMin;
	public float alphaIntervalMax;
	public float scaleDuration = 0.3f;

	/// <summary>
	/// Sampled over scaleDuration to scale the card in ScaleState.
	/// </summary>
	public AnimationCurve scaleSize;


	[Header("TextWait")]
	public float readDuration = 1f;
	public float fxDuration = 1f;

	private UnityEvent<bool> triggerEvent;
	/// <summary>
	/// Moves the SetTrigger listener from the old event to the new one. Setting it to null, as
	/// OnDestroy does, only detaches it.
	/// </summary>
	public UnityEvent<bool> TriggerEvent
    {
        set
        {
            if (triggerEvent != null)
            {
                triggerEvent.RemoveListener(SetTrigger);
            }
            if (value != null)
            {
                value.AddListener(SetTrigger);
            }
            triggerEvent = value;
        }
    }

    private bool isEmpty;
    public bool IsEmpty
    {
        set { isEmpty = value; }
    }

    private bool isPlay;
	public bool IsPlay
    {
        set { isPlay = value; }
    }

    private bool isLeftCompose;
	public bool IsLeftCompose
    {
        set { isLeftCompose = value; }
    }

    private CardSlotItem slotItem;
    public CardSlotItem SlotItem
    {
        // CardSlotItem.None is ignored, so a binding that clears the slot keeps the last real slot
        // for the reporting done by ScaleState.
        set
        {
            if (value != CardSlotItem.None && slotItem != value)
            {
                slotItem = value;
            }
        }
    }
    
    /// <summary>
    /// Each accessor from here on resolves against the side chosen by isLeftCompose at the moment
    /// it is read.
    /// </summary>
    private GameObject OutlineFx
    {
        get
        {
            if (isLeftCompose)
            {
                return leftItem.outlineFx;
            }
            else
            {
                return rightItem.outlineFx;
            }
        }
    }

    private ParticleSystem ClickOutlineFx
    {
        get
        {
            if (isLeftCompose)
            {
                return leftItem.clickOutlineFx;
            }
            else
            {
                return rightItem.clickOutlineFx;
            }
        }
    }

    private Transform ClickText
    {
        get
        {
            if (isLeftCompose)
            {
                return leftItem.clickText;
            }
            else
            {
                return rightItem.clickText;
            }
        }
    }
    
    private GameObject ClickFx
    {
        get
        {
            if (isLeftCompose)
            {
                return leftItem.fx;
            }
            else
            {
                return rightItem.fx;
            }
        }
    }

    private ParticleSystem UnlockFx
    {
        get
        {
            if (isLeftCompose)
            {
                return leftItem.clickFx;
            }
            else
            {
                return rightItem.clickFx;
            }
        }
    }

    private GameObject Card
    {
        get
        {
            if (isLeftCompose)
            {
                return leftItem.card;
            }
            else
            {
                return rightItem.card;
            }
        }
    }

    private CanvasGroup CanvasGroupTarget
    {
        get
        {
            if(isLeftCompose)
            {
                return leftItem.canvasGroupTarget;
            }
            else
            {
                return rightItem.canvasGroupTarget;
            }
        }
    }

    private Transform ScaleTarget
    {
        get
        {
            if (isLeftCompose)
            {
                return leftItem.scaleTarget;
            }
            else
            {
                return rightItem.scaleTarget;
            }
        }
    }

    private Button ClickButton
    {
        get
        {
            if (isLeftCompose)
            {
                return leftItem.clickButton;
            }
            else
            {
                return rightItem.clickButton;
            }
        }
    }

	/// <summary>
	/// Loops the ClickText pulse: Update resets the timer each time it ends.
	/// </summary>
	private Timer clickScaleTimer;
	public float clickScaleDuration = 1f;
	public AnimationCurve clickScaleSize;

    private Transform TextObject
    {
        get
        {
            if (isLeftCompose)
            {
                return leftItem.textObject;
            }
            else
            {
                return rightItem.textObject;
            }
        }
    }

    void Awake()
    {
        // ContinueState, ScaleState, AlphaState and ReadState read their durations in their
        // constructors, so changing those fields after Awake has no effect on them.
        hsm = new HierarchicalStateMachine(false, this.gameObject);

		List<IState> stateList = new List<IState>();
		stateList.Add(new HiddenState(this, hsm));
		stateList.Add(new IdleState(this, hsm));
        stateList.Add(new ScaleState(this, hsm));
		stateList.Add(new AlphaState(this, hsm));
		stateList.Add(new ReadState(this, hsm));
		stateList.Add(new ContinueState(this, hsm));

		// States are found by their class names, which is why the ChangeState calls use those
		// strings.
		hsm.Init(stateList, "HiddenState");
    }


	// Use this for initialization
	void Start () {
		// Created in Start rather than Awake; it is only used by Update, which runs after Start.
		clickScaleTimer = new Timer(clickScaleDuration, false);

		CreateBinding();
		BgImage.sprite = NormalBg;

		// Both buttons are wired, because the side in use is known only after the bindings apply.
		leftItem.clickButton.onClick.AddListener(ClickContinue);
		rightItem.clickButton.onClick.AddListener(ClickContinue);

		dataContext = BindingUtility.FindDataContext(this.transform);
		if (dataContext == null)
		{
			Debug.LogError("Failed to find DataContext", this.gameObject);
		}
		else
		{
			// Bindings are added only when a data context is found up the hierarchy; otherwise the
			// panel never receives values.
			dataContext.AddBinding(bindings);
		}
	}

	void OnDestroy()
    {
        if (dataContext != null)
		{
			dataContext.RemoveBinding(bindings);
		}

        TriggerEvent = null;

        if (ClickButton != null)
        {
            ClickButton.onClick.RemoveAllListeners();
        }
    }

	void Update()
    {
        hsm.Update();

		// While the click button is shown, ClickText follows clickScaleSize sampled by the timer's
		// normalized time, so with clickScaleDuration 1 the pulse repeats every second.
		if (ClickButton.gameObject.activeInHierarchy)
		{
			clickScaleTimer.Update();

			ClickText.localScale = Vector3.one * clickScaleSize.Evaluate(clickScaleTimer.NormalizedTime);

			if (clickScaleTimer.IsEnd)
			{
				clickScaleTimer.Reset();
			}
		}

    }

	private void ClickContinue()
	{
		// A click after the slot has played does nothing. Otherwise the unlock effects play, the
		// button locks, and the sequence starts from ContinueState whatever the current state is.
		if (!isPlay)
		{
			OutlineFx.gameObject.SetActive(false);
			ParticleSystemPlayHelper.PlayFx(UnlockFx,true);
			ParticleSystemPlayHelper.PlayFx(ClickOutlineFx, true);
			ClickFx.SetActive(false);
			ClickButton.interactable = false;
			hsm.ForceChangeState("ContinueState");
		}
	}

	private void SetTrigger(bool value)
    {
		// Only a true value on an unplayed slot offers the button; false values and played slots
		// leave the panel alone.
		if (value && !isPlay)
        {
            Card.SetActive(false);
            ClickFx.SetActive(true);
            CanvasGroupTarget.gameObject.SetActive(false);
            ClickButton.gameObject.SetActive(true);
            OutlineFx.gameObject.SetActive(true);
            ClickButton.interactable = true;
            BgImage.sprite = NormalBg;
        }
    }

	private void ScaleItemFinish()
    {

        // For an endless level the slot's play flag goes to the server service. Any other page
        // shows the slot's first-play actor through DirectorController.
        if (GameStateManager.Instance.SelectedStoryPage is EndlessLevelModel)
        {
            var id = (GameStateManager.Instance.SelectedStoryPage as EndlessLevelModel).LevelData.ItemID;
            ClientService.Instance.ServerService.SetEndlessOperaPlayFlag(id, slotItem);
        }
        else
        {
            DirectorController.Instance.NewActorEnter(slotItem);
        }
	}

	private void PlayAnimationFinish()
    {
		DirectorController.Instance.NewActorPlayFinish();
	}

	private void CreateBinding()
	{
		bindings = new List<IBinding>();
		// The third argument is a property name, so renaming any of these properties stops its
		// binding.
		bindings.Add(new Binding(triggerPath, this, "TriggerEvent"));
		bindings.Add(new Binding(isPlayPath, this, "IsPlay"));
		bindings.Add(new Binding(leftComposePath, this, "IsLeftCompose"));
		bindings.Add(new Binding(SlotPath, this, "SlotItem"));
		bindings.Add(new Binding(emptyParth, this, "IsEmpty"));
    }
    
	private class HiddenState: State<FadeEffectBinder>
	{
		public HiddenState(FadeEffectBinder owner, HierarchicalStateMachine hsm) : base (owner, hsm) {}

		public override void OnEnter()
		{
			// A played slot skips the hidden setup, because Update below moves it straight to
			// IdleState.
			if (!owner.isPlay)
			{
				owner.CanvasGroupTarget.alpha = 0f;
                owner.ScaleTarget.localScale = Vector3.one;
                owner.CanvasGroupTarget.gameObject.SetActive(false);
                owner.Card.SetActive(false);
                owner.ClickButton.gameObject.SetActive(true);
                owner.ClickFx.SetActive(false);
                owner.BgImage.sprite = owner.NormalBg;
            }
		}

		public override void Update()
		{
            if (owner.isPlay)
            {
                if (hsm.CurrentStateName != "IdleState")
                {
                    hsm.ChangeState("IdleState", true);
                }
            }
        }
	}

	private class IdleState: State<FadeEffectBinder>
	{
		public IdleState(FadeEffectBinder owner, HierarchicalStateMachine hsm) : base (owner, hsm) {}

		public override void OnEnter()
		{
			// Marks the slot played, so later triggers and clicks are ignored.
			owner.isPlay = true;
            owner.CanvasGroupTarget.gameObject.SetActive(true);
            owner.Card.SetActive(true);
            owner.ClickButton.gameObject.SetActive(false);
			owner.CanvasGroupTarget.alpha = owner.alphaIntervalMax;
            owner.ScaleTarget.localScale = Vector3.one;
            owner.UnlockFx.gameObject.SetActive(false);
            owner.ClickOutlineFx.gameObject.SetActive(false);
            owner.OutlineFx.gameObject.SetActive(false);

			// An empty slot keeps the normal background; a filled one shows the story background.
			if (owner.isEmpty)
			{
				owner.BgImage.sprite = owner.NormalBg;
			}
			else
			{
				owner.BgImage.sprite = owner.StoryBg;
			}
		}

		
	}

	private class ContinueState: State<FadeEffectBinder>
	{
		private Timer timer;

		public ContinueState(FadeEffectBinder owner, HierarchicalStateMachine hsm) : base (owner, hsm)
		{
			// The timer is built once in the constructor and is not reset in OnEnter.
			timer = new Timer(owner.fxDuration, false);
		}

		public override void OnEnter()
		{
			owner.ClickText.gameObject.SetActive(false);
		}

		public override void Update()
		{
			timer.Update();

            // Shrinks the text linearly; at half of fxDuration it is at scale 0.5.
            owner.TextObject.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, timer.NormalizedTime);

            if (timer.IsEnd)
			{
                owner.TextObject.gameObject.SetActive(false);
                hsm.ChangeState("ScaleState", true);
            }
		}
	}

	private class ScaleState: State<FadeEffectBinder>
	{
		private Timer scaleTimer;

		public ScaleState(FadeEffectBinder owner, HierarchicalStateMachine hsm) : base (owner, hsm)
		{
			scaleTimer = new Timer(owner.scaleDuration, false);
		}

		public override void OnEnter()
		{
			// Reset on every entry, so each reveal scales over the full scaleDuration starting
			// from the curve's value at 0.
			scaleTimer.Reset();

			var scale = owner.scaleSize.Evaluate(0f);
            owner.ScaleTarget.localScale = Vector3.one * scale;
            owner.Card.SetActive(true);

            owner.CanvasGroupTarget.gameObject.SetActive(true);
            owner.ClickButton.gameObject.SetActive(false);
            owner.ClickOutlineFx.gameObject.SetActive(false);
            owner.OutlineFx.gameObject.SetActive(false);
            owner.BgImage.sprite = owner.StoryBg;
        }

		public override void Update()
		{
			scaleTimer.Update();

			var scale = owner.scaleSize.Evaluate(scaleTimer.NormalizedTime);
			owner.ScaleTarget.localScale = Vector3.one * scale;

			if (scaleTimer.IsEnd)
			{
				hsm.ChangeState("AlphaState", true);
			}
		}

		public override void OnExit()
		{
			// Runs as the state hands over to AlphaState, so the slot is reported before the fade
			// begins.
			owner.ScaleItemFinish();
		}

	}


	private class AlphaState: State<FadeEffectBinder>
	{
		private Timer timer;

		public AlphaState(FadeEffectBinder owner, HierarchicalStateMachine hsm) : base (owner, hsm)
		{
			timer = new Timer(owner.fadeDuration, false);
		}

		public override void OnEnter()
		{
			timer.Reset();
		}

		public override void Update()
		{
			timer.Update();

            // With alphaIntervalMin 0.2, alphaIntervalMax 1 and fadeDuration 3, alpha reaches 0.6
            // at 1.5 seconds.
            owner.CanvasGroupTarget.alpha = Mathf.Lerp(owner.alphaIntervalMin, owner.alphaIntervalMax, timer.NormalizedTime);

            if (timer.IsEnd)
			{
				hsm.ChangeState("ReadState", true);
			}
		}
	}

	private class ReadState: State<FadeEffectBinder>
	{
		private Timer timer;

		public ReadState(FadeEffectBinder owner, HierarchicalStateMachine hsm) : base (owner, hsm)
		{
			timer = new Timer(owner.readDuration, false);
		}

		public override void OnEnter()
		{
			timer.Reset();
		}

		public override void Update()
		{
			timer.Update();

			if (timer.IsEnd)
			{
				hsm.ChangeState("IdleState", true);
			}
		}

		public override void OnExit()
		{
			// Called on the way to IdleState, after the read delay, to signal DirectorController.
			owner.PlayAnimationFinish();
		}
	}
}
