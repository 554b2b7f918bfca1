/*
 * Wraps one level's static LevelData and its server-side LevelState as a bindable model for a
 * level map node. Most read-only properties forward to the level data, while lock, star and
 * collection properties read the state. SetStateMsg swaps in and subscribes to the state, so
 * changes to BestStarLevel, LastStarLevel and UnlockState are re-raised as NodeStarNumber,
 * LastStarNumber and IsLocked notifications. Unlocking runs from UnlockCommand into UnlockAction,
 * which opens a message box whose answer reaches ConfirmPlayAd; that either requests an ad-based
 * unlock and sets waitingUnlockReply, or requests a plain unlock. Card and fragment properties
 * query the page and game data singletons on every read.
 */
using System.Collections.Generic;

using UnityEngine;

using Gravity.DataBinding;
using Gravity.DOB;

public class LevelNodeInfo : BindableObject
{
    //Instances properties
    private LevelState                          nestLevelStateMsg               = null;
    private LevelData                           nestLevelData                   = null;

    private bool                                playUnlockFx                    = false;
    private bool                                playLatestLevelFx               = false;

    public BooleanEvent PlayUnlockAnim { get { return playUnlockAnim; } set { SetProperty(ref playUnlockAnim, value, "PlayUnlockAnim"); } }
    BooleanEvent playUnlockAnim = new BooleanEvent();

    /// <summary>
    /// Created once in the constructor and routed to UnlockAction; the private setter keeps
    /// bindings from replacing it.
    /// </summary>
    public ICommand                             UnlockCommand { get; private set; }

    
    //internal variables
    internal bool                               waitingUnlockReply              = false;

    //Publish Properties
    public bool                                 PlayLatestLevelFx
    {
        get { return playLatestLevelFx; }
        set
        {
            SetProperty(ref playLatestLevelFx, value, "PlayLatestLevelFx");
        }
    }

    public bool                                 PlayUnlockFx
    {
        get { return playUnlockFx; }
        set
        {
            SetProperty(ref playUnlockFx, value, "PlayUnlockFx");
        }
    }

    public LevelData                            NestLevelData
    {
        get
        {
            return nestLevelData;
        }
    }

    public LevelState                           NestLevelStateMsg
    {
        get
        {
            return nestLevelStateMsg;
        }
    }

    /// <summary>
    /// This and the other data-backed properties read nestLevelData directly, so a node built with
    /// a null LevelData throws on first read.
    /// </summary>
    public int                                  LevelID
    {
        get
        {
            return nestLevelData.LevelID;
        }
    }

    public int                                  PageID
    {
        get
        {
            return nestLevelData.PageID;
        }
    }

    public int                                  ChapterID
    {
        get
        {
            return nestLevelData.ChapterID;
        }
    }

    public int                                  LevelName
    {
        get
        {
            return nestLevelData.LevelName;
        }
    }

    public string                               AssetName
    {
        get
        {
            return nestLevelData.AssetName;
        }
    }

    public string                               SceneAssetName
    {
        get
        {
            return nestLevelData.SceneAssetName;
        }
    }

    public LevelCategory                        LevelCategory
    {
        get
        {
            return nestLevelData.LevelCategory;
        }
    }

    public List<Reward>                         FirstStarReward
    {
        get
        {
            return nestLevelData.FirstStarRewards;
        }
    }

    public List<Reward>                         SecondStarReward
    {
        get
        {
            return nestLevelData.SecondStarRewards;
        }
    }

    public List<Reward>                         ThirdStarReward
    {
        get
        {
            return nestLevelData.ThirdStarRewards;
        }
    }

    public UnlockType                           UnlockType
    {
        get
        {
            return nestLevelData.UnlockType;
        }
    }

    public bool                                 IsCardCollect
    {
        get
        {
            // A level carries a card when its slot flag is anything but None; IsCardGot then tests
            // whether that slot is already collected on the page.
            return nestLevelData.CardSlotFlag != CardSlotItem.None;
        }
    }

    public bool                                 IsCardGot
    {
        get
        {
            int pageID = this.PageID;
            // Uses the indexer, so this level's page must already be registered in PageNodeDic.
            LevelPageModel page = GameStateManager.Instance.PageNodeDic[pageID];
            // True when the level's slot bit is among the page's collected bits; a level whose
            // flag is None always gives zero here and so false.
            return (page.NestState.CardSlotFlag & nestLevelData.CardSlotFlag) != 0;
        }
    }

    public string                               CardID
    {
        get
        {
            return nestLevelData.CardAssetName;
        }
    }

    public string                               FragmentID
    {
        get
        {
            GameDataSet gameDataSet = GameDataSet.Instance;
            string itemID = string.Empty;

            // Lookup chain: card asset name to card item, then the card's UnlockCardInfo.ItemID to
            // the fragment item; an empty card name yields an empty string without any lookup.
            if (!string.IsNullOrEmpty(nestLevelData.CardAssetName))
            {
                itemID = nestLevelData.CardAssetName;

                CardItemData cardItem = gameDataSet.GetCardItemData(itemID);
                FragmentItemData frag = gameDataSet.GetFragmentItemData(cardItem.UnlockCardInfo.ItemID);

                return frag.ItemID;
            }

            return string.Empty;
        }
    }

    public string                               FragmentIconName
    {
        get
        {
            GameDataSet gameDataSet = GameDataSet.Instance;
            string itemID = string.Empty;

            // Same lookup chain as FragmentID, returning the fragment's icon instead of its ID.
            if (!string.IsNullOrEmpty(nestLevelData.CardAssetName))
            {
                itemID = nestLevelData.CardAssetName;

                CardItemData cardItem = gameDataSet.GetCardItemData(itemID);
                FragmentItemData frag = gameDataSet.GetFragmentItemData(cardItem.UnlockCardInfo.ItemID);

                return frag.IconName;
            }

            return string.Empty;
        }
    }

    public bool                                 IsLocked
    {
        get
        {
            // Only the Locked state counts as locked; every other unlock state reads as unlocked.
            return nestLevelStateMsg.UnlockState == LevelUnlockState.Locked;
        }
    }
    /// <summary>
    /// IsPlayAdUnlcok 是給 強制 refresh 用的 , 因為此 model 可能被放在 memory cache 中 , 
    /// 會造成我們會打開另一個 entoury model , 但當切回來的時候 , 裡面的 button 不會依照 package 的不同而改變
    /// </summary>
    public bool                                 IsPlayAdUnlcok
    {
        get
        {
            // Reads the currently selected page from GameStateManager rather than looking up this
            // node's own page.
            LevelPageModel levelpage = GameStateManager.Instance.SelectedPageItem;
            PackageCategoryFlag pack = PlayerCharacter.Instance.PlayerMsg.PaymentState.PackageFlag;
            // Either RemoveAdUnlock state suppresses the ad unlock, so a PlayAd node returns false
            // while the selected page is RemoveAdUnlock or RemoveAdUnlockDone.
            bool pageUnlocked = levelpage.NestState.UnlockState == PageUnlockState.RemoveAdUnlock || levelpage.NestState.UnlockState == PageUnlockState.RemoveAdUnlockDone;
            return UnlockType == UnlockType.PlayAd && pageUnlocked == false;
        }
    }



    public int                                  NodeStarNumber
    {
        get
        {
            // UnlockAction compares the same BestStarLevel field with 0 to judge whether the
            // previous level has been cleared.
            return (int)nestLevelStateMsg.BestStarLevel;
        }
    }

    public bool                                 IsCollectFull
    {
        get
        {
            int currentCount = nestLevelStateMsg.BestCollectItemCount;
            int maxCount = nestLevelData.MaxCollectionAmount;
            // A max of zero or less never counts as full; with a max of 5, a best count of 4 gives
            // false while 5 or 7 gives true.
            if (maxCount <= 0/*無紀錄 or 非正規關卡*/ || currentCount < maxCount)
            {
                return false;
            }
            else
            {
                return true;//集滿了
            }
        }
    }

    public int                                  LastStarNumber
    {
        get
        {
            return (int)nestLevelStateMsg.LastStarLevel;
        }
    }

    /// <summary>
    /// Has no default and stays null until a caller assigns it; assignment raises a change so bound
    /// views pick it up.
    /// </summary>
    public ICommand                                   SelectCommand
    {
        get
        {
            return selectCommand;
        }

        set
        {
            SetProperty(ref selectCommand, value, "SelectCommand");
        }
    }
    private ICommand                                  selectCommand;

    public bool                                       IsSelected
    {
        get
        { 
            return isSelected;
        }
        
        set
        {
            SetProperty(ref isSelected, value, "IsSelected");
        }
    }
    private bool                                      isSelected;

    //Constructor
    public LevelNodeInfo(LevelData levelData)
    {
        nestLevelStateMsg = new LevelState();
        nestLevelData = levelData;
        // UnlockAction is wired here once, so every UnlockCommand execution goes through its
        // pending and lock checks.
        UnlockCommand = new RelayCommand(UnlockAction, null);
    }

    //Methods
    public void SetStateMsg(LevelState state)
    {
        // A null state is ignored, keeping the previous state and its subscription.
        if (state == null)
        {
            return;
        }
        nestLevelStateMsg = state;
        // This subscription is what lets nestLevelStateMsg_PropertyChanged re-raise state changes;
        // the constructor's placeholder state has none.
        nestLevelStateMsg.PropertyChanged += nestLevelStateMsg_PropertyChanged;
    }
    /// <summary>
    /// Returns early while an ad unlock request is outstanding, or while this level is locked and
    /// the previous level has no best star; otherwise shows the ad prompt whose answer goes to
    /// ConfirmPlayAd.
    /// </summary>
    void UnlockAction()
    {
        // pending
        if (waitingUnlockReply) { return; }

        // check level is locked?
        int previousLevelID = Mathf.Max(1, LevelID - 1);
        // Level 8 checks level 7, but level 1 gives Max(1, 0) = 1 and checks itself; the indexer
        // requires that level to exist in LevelNodeDic.
        LevelNodeInfo previousLevel = GameStateManager.Instance.LevelNodeDic[previousLevelID];
        if (previousLevel.NestLevelStateMsg.BestStarLevel == 0 && IsLocked)
        {
            return;
        }
        
        // play ad
        // open message box
        AdvertisementItem adItem = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.UnlockLevelNode);
        // The prompt shows only the first entry of the ad item's RewardItems, so that list must
        // not be empty.
        CurrencyItemData rewadItem = GameDataSet.Instance.GetCurrencyItemData(adItem.RewardItems[0].ItemID);
        MessageBoxManager.MessageBoxArgs args = new MessageBoxManager.MessageBoxArgs();
        args.yesText       = Localization.Instance.Get(997);
        args.noText        = Localization.Instance.Get(996);
        args.titleText     = Localization.Instance.Get(1067);
        args.messageText   = Localization.Instance.Get(1066);
        // Embeds the reward icon as an inline quad sprite followed by x and the amount, so an
        // amount of 3 ends in x3.
        args.count         = string.Format("<color=\"#00000000\"><quad name={0} size=100 /></color>x{1}", rewadItem.IconName, adItem.RewardItems[0].Amount);
        args.resultCallback = ConfirmPlayAd;
        
        MessageBoxManager.Instance.Open("LevelAdMessageBox", args);

    }
    /// <summary>
    /// A Yes answer takes the ad path; any other result falls through to a plain UnlockLevel
    /// request.
    /// </summary>
    void ConfirmPlayAd(MessageBoxResult result)
    {
        if (result == MessageBoxResult.Yes)
        {
            // Both failed checks show a toast and return before waitingUnlockReply is set, so the
            // player can try again at once.
            if (!AdvertisementManager.Instance.IsReady)
            {
                InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1002));
                return;
            }

            if ( !AdvertisementManager.Instance.IsRewardVideoAvailable(AdCategory.UnlockLevelNode.ToString()) )
                {//新增 , 判斷沒有廣告的時候的情況 
                InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1001));
                return;
            }
            // Set before the server request so further UnlockAction calls return immediately until
            // the flag is cleared.
            waitingUnlockReply = true;
            ClientService.Instance.ServerService.UnlockLevelPlayAD(nestLevelData.LevelID);
            var instance = InstanceManager.Instance;
            // The request is already sent at this point; the timeout only starts when
            // InstanceManager and its levelNode exist.
            if (instance != null && instance.levelNode != null)
            {
                instance.levelNode.StartUnlockLevelTimeout();
            }
        }
        else
        {
            // This path sets no waiting flag and starts no timeout.
            ClientService.Instance.ServerService.UnlockLevel(nestLevelData.LevelID);
        }
    }
    /// <summary>
    /// Translates state property names into this model's property names; BestStarLevel also
    /// refreshes the unlocked-levels star count, and other names are ignored.
    /// </summary>
    void nestLevelStateMsg_PropertyChanged(object obj, string propertyName)
    {
        switch(propertyName)
        {
            case "BestStarLevel":
                NotifyPropertyChanged("NodeStarNumber");
                GameStateManager.Instance.UpdateUnlockLevelsStarCount();
                break;
            
            case "LastStarLevel":
                NotifyPropertyChanged("LastStarNumber");
                break;
            
            case "UnlockState":
                NotifyPropertyChanged("IsLocked");
                break;
            
            default :
                break;
        }
    }
    /// <summary>
    /// 因為此 LevelNodeInfo 會被 memory logic domain cache , 所以可能會出現 看廣告前的 button 另外
    /// 包含 看廣告後的 button , 此邏輯是為了可以使用一個介面去強制更新
    /// </summary>
    public void ForceRefreshPlayAdUnlockState()
    {
        NotifyPropertyChanged("IsPlayAdUnlcok");
    }
}
