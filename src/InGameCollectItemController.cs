/*
 * Shows how many card fragments the player has for the current level's card. LoadData finds which
 * card on the level's page this level awards, reads the owned fragment count and the amount
 * needed, and fills the bound name, icon and count properties. Each count change recomputes the
 * progress text and starts a timed animation of CollectProgress from its current value toward
 * count divided by max. Reaching the maximum sets IsCollectDone, which fires CardFxEvent. Clicking
 * the fragment or card icon pauses the level and opens a preview in NewCollectItemViewModel, whose
 * exit callback restores "NormalState".
 */
using UnityEngine;
using Gravity.DOB;
using Gravity.Platform;
using Gravity.DataBinding;

public class InGameCollectItemController : BindableMonoBehaviour
{
    public static readonly string BindName = "InGameCollectItemController";

    public Color grayColor;
    /// <summary>
    /// Read once in Awake to build the timer, so changing it afterwards does not change the
    /// animation length.
    /// </summary>
    public float animationDuration = 1f;

    private Timer timer;

    private bool enableProgressAnimation;
    private float targetProgress;
    private float startProgress;
    private BooleanEvent fxEvent = new BooleanEvent();
    private BooleanEvent cardFxEvent = new BooleanEvent();

    private CardItemData cardData;

    public BooleanEvent CardFxEvent
    {
        get { return cardFxEvent; }
        set { SetProperty(ref cardFxEvent, value); }
    }

    public BooleanEvent FxEvent
    {
        get { return fxEvent; }
        set { SetProperty(ref fxEvent, value); }
    }

    /// <summary>
    /// Lets the first Update fire CardFxEvent again when the count was already complete while Awake
    /// was loading data.
    /// </summary>
    private bool init = false;
    private bool initCollectDoneState = false;

    private bool isCollectDone;
    /// <summary>
    /// The effect fires only on a change to true; going back to false fires nothing.
    /// </summary>
    public bool IsCollectDone
    {
        get { return isCollectDone; }
        set
        {
            if (SetProperty(ref isCollectDone, value))
            {
                if (isCollectDone)
                {
                    CardFxEvent.Invoke(true);
                }
            }
        }
    }

    private string fxColorKey;
    public string FxColorKey
    {
        get { return fxColorKey; }
        set { SetProperty(ref fxColorKey, value); }
    }

    //游戏内
    private bool enableCollectView;
    public bool EnableCollectView
    {
        get { return enableCollectView; }
        set { SetProperty(ref enableCollectView, value); }
    }

    private string itemName;
    public string ItemName
    {
        get { return itemName; }
        set { SetProperty(ref itemName, value); }
    }

    private string itemDesc;
    public string ItemDesc
    {
        get { return itemDesc; }
        set { SetProperty(ref itemDesc, value); }
    }
    
    private string progressDesc;
    /// <summary>
    /// Built from the two counts on each read; for example, 3 of 5 gives "3/5".
    /// </summary>
    public string ProgressDesc
    {
        get
        {
            return string.Format("{0}/{1}", currentCollectCount, maxCollectCount);
        }
    }

    private int currentCollectCount;
    /// <summary>
    /// Values are ignored when no level node is selected, or when the level's best result captured
    /// in Awake was three stars, so a level already finished with three stars never moves the
    /// count. Only an actual change starts the progress update.
    /// </summary>
    public int CurrentCollectCount
    {
        get { return currentCollectCount; }
        set
        {
            LevelNodeInfo nodeInfo = GameStateManager.Instance.SelectedLevelNode;
            if (nodeInfo == null)
                return;

            if (previousState == LevelStarNumber.Three)
                return;

            if (SetProperty(ref currentCollectCount, value))
            {
                OnCollectCountChange();
            }
    }
    }

    private int maxCollectCount;
    public int MaxCollectCount
    {
        get { return maxCollectCount; }
        set
        {
            SetProperty(ref maxCollectCount, value);
        }
    }

    private float collectProgress;
    public float CollectProgress
    {
        get { return collectProgress; }
        set
        {
            SetProperty(ref collectProgress, value);
        }
    }

    private string iconName;
    public string IconName
    {
        get { return iconName; }
        set { SetProperty(ref iconName, value); }
    }

    public ICommand ClickIconCommand { get; private set; }
    public ICommand ClickCardCommand { get; private set; }

    private static InGameCollectItemController instance;

    private LevelStarNumber previousState = LevelStarNumber.None;
    /// <summary>
    /// Awake sets this, and OnDisable clears it, so the next access searches the scene again.
    /// </summary>
    public static InGameCollectItemController Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<InGameCollectItemController>();
            }

            return instance;
        }
    }
    void Awake()
    {
        instance = this;
        ClickIconCommand = new RelayCommand(OnClickIcon, CanClickIcon);
        ClickCardCommand = new RelayCommand(OnClickCardIcon);
        timer = new Timer(animationDuration, false);

        LevelNodeInfo nodeInfo = GameStateManager.Instance.SelectedLevelNode;
        if (nodeInfo != null)
            previousState = nodeInfo.NestLevelStateMsg.BestStarLevel;

        LoadData();

        BindUtility.AddSource(this, BindName);
    }
    void OnDisable()
    {
        instance = null;
    }
    void OnDestroy()
    {
        BindUtility.RemoveSource(this);
    }
    void Update()
    {
        if (!init)
        {
            init = true;
            if (IsCollectDone)
                CardFxEvent.Invoke(true);
        }

        if (!enableProgressAnimation)
            return;

        // Unscaled delta time keeps the animation independent of Time.timeScale.
        timer.Update(Time.unscaledDeltaTime);

        if (timer.IsEnd)
        {
            CollectProgress = targetProgress;
            enableProgressAnimation = false;
        }
        else
        {
            // For example, start 0.4, target 0.6 and normalized time 0.5 give a progress of 0.5.
            CollectProgress = Mathf.Lerp(startProgress, targetProgress, timer.NormalizedTime);
        }
    }

    /// <summary>
    /// Captures the current progress as the animation start, so a change in mid-animation continues
    /// from where the bar stands. The timer is then restarted, and completion is re-evaluated.
    /// </summary>
    private void OnCollectCountChange()
    {
        NotifyPropertyChanged("ProgressDesc");

        startProgress = CollectProgress;
        // For example, 2 of 5 gives 0.4, while 7 of 5 gives 1.4 and is clamped to 1 so the bar
        // never overfills.
        targetProgress = Mathf.Clamp01((float)currentCollectCount / maxCollectCount);
        timer.Reset();
        enableProgressAnimation = true;
        IsCollectDone = currentCollectCount >= maxCollectCount;
    }

    /// <summary>
    /// ItemName and ItemDesc hold keys, which are localized here. The level is paused before the
    /// preview opens, and the preview flag and colour key are set after it is enabled.
    /// </summary>
    private void OnClickIcon()
    {

        LevelStateMachine.Instance.ChangeState("PauseState");

        Localization local = Localization.Instance;
        NewCollectItemViewModel.Instance.EnableCollectItemPreview(IconName,local.Get(ItemName), 0, local.Get(ItemDesc), OnExitPreviewCollectItem);
        NewCollectItemViewModel.Instance.IsPreviewCollect = true;
        NewCollectItemViewModel.Instance.FxColorKey = fxColorKey;
    }

    /// <summary>
    /// The level is paused in both branches. Until every fragment is owned, the dummy card view is
    /// shown instead of the real card preview.
    /// </summary>
    void OnClickCardIcon()
    {
        LevelStateMachine.Instance.ChangeState("PauseState");
        if (CanClickCardIcon())
        {
            Localization local = Localization.Instance;
            NewCollectItemViewModel.Instance.EnableCardItemPreview(cardData.IconName, local.Get(cardData.Name), 0, local.Get(cardData.Description), OnExitPreviewCollectItem);
            NewCollectItemViewModel.Instance.IsPreviewCollect = true;
        }
        else
        {
            NewCollectItemViewModel.Instance.EnableDummyCard = true;
        }
    }

    /// <summary>
    /// Passed with OnClickIcon when the command is built, so it requires at least one fragment.
    /// </summary>
    private bool CanClickIcon()
    {
        return CurrentCollectCount > 0;
    }

    private bool CanClickCardIcon()
    {
        return CurrentCollectCount >= MaxCollectCount;
    }

    void OnExitPreviewCollectItem()
    {
        LevelStateMachine.Instance.ChangeState("NormalState");
    }

    /// <summary>
    /// Outside tutorial mode, the view is hidden for endless and daily levels and for levels with
    /// no card asset name. It walks the page's card list with a slot index and, for each entry
    /// matching the level's card, tests that slot's bit in the page state's CardSlotFlag. A set bit
    /// means the slot is already filled, so the search continues. The first clear bit marks a
    /// first-time card. If every matching slot is set, the last matching card is used and
    /// isFirstGetCard stays false.
    /// </summary>
    public void LoadData()
    {
        if (InGameGameData.Instance.UseExternal)
        {
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel || EndlessLevelDataContainer.Instance.levelType == LevelType.DailyLevel)
            {
                EnableCollectView = false;
                return;
            }

            LevelNodeInfo nodeInfo = GameStateManager.Instance.SelectedLevelNode;
            //先判断卡类型
            string cardType = nodeInfo.NestLevelData.CardAssetName;
            if (string.IsNullOrEmpty(cardType))
            {
                //这一关不用收集卡
                EnableCollectView = false;
                return;
            }

            LevelPageData levelPageData = Gravity.DOB.GameDataSet.Instance.GetLevelPageData(nodeInfo.NestLevelData.PageID);
            LevelPageState pageState = GameStateManager.Instance.SelectedPageItem.NestState;

            CardItemData useCardData = null;
            int slotIndex = 0;
            bool isFirstGetCard = false;
            foreach (var id in levelPageData.CardList)
            {
                CardItemData data = Gravity.DOB.GameDataSet.Instance.GetCardItemData(id);
                if (data.ItemID != cardType)
                {
                    slotIndex++;
                    continue;
                }

                useCardData = data;

                // For example, with the matching card at index 2, a flag of 0b100 has bit 2 set
                // and the search continues, while 0b011 has it clear and this becomes a first-time
                // card.
                if (((int)pageState.CardSlotFlag & (1 << slotIndex)) != 0)
                {
                    slotIndex++;
                    continue;
                }

                isFirstGetCard = true;

                break;
            }

            if (useCardData == null)
            {
                EnableCollectView = false;
                return;
            }
            GamePlayStateController.Instance.isFirstGetCard = isFirstGetCard;
            
            var cardMessage =BagManager.Instance.InventoryMsg.CardItems[useCardData.ItemID];
            int count = cardMessage.Count;

            // The maximum is set before the count, so the initial target progress divides by the
            // new maximum.
            MaxCollectCount = useCardData.UnlockCardInfo.Amount;
            InitCurrentCollectCount(count);

            FragmentItemData fragmentData = GameDataSet.Instance.GetFragmentItemData(useCardData.UnlockCardInfo.ItemID);
            IconName = fragmentData.IconName;

            ItemName = fragmentData.Name;
            ItemDesc = fragmentData.Description;
            FxColorKey = fragmentData.FxColorKey;
            EnableCollectView = true;

            cardData = useCardData;

            initCollectDoneState = IsCollectDone;

        }
        else
        {
            // Tutorial mode uses fixed sample values, so the bar animates to 10 of 20, which is
            // 0.5.
            EnableCollectView = true;
            MaxCollectCount = 20;
            InitCurrentCollectCount(10);
            IconName = "icon_xuehua";
            ItemName = "Test Data";
        }
    }

    /// <summary>
    /// Writes the field directly, bypassing the setter's no-node and three-star guards, so the
    /// initial count is always shown. It then notifies the change and starts the progress
    /// animation.
    /// </summary>
    void InitCurrentCollectCount(int count)
    {
        currentCollectCount = count;

        NotifyPropertyChanged("CurrentCollectCount");
        OnCollectCountChange();
    }
}
