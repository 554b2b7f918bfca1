/*
 * Drives a data-bound reward panel that shows an item's icon, localized name, description and
 * amount. Each Enable method fills the bound properties, picks an ItemMode and turns on
 * EnableCollectView, which also re-arms exiting. ExitPanelCommand starts an exit by firing
 * ExitEvent with true. After delayTime seconds of unscaled time, Update fires ExitEvent with
 * false, hides the view and returns the level state machine to NormalState for the paused modes.
 * It then clears the mode flags and runs the stored ExitAction once. Awake records the single
 * instance and OnDisable clears it.
 */
using UnityEngine;
using Gravity.DataBinding;

/// <summary>
/// 所有的颗粒度包括 关卡内颗粒度拾取 关卡出场颗粒度 组件连击后展示的颗粒度
/// 关卡中只有两种新颗粒度 拾取  装饰后出场直接添加该颗粒度
/// 拾取颗粒度 (关卡内) 会弹出  
/// 颗粒度 (以前的语义)标签 (值需要激活颗粒度)   实际是外观 标签归属 语义更改
/// 功能 标签 (值不需要激活) 实际行功能设置    
/// 碎片激活和信物激活也是出颗粒的时候弹界面
/// arg ItemType.Collect（颗粒度道具之前的模式） ItemType.Card / ItemType.Normal
/// </summary>
public class NewCollectItemViewModel : BindableMonoBehaviour
{
    /// <summary>
    /// Start registers this object as a binding source under this name, and OnDestroy removes it.
    /// </summary>
    private static readonly string BindName = "NewCollectItemViewModel";
    /// <summary>
    /// Runs once after the exit delay ends. Each Enable overload that takes a callback overwrites
    /// it, and turning EnableDummyCard on clears it.
    /// </summary>
    private System.Action ExitAction = null;
    /// <summary>
    /// Collect is set by EnableNewCollectItemView and EnableCollectItemPreview, and Card by the
    /// card previews. GotCard comes from EnableGotScrollCardItem, Tutorial from
    /// EnableTutorialItemPreview, Character from EnableNewCharacterItem, and Normal from
    /// EnableNewBoughtItem.
    /// </summary>
    public enum ItemType
    {
        Normal = 0,// 小颗粒
        Collect = 1, // 新装饰皮肤颗粒
        Card = 2, // 新 卡牌
        Tutorial = 3,
        Character = 4, //人物
        GotCard = 5, //拾取卡片弹出界面
    }

    /// <summary>
    /// One-shot guard: set once EnableNewCollectItemView has shown a panel and never cleared here,
    /// so that method shows at most once per instance.
    /// </summary>
    private bool enableCache;

    /// <summary>
    /// Seconds of unscaled time between the start of an exit and the panel actually closing.
    /// </summary>
    public float delayTime = 0.5f;

    private Timer timer;

    /// <summary>
    /// True while the exit countdown runs; when false, Update returns at once.
    /// </summary>
    private bool enableDelay = false;

    private BooleanEvent fxEvent = new BooleanEvent();

    private BooleanEvent exitEvent = new BooleanEvent();

    /// <summary>
    /// Set when ExitPanel starts an exit, so repeated exit commands are ignored. It is reset when
    /// EnableCollectView or EnableDummyCard is turned on again.
    /// </summary>
    private bool exit = false;


    private bool enableCollectView;
    /// <summary>
    /// 是否激活颗粒度界面
    /// </summary>
    public bool EnableCollectView
    {
        get { return enableCollectView; }
        set
        {
            // Acts only when SetProperty reports true. Showing the view clears exit so the next
            // ExitPanel call is accepted.
            if (SetProperty(ref enableCollectView, value, "EnableCollectView"))
            {
                if (enableCollectView)
                {
                    exit = false;
                }
            }
        }
    }

    private string iconName;
    /// <summary>
    /// 图片
    /// </summary>
    public string IconName
    {
        get { return iconName; }
        set { SetProperty(ref iconName, value, "IconName"); }
    }

    private string itemName;
    /// <summary>
    /// 颗粒度名
    /// </summary>
    public string ItemName
    {
        get { return itemName; }
        set { SetProperty(ref itemName, value, "ItemName"); }
    }

    private ItemType itemMode;
    /// <summary>
    /// 新道具类型 
    /// </summary>
    public ItemType ItemMode
    {
        get { return itemMode; }
        set { SetProperty(ref itemMode, value, "ItemMode"); }
    }

    private string description;
    /// <summary>
    /// 颗粒度描述
    /// </summary>
    public string Description
    {
        get { return description; }
        set { SetProperty(ref description, value, "Description"); }
    }

    private string amount;
    /// <summary>
    /// 得到颗粒度数
    /// </summary>
    public string Amount
    {
        get { return amount; }
        set { SetProperty(ref amount, value, "Amount"); }
    }

    private bool enableAmount;
    /// <summary>
    /// 激活颗粒度数量效果
    /// </summary>
    public bool EnableAmount
    {
        get { return enableAmount; }
        set { SetProperty(ref enableAmount, value, "EnableAmount"); }
    }

    private string fxColorKey;
    /// <summary>
    /// 颜色字典的Key
    /// </summary>
    public string FxColorKey
    {
        get { return fxColorKey; }
        set { SetProperty(ref fxColorKey, value, "FxColorKey"); }
    }

    private bool disableTitle;
    /// <summary>
    /// 关闭标题
    /// </summary>
    public bool DisableTitle
    {
        get { return disableTitle; }
        set { SetProperty(ref disableTitle, value, "DisableTitle"); }
    }

    private bool isCollectIcon;
    /// <summary>
    /// 标记为颗粒度图标，拾取的时候需要适配
    /// </summary>
    public bool IsCollectIcon
    {
        get { return isCollectIcon; }
        set { SetProperty(ref isCollectIcon, value, "IsCollectIcon"); }
    }

    private bool isTutorialMode;
    /// <summary>
    /// 教导模式
    /// </summary>
    public bool IsTutorialMode
    {
        get { return isTutorialMode; }
        set { SetProperty(ref isTutorialMode, value, "IsTutorialMode"); }
    }

    private bool isPreviewCollect;
    /// <summary>
    /// 训练场
    /// </summary>
    public bool IsPreviewCollect
    {
        get { return isPreviewCollect; }
        set { SetProperty(ref isPreviewCollect, value, "IsPreviewCollect"); }
    }

    private bool enableDummyCard;
    /// <summary>
    /// 虚拟卡牌
    /// </summary>
    public bool EnableDummyCard
    {
        get { return enableDummyCard; }
        set
        {
            // Writes are ignored during the exit countdown, while the collect view is shown, or
            // while IsPreviewCollect is set.
            if (enableDelay || enableCollectView || isPreviewCollect)
                return;
            if (!SetProperty(ref enableDummyCard, value, "EnableDummyCard"))
                return;
            if (enableDummyCard)
            {
                // Turning the dummy card on discards any stored exit callback and re-arms exiting.
                ExitAction = null;
                exit = false;
            }
                
        }
    }

    private bool enableContentScroll;
    /// <summary>
    /// 激活可以拉滚动条
    /// </summary>
    public bool EnableContentScroll
    {
        get
        { return enableContentScroll; }

        set
        {
            SetProperty(ref enableContentScroll, value, "EnableContentScroll");
        }
    }

    public BooleanEvent FxEvent
    {
        get
        {
            return fxEvent;
        }

        set
        {
            SetProperty(ref fxEvent, value, "FxEvent");
        }
    }

    /// <summary>
    /// 退出选择事件
    /// true 结束消息 false operation消息
    /// </summary>
    public BooleanEvent ExitEvent
    {
        set
        {
            SetProperty(ref exitEvent, value, "ExitEvent");
        }
        get
        {
            return exitEvent;
        }
    }

    /// <summary>
    /// 退出面板回调
    /// </summary>
    public ICommand ExitPanelCommand
    {
        get;
        set;
    }

    private static NewCollectItemViewModel instance;

    public static NewCollectItemViewModel Instance
    {
        get
        {
            // Awake normally sets the instance; this lookup covers access after OnDisable cleared
            // it or before Awake ran.
            if (!instance)
            {
                instance = GameObject.FindObjectOfType<NewCollectItemViewModel>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }
    // Use this for initialization
    void Start()
    {
        ExitPanelCommand = new RelayCommand(ExitPanel);
        // The timer is only created here, so ExitPanel depends on Start having run.
        timer = new Timer(delayTime, false);
        BindUtility.AddSource(this, BindName);
    }

    // Update is called once per frame
    void Update()
    {
        if (!enableDelay)
            return;
        // Uses unscaled delta so that Time.timeScale does not slow or stop the countdown.
        timer.Update(Time.unscaledDeltaTime);
        if (timer.IsEnd)
        {
            enableDelay = false;
            // False marks the end of the exit, following the true that ExitPanel sent at its
            // start.
            ExitEvent.Invoke(false);
            EnableCollectView = false;
            // These flags are read before they are cleared below. EnableNewCollectItemView and
            // EnableTutorialItemPreview switch to PauseState and set IsCollectIcon or
            // IsTutorialMode, so this resumes play for them.
            if (IsCollectIcon || IsTutorialMode || EnableDummyCard)
            {
                LevelStateMachine.Instance.ChangeState("NormalState");
            }
            // The EnableDummyCard setter rejects writes during the countdown or while the view is
            // shown, which is why enableDelay and EnableCollectView are reset above first.
            EnableDummyCard = false;
            IsTutorialMode = false;
            IsPreviewCollect = false;
            EnableContentScroll = false;
            // The callback is taken and cleared before it runs. A callback that opens another
            // panel with its own exit action therefore keeps that new action.
            System.Action action = ExitAction;
            ExitAction = null;
            if(action != null)
                action();
        }
    }

    void OnDestroy()
    {
        BindUtility.RemoveSource(this);
    }

    void OnDisable()
    {
        instance = null;
    }

    /// <summary>
    /// 退出面板
    /// </summary>
    void ExitPanel()
    {
        // Exit already started; the panel is closing or closed.
        if (exit)
            return;
        if (enableDelay)//等待倒计时结束
        {
            return;
        }
        // Signals the start of the exit, restarts the countdown and hides the amount right away.
        ExitEvent.Invoke(true);
        timer.Reset();
        enableDelay = true;
        EnableAmount = false;
        exit = true;
    }

    /// <summary>
    /// 激活新颗粒度界面 外观界面点击显示
    /// </summary>
    public void EnableNewCollectItemView()
    {
        if (enableCache)
            return;
        Gravity.DOB.FragmentItemData val = null;

        // The panel only appears when UseExternal is set. The item is the fragment that unlocks
        // the current level's card, and nothing shows if the player already owns it.
        if (InGameGameData.Instance.UseExternal)
        {
            var cardAssetName = GameStateManager.Instance.SelectedLevelNode.NestLevelData.CardAssetName;
            Gravity.DOB.CardItemData card = Gravity.DOB.GameDataSet.Instance.GetCardItemData(cardAssetName);
            val = Gravity.DOB.GameDataSet.Instance.GetFragmentItemData(card.UnlockCardInfo.ItemID);
            FragmentItemInfo id = BagManager.Instance.FragmentDic[card.UnlockCardInfo.ItemID];
            if (id.IsOwnItem)
                return;
        }
        else//从背包来的
        {
            // Items coming from the bag get no panel here.
            return;
        }

        if (val == null)
            return;
        ItemMode = ItemType.Collect; // 颗粒度道具
        EnableCollectView = true;
        DisableTitle = false;
        IsCollectIcon = true;
        IconName = val.IconName;
        ItemName = Localization.Instance.Get(val.Name);
        Description = Localization.Instance.Get(val.Description);
        FxColorKey = val.FxColorKey;
        // Firing FxEvent with true lets bound listeners play the item effect.
        FxEvent.Invoke(true);
        enableCache = true;

        // Plays the sound only if an audio manager exists, ignoring pause.
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlayAudioIgnorePause(AudioName.CollectCard);
        // Pauses the level; on exit, Update switches back to NormalState because IsCollectIcon is
        // set.
        LevelStateMachine.Instance.ChangeState("PauseState");

    }
    /// <summary>
    /// 激活新道具界面 商店（碎片）
    /// 情侣界面 （信物） 经验卡 令牌 添加 暴击率卡 - 不需要点击时停的状态
    /// </summary>
    public void EnableNewBoughtItem(string iconName, string itemName, int amount)
    {
        EnableCollectView = true;
        ItemMode = ItemType.Normal;
        DisableTitle = false;
        IsCollectIcon = false;
        IconName = iconName;

        // The localized name may contain a {0} placeholder filled with the amount; for example,
        // "{0} Gems" with amount 5 becomes "5 Gems".
        string key = Localization.Instance.Get(itemName);
        if (key.Contains("{0}"))
        {
            ItemName = string.Format(key, amount);
        }
        else
        {
            ItemName = key;
        }
        // An amount of 0 or less leaves EnableAmount as it was; ExitPanel is what turns it off.
        if (amount > 0)
        {
            EnableAmount = true;
            Amount = "+" + amount.ToString();
        }
    }

    public void EnableNewBoughtItem(string iconName, string itemName, int amount, string desc, System.Action exitAction)
    {
        EnableNewBoughtItem(iconName , itemName , amount , desc);
        // The callback is stored after the panel is filled and runs once after this panel's exit
        // delay.
        ExitAction = exitAction;
    }

    public void EnableNewBoughtItem(string iconName, string itemName, int amount, string desc)
    {
        EnableCollectView = true;
        ItemMode = ItemType.Normal;
        DisableTitle = false;
        IsCollectIcon = false;
        IconName = iconName;
        string key = Localization.Instance.Get(itemName);
        if (key.Contains("{0}"))
        {
            ItemName = string.Format(key, amount);
        }
        else
        {
            ItemName = key;
        }
        Description = Localization.Instance.Get(desc);
        if (amount > 0)
        {
            EnableAmount = true;
            Amount = "+" + amount.ToString();
        }
    }

    public void EnableNewCharacterItem(string iconName, string itemName, int amount, string desc)
    {
        EnableCollectView = true;
        ItemMode = ItemType.Character;
        DisableTitle = false;
        IsCollectIcon = false;
        IconName = iconName;
        string key = Localization.Instance.Get(itemName);
        ItemName = key;
        Description = Localization.Instance.Get(desc);
        // Character panels hide the amount but still set its text.
        EnableAmount = false;
        Amount = "+" + amount.ToString();
    }
    /// <summary>
    /// 支持本地表
    /// </summary>
    public void EnableNewCharacterItem(string iconName, string itemName, int amount, int descKey)
    {
        EnableCollectView = true;
        ItemMode = ItemType.Character;
        DisableTitle = false;
        IsCollectIcon = false;
        IconName = iconName;
        string key = Localization.Instance.Get(itemName);
        ItemName = key;
        // Looks up the description by a numeric key instead of a string key.
        Description = Localization.Instance.Get(descKey);
        EnableAmount = false;
        Amount = "+" + amount.ToString();
    }

    /// <summary>
    /// 训练场颗粒度界面
    /// </summary>
    public void EnableCollectItemPreview(string iconName, string itemName, int amount, string desc, System.Action exitDelegate = null)
    {
        // Preview texts are shown exactly as passed, without localization, and the title is
        // hidden.
        EnableCollectView = true;
        ItemMode = ItemType.Collect;
        DisableTitle = true;
        IsCollectIcon = false;
        IconName = iconName;
        ItemName = itemName;
        Description = desc;
        if (amount > 0)
        {
            EnableAmount = true;
            Amount = "+" + amount.ToString();
        }
        // Always overwritten, so passing null clears a callback left by an earlier panel.
        ExitAction = exitDelegate;
    }

    public void EnableCardItemPreview(string iconName, string itemName, int amount, string desc,System.Action exitDelegate = null)
    {
        EnableCollectView = true;
        ItemMode = ItemType.Card;
        DisableTitle = true;
        IsCollectIcon = false;
        IconName = iconName;
        ItemName = itemName;
        Description = desc;
        if (amount > 0)
        {
            EnableAmount = true;
            Amount = "+" + amount.ToString();
        }
        ExitAction = exitDelegate;
    }

    public void EnableScrollCardItemPreview(string iconName , string itemName , int amount , string desc, System.Action exitDelegate = null)
    {
        EnableCardItemPreview(iconName, itemName, amount, desc ,exitDelegate);
        // Same as the card preview, plus scrolling of the content.
        EnableContentScroll = true;
    }

    public void EnableGotScrollCardItem(string iconName, string itemName, int amount, string desc, System.Action exitDelegate = null)
    {
        EnableCardItemPreview(iconName, itemName, amount, desc, exitDelegate);
        // Reuses the card preview, then switches the mode to GotCard and shows the title.
        ItemMode = ItemType.GotCard;
        EnableContentScroll = true;
        DisableTitle = false;
    }

    /// <summary>
    /// The parameters put the item name before the icon name, unlike the other Enable methods.
    /// </summary>
    public void EnableTutorialItemPreview(string itemName , string iconName , string desc , System.Action exitAction)
    {
        EnableCollectView = true;
        ItemMode = ItemType.Tutorial;
        DisableTitle = true;
        IsCollectIcon = false;
        // IsTutorialMode makes Update return the state machine to NormalState on exit, undoing the
        // PauseState set below.
        IsTutorialMode = true;
        ItemName = itemName;
        IconName = iconName;
        Description = desc;
        LevelStateMachine.Instance.ChangeState("PauseState");
        ExitAction = exitAction;
       
    }
}
