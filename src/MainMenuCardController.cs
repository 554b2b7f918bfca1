/*
 * Drives the main menu's row of card slots for the current level page. Each slot shows one card
 * from the page's card list with its bag progress, and slots whose bit is set in the page's
 * CardSlotFlag get their targets enabled. OnPageChanged is the entry point. Its first call runs
 * InitCardInfo, which may fly a newly got card into its slot and step a state machine through
 * fly-in, centre-out energy effects, a light trail and the unlock visuals. A tutorial bit mask is
 * read from and written back to the server through ClientService events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Gravity.DataBinding;
using Gravity.DOB;

public class MainMenuCardController : MonoBehaviour
{
    /// <summary>
    /// Views for one card slot; cardPosition is the CardSlotItem bit that marks this slot in a
    /// page's CardSlotFlag.
    /// </summary>
    [Serializable]
    public class CardViewConfig
    {
        public CardSlotItem cardPosition;
        public Image cardIcon;
        public Image collectIcon;
        public Image progress;
        public Text collectNumber;
        public RectTransform flyTarget;
        public ParticleSystem fullFx;
        public GameObject[] targets;
        public GameObject bg;
        public GameObject collecting;

        /// <summary>
        /// Switches every object in targets on or off together; UpdateCardInfo turns them on only
        /// for flagged slots.
        /// </summary>
        public void SetEnableTargets(bool flag)
        {
            foreach (var target in targets)
            {
                target.SetActive(flag);
            }
        }
    }

    /// <summary>
    /// Slot i shows CardList[i], and EnergyFullState indexes this array by card position, so its
    /// order must match the card list order.
    /// </summary>
    public CardViewConfig[] configs;
    public Canvas canvas;
    public string iconNameConverter;
    public string collectIconConverter;
    public float cardFlyInDuration;
    public GameObject lightRoot;
    public GameObject inputMask;
    public PathedTrailGuider[] lightControllers;
    public GameObject[] lockFlagViews;
    public GameObject[] unlockedFlag;
    public ParticleSystem unlockFx;
    public GameObject tutorialHand;

    public bool enableDebug;
    /// <summary>
    /// Lets one OnEnable skip the reset of slot visuals; it is cleared as it is used.
    /// </summary>
    internal bool ignoreDiableIcons;
    /// <summary>
    /// Tutorial bit mask mirrored from the server; the bit at Operation.CompleteStory is set once
    /// the story tutorial hand is dismissed.
    /// </summary>
    uint tutorialState;

    /// <summary>
    /// Scale a flying card starts at; CardFlyInState lerps it back to one.
    /// </summary>
    public Vector3 targetScale = new Vector3(2.3f, 2.3f, 1);
    public float lightMoveDuration = 2.6f;
    public float cardFxPlaySpan = 0.15f;

    /// <summary>
    /// Fly path endpoints: the start comes from SceneChangeController, the target is the slot's
    /// flyTarget read after a forced layout rebuild.
    /// </summary>
    Vector3 targetPosition;
    Vector3 targetSizeDelta;
    Vector3 startPosition;
    Vector3 startSizeDelta;

    CardViewConfig currentFlyConfig;

    bool init;
    /// <summary>
    /// True while a card brought back by the scene transition is being shown. It keeps
    /// CheckUnlockFxPlay from starting the unlock effect and is cleared when LightMoveState exits.
    /// </summary>
    bool newCardGot;

    HierarchicalStateMachine hsm;

    LevelPageModel currentPage;

    static MainMenuCardController instance;
    public static MainMenuCardController Instance { get { return instance; } }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The state machine must exist before Update ticks it. tutorialState stays 0 until the server
    /// reply arrives, so a page change before then can show the tutorial hand.
    /// </summary>
    void Start()
    {
        InitHsm();
        ClientService.Instance.ReplyGetTriggerTutorialStateEvent += Instance_ReplyGetTutorialFlagEvent;
        ClientService.Instance.ReplySetTriggerTutorialStateEvent += Instance_ReplySetTutorialFlagEvent;
        ClientService.Instance.ServerService.GetTriggerTutorialState();
    }

    /// <summary>
    /// Each re-enable hides every slot's targets and collecting marker, unless ignoreDiableIcons
    /// was set just before.
    /// </summary>
    void OnEnable()
    {
        if (ignoreDiableIcons)
        {
            ignoreDiableIcons = false;
            return;
        }
        foreach (var config in configs)
        {
            config.SetEnableTargets(false);
            config.collecting.SetActive(false);
        }
    }

    void OnDestroy()
    {
        instance = null;
        ClientService.Instance.ReplyGetTriggerTutorialStateEvent -= Instance_ReplyGetTutorialFlagEvent;
        ClientService.Instance.ReplySetTriggerTutorialStateEvent -= Instance_ReplySetTutorialFlagEvent;
    }

    void Update()
    {
        hsm.Update();
    }

    /// <summary>
    /// A failed set keeps the local mask, which OnClickStoryButton has already changed before
    /// asking.
    /// </summary>
    void Instance_ReplySetTutorialFlagEvent(TutorialResult result, uint flag)
    {
        if (result == TutorialResult.Success)
        {
            tutorialState = flag;
        }
    }

    void Instance_ReplyGetTutorialFlagEvent(uint flag)
    {
        tutorialState = flag;
    }

    /// <summary>
    /// Runs once, whichever of Start or InitCardInfo calls first. States are registered under their
    /// type names, which every ChangeState call uses, and the machine starts in IdleState.
    /// </summary>
    void InitHsm()
    {
        if (hsm != null)
            return;

        hsm = new HierarchicalStateMachine(enableDebug, gameObject);
        List<IState> stateList = new List<IState>();
        stateList.Add(new IdleState(this, hsm));
        stateList.Add(new CardFlyInState(this, hsm));
        stateList.Add(new EnergyFullState(this, hsm));
        stateList.Add(new UnlockStoryState(this, hsm));
        stateList.Add(new NormalState(this, hsm));
        stateList.Add(new LightMoveState(this, hsm));
        hsm.Init(stateList, typeof(IdleState).Name);
    }

    Sprite GetIcon(string iconName)
    {
        IValueConverter converter = ValueConverterProvider.Instance.GetValueConverter(iconNameConverter);
        return converter.Convert(iconName, typeof(Sprite)) as Sprite;
    }

    Sprite GetCollectIcon(string iconName)
    {
        IValueConverter converter = ValueConverterProvider.Instance.GetValueConverter(collectIconConverter);
        return converter.Convert(iconName, typeof(Sprite)) as Sprite;
    }

    // 更新卡牌icon和进度条，激活和未激活的信息
    CardViewConfig UpdateCardInfo()
    {
        LevelPageState pageState = currentPage.NestState;
        BagManager bagManager = BagManager.Instance;
        int cardIndex = 0;
        CardViewConfig targetConfig = null;

        foreach (var config in configs)
        {
            // Stops every slot's full effect first, so none carries over from an earlier page or
            // run.
            ParticleSystemPlayHelper.PlayFx(config.fullFx, false);
            if (cardIndex >= currentPage.CardList.Count)
            {
                config.SetEnableTargets(false);
                config.bg.SetActive(false);
                config.collecting.SetActive(false);
                continue;
            }

            if (!config.bg.activeSelf)
                config.bg.SetActive(true);

            string cardID = currentPage.CardList[cardIndex];
            CardItemData cardData = GameDataSet.Instance.GetCardItemData(cardID);
            CardItemModel cardModel = null;
            // With no card data, the slot keeps whatever icon, number and progress it showed
            // before.
            if (cardData != null)
            {
                config.cardIcon.sprite = GetIcon(cardData.IconName);

                if (bagManager.AllCardItemDic.TryGetValue(cardID, out cardModel))
                {
                    config.collectNumber.text = cardModel.ProgressDesc;
                    config.collectIcon.sprite = GetCollectIcon(cardModel.CollectIconName);
                    config.progress.fillAmount = cardModel.Progress;
                    if (cardModel.CurrentCollectItemCount > 0)
                    {
                        config.collecting.SetActive(true);
                    }
                    else
                    {
                        config.collecting.SetActive(false);
                    }
                }
            }

            cardIndex++;
            if (pageState == null || (pageState.CardSlotFlag & config.cardPosition) == 0)
            {
                config.SetEnableTargets(false);
            }
            else
            {
                config.SetEnableTargets(true);
                config.collecting.SetActive(false);
                targetConfig = config;
            }
        }
        CheckUnlockFxPlay();
        return targetConfig;
    }

    /// <summary>
    /// Colours the unlock effect with the chapter's colour and plays it when some slot bit is set,
    /// the flag differs from PlayFlag and no new card is being shown; otherwise it stops the
    /// effect. With no current page it stops the effect; with no colour config for the chapter it
    /// leaves the effect untouched.
    /// </summary>
    public void CheckUnlockFxPlay()
    {
        if (currentPage == null)
        {
            ParticleSystemPlayHelper.PlayFx(unlockFx, false);
            return;
        }

        LevelPageState pageState = currentPage.NestState;
        LevelChapterModel chapterModel = GameStateManager.Instance.LevelChapterDic[currentPage.NestLevelPageData.ChapterID];
        FxColorManager.ColorConfig color = FxColorManager.Instance.GetConfig(chapterModel.FxColorKey);
        if (color != null)
        {
            var ps = unlockFx.GetComponentsInChildren<ParticleSystem>();
            foreach (var p in ps)
            {
                p.startColor = color.colorA;
            }
            if (pageState.CardSlotFlag != (CardSlotItem)0 && pageState.CardSlotFlag != pageState.PlayFlag && !newCardGot)
            {
                ParticleSystemPlayHelper.PlayFx(unlockFx, true);
            }
            else
            {
                ParticleSystemPlayHelper.PlayFx(unlockFx, false);
            }
        }
    }

    /// <summary>
    /// First-page setup. DoCardFlyOut gives the start position and size in this canvas's camera
    /// plane and reports whether a card came back to fly in. If no slot is flagged, it returns
    /// before the lock views and tutorial hand are set.
    /// </summary>
    void InitCardInfo(LevelPageModel page)
    {
        InitHsm();
        currentPage = page;

        SceneChangeController controller = SceneChangeController.Instance;

        newCardGot = controller.DoCardFlyOut(out startPosition, out startSizeDelta, canvas.worldCamera, canvas.planeDistance);

        currentFlyConfig = UpdateCardInfo();
        if (currentFlyConfig == null) return;

        LevelPageState pageState = currentPage.NestState;

        if (controller && newCardGot)
        {
            // Layout is rebuilt so flyTarget's position is final before it is read as the
            // destination.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
            var zDepth = currentFlyConfig.flyTarget.position.z;
            // The start takes the target's depth so the lerp stays in one plane.
            startPosition.z = zDepth;
            targetPosition = currentFlyConfig.flyTarget.position;
            targetSizeDelta = currentFlyConfig.flyTarget.sizeDelta;

            // The card is moved to the start and enlarged before CardFlyInState begins, so its
            // first frame is already in place.
            currentFlyConfig.flyTarget.position = startPosition;
            currentFlyConfig.flyTarget.localScale = targetScale;

            hsm.ChangeState(typeof(CardFlyInState).Name);
            // With one flagged slot, the lock views and tutorial hand are left to LightMoveState
            // at the end of the animation; with two or more they are set now.
            int count = TotalOne((int)pageState.CardSlotFlag);
            if (count <= 1)
                return;

        }
        else
        {
            hsm.ChangeState(typeof(NormalState).Name);
        }

        // Any flagged slot marks the page unlocked: lock views hide and unlocked views show.
        bool flag = pageState.CardSlotFlag != 0 && pageState.CardSlotFlag >= (CardSlotItem)1;

        foreach (var g in lockFlagViews)
        {
            g.SetActive(!flag);
        }
        foreach (var g in unlockedFlag)
        {
            g.SetActive(flag);
        }

        // The hand shows only on an unlocked page whose CompleteStory tutorial bit is still clear.
        if (flag && (tutorialState & (1 << (int)Operation.CompleteStory)) == 0)
        {
            tutorialHand.SetActive(true);
        }
        else
        {
            tutorialHand.SetActive(false);
        }
    }

    /// <summary>
    /// Counts set bits by clearing the lowest one each pass: 6 (110) becomes 4 (100), then 0,
    /// giving 2.
    /// </summary>
    int TotalOne(int number)
    {
        int result = 0;
        while (number != 0)
        {
            number = (number & (number - 1));
            ++result;
        }
        return result;
    }

    /// <summary>
    /// OnClickStoryButton runs first: it stops the unlock effect and, if the tutorial hand is
    /// showing, records the tutorial as done before the new page is drawn. Later pages refresh
    /// slots and lock views directly, with no fly-in and no state change.
    /// </summary>
    public void OnPageChanged(LevelPageModel page)
    { 
        OnClickStoryButton();
        if (!init)
        {
            InitCardInfo(page);
            init = true;
            return;
        }

        currentPage = page;
        UpdateCardInfo();

        LevelPageState pageState = currentPage.NestState;

        bool flag = pageState.CardSlotFlag != 0 && pageState.CardSlotFlag >= (CardSlotItem)1;

        foreach (var g in lockFlagViews)
        {
            g.SetActive(!flag);
        }
        foreach (var g in unlockedFlag)
        {
            g.SetActive(flag);
        }

        if (flag && (tutorialState & (1 << (int)Operation.CompleteStory)) == 0)
        {
            tutorialHand.SetActive(true);
        }
        else
        {
            tutorialHand.SetActive(false);
        }
    }

    /// <summary>
    /// Only while the hand is showing does it set the CompleteStory bit locally and send the whole
    /// mask to the server, so repeated calls send nothing more.
    /// </summary>
    public void OnClickStoryButton()
    {
        ParticleSystemPlayHelper.PlayFx(unlockFx, false);
        if (tutorialHand.activeSelf)
        {
            tutorialState |= (1 << (int)Operation.CompleteStory);
            ClientService.Instance.ServerService.SetTriggerTutorialState(tutorialState);
            tutorialHand.SetActive(false);
        }
    }

    #region Hsm state

    /// <summary>
    /// Resting state; entering it releases the input mask raised during the fly-in.
    /// </summary>
    class IdleState : State<MainMenuCardController>
    {
        public IdleState(MainMenuCardController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
        }

        public override void OnEnter()
        {
            owner.inputMask.SetActive(false);
        }
    }

    /// <summary>
    /// Entered when no card flies in. It plays the unlock effect under the same slot and PlayFlag
    /// test as CheckUnlockFxPlay, but without the colour setup or the newCardGot check.
    /// </summary>
    class NormalState : State<MainMenuCardController>
    {
        public NormalState(MainMenuCardController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
        }

        public override void OnEnter()
        {
            LevelPageState pageState = owner.currentPage.NestState;

            if (pageState.CardSlotFlag != 0 && pageState.CardSlotFlag != pageState.PlayFlag)
            {
                ParticleSystemPlayHelper.PlayFx(owner.unlockFx, true);
            }
        }
    }

    /// <summary>
    /// Moves the card from the scene-transition start to its slot over cardFlyInDuration, while the
    /// input mask blocks clicks.
    /// </summary>
    class CardFlyInState : State<MainMenuCardController>
    {
        Timer timer;
        int sortingOrder;
        Canvas canvas;

        public CardFlyInState(MainMenuCardController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {

            // The duration is read when InitHsm builds the states; later changes to
            // cardFlyInDuration do not reach this timer.
            timer = new Timer(owner.cardFlyInDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            owner.inputMask.SetActive(true);
            // A temporary Canvas with overrideSorting and order 1 draws the flying card above its
            // siblings; OnExit destroys it.
            canvas = owner.currentFlyConfig.flyTarget.gameObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 1;
        }

        public override void Update()
        {
            timer.Update();
            var config = owner.currentFlyConfig;

            // With slot bits set it moves on to EnergyFullState; with none it stays in this state.
            // The position and scale below are still written on the frame that changes state.
            if (timer.IsEnd)
            {
                LevelPageState pageState = owner.currentPage.NestState;
                if (pageState.CardSlotFlag != 0)
                {
                    hsm.ChangeState(typeof(EnergyFullState).Name);
                }
            }

            var t = timer.NormalizedTime;
            config.flyTarget.position = Vector3.Lerp(owner.startPosition, owner.targetPosition, t);
            config.flyTarget.localScale = Vector2.Lerp(owner.targetScale, Vector3.one, t);
        }

        public override void OnExit()
        {
            if (GameAudioManager.GetInstance())
            {
                GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CollectCard);
            }

            Destroy(canvas);
        }
    }

    /// <summary>
    /// Runs the light trails in the chapter's colour for lightMoveDuration. It then plays the
    /// unlock sound, switches the lock views, shows the tutorial hand if its bit is clear, colours
    /// and plays the unlock effect, and returns to IdleState.
    /// </summary>
    class LightMoveState : State<MainMenuCardController>
    {
        Timer timer;

        public LightMoveState(MainMenuCardController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            timer = new Timer(owner.lightMoveDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            LevelChapterModel chapterModel = GameStateManager.Instance.LevelChapterDic[owner.currentPage.NestLevelPageData.ChapterID];
            owner.lightRoot.SetActive(true);

            foreach (var controller in owner.lightControllers)
            {
                controller.Move(chapterModel.FxColorKey);
            }
        }

        public override void Update()
        {
            timer.Update();

            if (timer.IsEnd)
            {
                LevelPageState pageState = owner.currentPage.NestState;

                if (GameAudioManager.GetInstance())
                {
                    GameAudioManager.GetInstance().PlaySingleAudio(AudioName.UnlockStory);
                }

                bool flag = pageState.CardSlotFlag != 0 && pageState.CardSlotFlag >= 0;

                foreach (var g in owner.lockFlagViews)
                {
                    g.SetActive(!flag);
                }
                foreach (var g in owner.unlockedFlag)
                {
                    g.SetActive(flag);
                }
                // This state only turns the hand on; it never hides it.
                if ((owner.tutorialState & (1 << (int)Operation.CompleteStory)) == 0)
                {
                    owner.tutorialHand.SetActive(true);
                }
                LevelChapterModel chapterModel = GameStateManager.Instance.LevelChapterDic[owner.currentPage.NestLevelPageData.ChapterID];
                FxColorManager.ColorConfig color = FxColorManager.Instance.GetConfig(chapterModel.FxColorKey);
                // Without a colour config the effect keeps its current colour.
                if (color != null)
                {
                    ParticleSystem[] ps = owner.unlockFx.GetComponentsInChildren<ParticleSystem>();
                    foreach (var p in ps)
                    {
                        p.startColor = color.colorA;
                    }
                }
                ParticleSystemPlayHelper.PlayFx(owner.unlockFx, true);
                hsm.ChangeState(typeof(IdleState).Name);
            }
        }

        /// <summary>
        /// Clearing newCardGot lets later CheckUnlockFxPlay calls start the unlock effect again.
        /// </summary>
        public override void OnExit()
        {
            owner.newCardGot = false;
        }
    }

    /// <summary>
    /// Plays slot full effects outward from the middle of the card list, one step per
    /// cardFxPlaySpan, then moves to LightMoveState.
    /// </summary>
    class EnergyFullState : State<MainMenuCardController>
    {
        Timer timer;
        MainMenuCardController.CardViewConfig currentConfig;
        /// <summary>
        /// currentIndex counts steps out from centerIndex; isEven selects whether the middle is a
        /// pair of slots or a single one.
        /// </summary>
        int currentIndex;
        int centerIndex;
        bool isEven;
        public EnergyFullState(MainMenuCardController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            timer = new Timer(owner.cardFxPlaySpan, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            currentIndex = 0;
            // If the chapter has no colour config, OnEnter returns here before any effect starts.
            foreach (var c in owner.configs)
            {
                LevelChapterModel chapterModel = GameStateManager.Instance.LevelChapterDic[owner.currentPage.NestLevelPageData.ChapterID];
                FxColorManager.ColorConfig color = FxColorManager.Instance.GetConfig(chapterModel.FxColorKey);
                if (color == null)
                {
                    return;
                }
                ParticleSystem[] ps = c.fullFx.GetComponentsInChildren<ParticleSystem>();
                foreach (var p in ps)
                {
                    p.startColor = color.colorA;
                }
            }
        
            // With 4 cards, centerIndex 2 plays slots 2 and 1. On the odd branch with 3 cards,
            // centerIndex 1 plays slot 1 alone. An empty card list returns with nothing played.
            if (owner.currentPage.CardList.Count % 2 == 0)
            {
                centerIndex = owner.currentPage.CardList.Count / 2;
                if (centerIndex == 0)
                {
                    return;
                }
                currentConfig = owner.configs[centerIndex];
                ParticleSystemPlayHelper.PlayFx(currentConfig.fullFx, true);
                currentConfig = owner.configs[centerIndex - 1];
                ParticleSystemPlayHelper.PlayFx(currentConfig.fullFx, true);
                isEven = true;
            }
            else
            {
                centerIndex = owner.currentPage.CardList.Count / 2;
                currentConfig = owner.configs[centerIndex];
                ParticleSystemPlayHelper.PlayFx(currentConfig.fullFx, true);
            }
        }

        public override void Update()
        {
            timer.Update();

            if (timer.IsEnd)
            {
                // With 4 cards, step 1 plays slots 3 and 0, and step 2 reaches 2+2 >= 4 and
                // leaves. On the odd branch with 3 cards, step 1 plays slots 2 and 0, and step 2
                // leaves.
                currentIndex++;
                if (centerIndex + currentIndex >= owner.currentPage.CardList.Count)
                {
                    hsm.ChangeState(typeof(LightMoveState).Name);
                    return;
                }

                timer.Reset();
                if (isEven)
                {
                    currentConfig = owner.configs[currentIndex + centerIndex];
                    ParticleSystemPlayHelper.PlayFx(currentConfig.fullFx, true);
                    currentConfig = owner.configs[centerIndex - currentIndex - 1];
                    ParticleSystemPlayHelper.PlayFx(currentConfig.fullFx, true);
                }
                else
                {
                    currentConfig = owner.configs[currentIndex + centerIndex];
                    ParticleSystemPlayHelper.PlayFx(currentConfig.fullFx, true);
                    currentConfig = owner.configs[centerIndex - currentIndex];
                    ParticleSystemPlayHelper.PlayFx(currentConfig.fullFx, true);
                }
            }
        }
    }

    /// <summary>
    /// Registered in InitHsm with only the base State behaviour; no ChangeState in this class names
    /// it.
    /// </summary>
    class UnlockStoryState : State<MainMenuCardController>
    {
        public UnlockStoryState(MainMenuCardController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
        }
    }
    #endregion
}
