/*
 * Runs the splash-screen cartoon as a chain of timed states over a shared configs array. The view
 * model's TaskStarted event calls StartSplash, which builds the state machine once, turns on
 * per-frame ticking and shows fxGroup. Update mutes all audio on its first frame and ticks the
 * machine while canUpdate is set. The states run RotateBook, PlayerPop, PlayerNormal and
 * ButtonClick, wait for StartGame, then run ClickStart and ShowBook, which hands off through the
 * view model's ShowBookEndCommand. ChangeAvatar swaps the character and the book and shadow
 * materials for a level's chapter.
 */
using System;
using System.Collections.Generic;
using Gravity.DOB;
using UnityEngine;
using UnityEngine.UI;

public class SplashCartoonController : MonoBehaviour
{
    /// <summary>
    /// Holds the setup for one step, read through currentIndex: an optional trigger fired on
    /// animator, an optional particle effect, objects to switch on, and a root from which
    /// ChangeAvatar can find a missing animator.
    /// </summary>
    [Serializable]
    public class AnimationConfig
    {
        public Animator animator;
        public string animatorTrigger;
        public ParticleSystem fx;
        public GameObject animatorRoot;
        public GameObject[] gameObjects;
    }

    /// <summary>
    /// Fires the config's trigger on entry; once rotateDuration has passed, it switches on that
    /// config's gameObjects and moves to PlayerPopState.
    /// </summary>
    private class RotateBookState : State<SplashCartoonController>
    {
        private Timer timer;

        public RotateBookState(SplashCartoonController owner, HierarchicalStateMachine hsm)
        : base(owner, hsm)
        {
            timer = new Timer(owner.rotateDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();

            int index = owner.currentIndex;
            string animatorTrigger = owner.configs[index].animatorTrigger;
            // A missing animator or an empty trigger name just skips the trigger; the other states
            // that fire triggers use the same guard.
            if (owner.configs[index].animator != null && !string.IsNullOrEmpty(animatorTrigger))
            {
                owner.configs[index].animator.SetTrigger(animatorTrigger);
            }
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                foreach (var obj in owner.configs[owner.currentIndex].gameObjects)
                {
                    obj.SetActive(true);
                }
                hsm.ChangeState("PlayerPopState", true);
            }
        }
        public override void OnExit()
        {
            // Every exit except ShowBookState's adds one, so the index a state reads equals the
            // number of states that exited before it. In the normal order the six states read
            // entries 0 to 5, so configs needs at least six entries.
            ++owner.currentIndex;
        }
    }

    private class ShowBookState : State<SplashCartoonController>
    {
        private Timer timer;

        public ShowBookState(SplashCartoonController owner, HierarchicalStateMachine hsm)
        : base(owner, hsm)
        {
            timer = new Timer(owner.showBookDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            
            int index = owner.currentIndex;
            string animatorTrigger = owner.configs[index].animatorTrigger;
            if (owner.configs[index].animator != null && !string.IsNullOrEmpty(animatorTrigger))
            {
                owner.configs[index].animator.SetTrigger(animatorTrigger);
            }
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                // This state makes no transition of its own and leaves what follows to the view
                // model's command.
                owner.splashCartoon.ShowBookEndCommand.Execute();
            }
        }
        public override void OnExit()
        {
            // Rewinds the shared index so that a later pass starts again at entry 0.
            owner.currentIndex = 0;
        }
    }

    private class PlayerPopState : State<SplashCartoonController>
    {
        private Timer timer;

        public PlayerPopState(SplashCartoonController owner, HierarchicalStateMachine hsm)
        : base(owner, hsm)
        {
            timer = new Timer(owner.playerPopDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            int index = owner.currentIndex;
            string animatorTrigger = owner.configs[index].animatorTrigger;
            if (owner.configs[index].animator != null && !string.IsNullOrEmpty(animatorTrigger))
            {
                owner.configs[index].animator.SetTrigger(animatorTrigger);
            }
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState("PlayerNormalState", true);
            }
        }
        public override void OnExit()
        {
            ++owner.currentIndex;
        }
    }

    private class PlayerNormalState : State<SplashCartoonController>
    {
        private Timer timer;
        /// <summary>
        /// Set after the first timer end and never cleared, so this instance switches on its
        /// objects and plays its effect only once, even if the state is entered again.
        /// </summary>
        private bool isPlayedFx;

        public PlayerNormalState(SplashCartoonController owner, HierarchicalStateMachine hsm)
        : base(owner, hsm)
        {
            timer = new Timer(owner.playerNormalDuration, false);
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
                if (isPlayedFx)
                {
                    return;
                }
                int index = owner.currentIndex;
                if (owner.configs[index].gameObjects.Length > 0)
                {
                    Array.ForEach(owner.configs[index].gameObjects, obj => { obj.SetActive(true); });
                }
                if (owner.configs[index].fx != null)
                {
                    owner.configs[index].fx.Play();
                }
                isPlayedFx = true;
                hsm.ChangeState("ButtonClickState", true);
            }
        }
        public override void OnExit()
        {
            ++owner.currentIndex;
        }
    }

    private class ButtonClickState : State<SplashCartoonController>
    {
        private Timer timer;

        public ButtonClickState(SplashCartoonController owner, HierarchicalStateMachine hsm)
        : base(owner, hsm)
        {
            timer = new Timer(owner.buttonClickDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
        }

        public override void Update()
        {
            // This check runs before the timer, so a StartGame call moves on whether or not this
            // state's timer has ended.
            if (owner.isStartGame)
            {
                hsm.ChangeState("ClickStartState", true);
            }

            timer.Update();
            if (timer.IsEnd)
            {
                // The start button becomes clickable and the start text appears only after
                // buttonClickDuration; InitHsm disabled the button.
                if (owner.startButton != null)
                {
                    owner.startButton.enabled = true;
                }
                if (owner.startText != null)
                {
                    owner.startText.SetActive(true);
                }
            }
        }
        public override void OnExit()
        {
            ++owner.currentIndex;
        }
    }

    private class ClickStartState : State<SplashCartoonController>
    {
        private Timer timer;

        public ClickStartState(SplashCartoonController owner, HierarchicalStateMachine hsm)
        : base(owner, hsm)
        {
            timer = new Timer(owner.clickStartDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();

            int index = owner.currentIndex;
            string animatorTrigger = owner.configs[index].animatorTrigger;
            if (owner.configs[index].animator != null && !string.IsNullOrEmpty(animatorTrigger))
            {
                owner.configs[index].animator.SetTrigger(animatorTrigger);
            }
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                // Plays the ripple at ripplePosition and, if an audio manager exists, the
                // start-game sound, before the book is shown.
                RippleEffect.Instance.Play(owner.ripplePosition);
                if (GameAudioManager.GetInstance())
                    GameAudioManager.GetInstance().PlaySingleAudio(AudioName.StartGame);
                hsm.ChangeState("ShowBookState", true);
            }
        }
        public override void OnExit()
        {
            ++owner.currentIndex;
        }
    }

    public IntroCartoonController introCartoon;
    public GameObject fxGroup;
    public BookModelMaterial bookRenderContoller;
    public ShadowMaterial shadowMaterial;
    public CustomizationController character;
    public AnimationConfig[] configs;
    public GameObject startText;
    public Button startButton;
    public SplashCartoonViewModel splashCartoon;
    public Vector2 ripplePosition;
    public float rotateDuration;
    public float playerPopDuration;
    public float playerNormalDuration;
    public float clickStartDuration;
    public float buttonClickDuration;
    public float showBookDuration;
    public bool enableDebug;

    private int currentIndex = 0;
    private bool isStartGame = false;
    private bool isInit;
    private bool canUpdate;
    private SplashCartoonViewModel viewModel;
    private HierarchicalStateMachine hsm;

    private static SplashCartoonController instance;
    public static SplashCartoonController Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
        var viewModel = GetComponent<SplashCartoonViewModel>();
        // StartSplash is hooked directly to TaskStarted; OnTaskStarted would instead run
        // introCartoon first and pass StartSplash as its callback.
        viewModel.TaskStarted += StartSplash;
        this.viewModel = viewModel;
    }

    private void OnTaskStarted()
    {
        introCartoon.StartCartoon(StartSplash);
    }

    private void StartSplash()
    {
        InitHsm();
        canUpdate = true;
        viewModel.IsEndSplash = false;
        fxGroup.SetActive(true);
    }

    private void Start()
    {
        // Start clears canUpdate, so StartSplash must run after Start for the machine to keep
        // ticking.
        isInit = false;
        canUpdate = false;
    }

    private void Update()
    {
        if (!isInit)
        {
            // Runs only on the first Update, because DelaySetAudioMute sets isInit before it
            // mutes.
            DelaySetAudioMute();
        }

        if (canUpdate)
        {
            // hsm is non-null here, because canUpdate is only set after InitHsm.
            hsm.Update();
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }

    private void InitHsm()
    {
        // The machine is built once; a repeated StartSplash keeps the existing machine and its
        // current state.
        if (hsm != null)
        {
            return;
        }
        hsm = new HierarchicalStateMachine(enableDebug, gameObject);
        // The state names passed to ChangeState match these class names, and RotateBookState is
        // the starting state.
        var list = new List<IState>
        {
            new RotateBookState(this, hsm),
            new ShowBookState(this, hsm),
            new PlayerPopState(this, hsm),
            new PlayerNormalState(this, hsm),
            new ClickStartState(this, hsm),
            new ButtonClickState(this, hsm)
        };
        hsm.Init(list, "RotateBookState");

        currentIndex = 0;
        isStartGame = false;

        if (startButton != null)
        {
            startButton.enabled = false;
        }
    }
    
    private void DelaySetAudioMute()
    {
        isInit = true;
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().MuteAllAudio();
    }

    public void StartGame()
    {
        // Only raises the flag; ButtonClickState picks it up on its next update.
        isStartGame = true;
    }

    public void ChangeAvatar(int cachedLevelID, string characterAsset)
    {
        character.ChangeAvatar(characterAsset, true);
        // Level IDs below 1 are raised to 1 before the level lookup.
        cachedLevelID = Math.Max(1, cachedLevelID);
        LevelData levelData = GameDataSet.Instance.GetLeveData(cachedLevelID);
        LevelChapterData levelChapterData = GameDataSet.Instance.GetLevelChapterData(levelData.ChapterID);
        
        bookRenderContoller.MaterialName = levelChapterData.MaterialName;

        int chapterIndex = levelChapterData.ChapterID - 1;
        // Shadow names are indexed by chapter minus one and applied only when the list is long
        // enough. With three names, chapter 3 uses index 2 and chapter 4 leaves the shadow
        // material unchanged.
        if (levelChapterData.ChapterID <= shadowMaterial.materialNames.Count)
        {
            string shadowMaterialName = shadowMaterial.materialNames[chapterIndex];
            shadowMaterial.MaterialName = shadowMaterialName;
        }
        
        foreach (AnimationConfig config in configs)
        {
            // The animator test uses Unity's object truth check. An assigned live animator is
            // kept, a destroyed one counts as missing, and a config without a root is skipped;
            // otherwise the first Animator found on or under the root is taken.
            if (config.animator || config.animatorRoot == null)
            {
                continue;
            }
            config.animator = config.animatorRoot.GetComponentInChildren<Animator>();
        }
    }
}
