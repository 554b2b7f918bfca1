/*
 * Backs the in-game buy panel for a power-up through data binding, publishing its properties under
 * a fixed source name. The CostDesc getter formats the price and, as a side effect, picks the
 * config for the power-up in use and decides which shop item will be bought. ConfirmBuyItem buys
 * whichever item CostDesc last chose, and ItemCount reads the same choice to show the amount and
 * icon. Server replies for purchases and rewarded ads show the gained item and refresh every bound
 * property. Start subscribes to these events and OnDestroy removes them.
 */
using UnityEngine;

using Gravity.DataBinding;
using Gravity.Platform;
using Gravity.DOB;

public class InGameShopViewModel : BindableMonoBehaviour
{
    private static readonly string BindName = "InGameShopViewModel";

    public ShopItemConfig[] configs;

    /// <summary>
    /// One entry per power-up type; CostDesc uses the entry whose itemType matches the power-up
    /// currently in use.
    /// </summary>
    [System.Serializable]
    public class ShopItemConfig
    {
        public PowerUpType itemType;
        public int shopItemID;
        public int shopCNYItemID;
        public string titleKey;
        public string adsIconName;
        public string descKey;
    }

    public int shopItemID;
    public int shopCNYItemID;
    bool enableView;
    /// <summary>
    /// Shop item that ConfirmBuyItem buys and ItemCount describes. It is set only inside the
    /// CostDesc getter and stays 0 until that getter has chosen an item.
    /// </summary>
    int currentShopItemID;
    string goodsIconName;
    string titleName;
    string adsIconName;
    string buyDesc;
    bool enableAdsRotate;

    public bool EnableAdsRotate
    {
        get { return enableAdsRotate; }
        set { this.SetProperty(ref enableAdsRotate, value); }
    }

    public string BuyDesc
    {
        get { return buyDesc; }
        set { this.SetProperty(ref buyDesc, value); }
    }

    public string TitleName
    {
        get { return titleName; }
        set { this.SetProperty(ref titleName, value); }
    }

    public string AdsIconName
    {
        get { return adsIconName; }
        set { this.SetProperty(ref adsIconName, value); }
    }

    public string GoodsIconName
    {
        get { return goodsIconName; }
        set { this.SetProperty(ref goodsIconName, value); }
    }

    public string CostDesc
    {
        get
        {
            // Without the external flag nothing below runs, so the titles, IDs and
            // currentShopItemID keep their previous values.
            if (InGameGameData.Instance.UseExternal == false)
            {
                return string.Empty;
            }

            var currentItemType = GamePlayStateController.Instance.currentUseItemType;

            // The loop does not stop at a match, so with several configs for the same type the
            // last one wins; with no match the IDs and texts keep their previous values.
            foreach (var shopItemConfig in configs)
            {
                if (shopItemConfig.itemType != currentItemType)
                {
                    continue;
                }
                shopCNYItemID = shopItemConfig.shopCNYItemID;
                shopItemID = shopItemConfig.shopItemID;
                TitleName = Localization.Instance.Get(shopItemConfig.titleKey);
                AdsIconName = shopItemConfig.adsIconName;
                BuyDesc = Localization.Instance.Get(shopItemConfig.descKey);
            }

            var formatCode = "Payment_Format_NoDesc";
            var formatFormat = Localization.Instance.Get(formatCode);

            // A negative shopItemID leaves itemData null, which sends control to the second
            // branch.
            var itemData = shopItemID < 0 ? null : GameDataSet.Instance.GetShopItemData(shopItemID);

            // The diamond-priced item is chosen when affordable. Example: price 50 with 80
            // diamonds picks shopItemID; price 50 with 30 diamonds falls through and picks
            // shopCNYItemID. ItemCount is notified each time so it re-reads the new choice.
            if (itemData!=null && itemData.Price <= PlayerCharacter.Instance.PlayerMsg.Diamond)
            {
                currentShopItemID = this.shopItemID;
                NotifyPropertyChanged("ItemCount");
                return QuickPaymentViewModel.ShopItemPriceFormat(itemData, formatFormat);
            }

            if (itemData == null || itemData.Price > PlayerCharacter.Instance.PlayerMsg.Diamond)
            {
                currentShopItemID = this.shopCNYItemID;
                NotifyPropertyChanged("ItemCount");

                // itemData is fetched again here because the earlier lookup was for the
                // diamond-priced item.
                itemData = GameDataSet.Instance.GetShopItemData(currentShopItemID);
                return QuickPaymentViewModel.ShopItemPriceFormat(itemData, formatFormat);
            }

            return string.Empty;
        }
    }

    public string ItemCount
    {
        get
        {
            if (InGameGameData.Instance.UseExternal == false)
            {
                return string.Empty;
            }

            // 0 means CostDesc has not chosen an item yet.
            if (currentShopItemID == 0)
                return string.Empty;

            var itemData = GameDataSet.Instance.GetShopItemData(currentShopItemID);

            // Only hint items show an amount, and for them this getter also sets GoodsIconName.
            // Example: hint data with Amount 3 gives "+3".
            if (itemData != null
                && itemData.Category == ItemType.Hint)
            {
                var hintItemData = GameDataSet.Instance.GetHintItemData(itemData.ItemRef.ItemID);
                GoodsIconName = hintItemData.IconName;

                return "+" + hintItemData.Amount.ToString();
            }

            return string.Empty;
        }
    }

    public long GoldCount
    {
        get
        {
            // Returns 0 when the player or its message data is missing, otherwise the player's
            // diamond count.
            var currPlayerCharacter = PlayerCharacter.Instance;
            if (currPlayerCharacter == null)
                return 0;
            if (currPlayerCharacter.PlayerMsg == null)
                return 0;
            return currPlayerCharacter.Diamond;
        }
    }

    public bool EnableView
    {
        get { return enableView; }
        set
        {
            this.SetProperty(ref enableView, value);
        }
    }

    public bool EnableAdsInfo
    {
        get
        {
            return true;
        }
    }
    public ICommand BuyCommand { get; set; }
    public ICommand AdsCommand { get; set; }
    public ICommand ExitCommand { get; set; }
    void Start()
    {
        // Commands are assigned before AddSource publishes this object, so bindings find them
        // already set.
        BuyCommand = new RelayCommand(ConfirmBuyItem);
        AdsCommand = new RelayCommand(ViewAds);
        ExitCommand = new RelayCommand(ExitPanel);
        EnableAdsRotate = true;

        BindUtility.AddSource(this, BindName);

        ClientService.Instance.ReplyBuyShopItemEvent += OnReplyBuyShopItemEvent;
        ClientService.Instance.ReplyViewAdEvent += Instance_ReplyViewAdEvent;

        // Registers OnEnterMessageBox and ExitPanelCallBack as the state callbacks of the message
        // box named "BuyHintMessageBox", the same box ExitPanel closes.
        MessageBoxManager.Instance.RegisterStateEvent("BuyHintMessageBox", OnEnterMessageBox, ExitPanelCallBack);

        var serviceProvider = ServiceProviderManager.Instance;
        if (serviceProvider != null)
        {
            serviceProvider.StoreInitCompleted += OnStoreInitCompleted;
        }
    }

    /// <summary>
    /// Acts only on a finished, non-native ad whose first reward entry is a hint; any other reply
    /// is ignored with no sound and no refresh. Otherwise it shows the hint reward and refreshes
    /// all bound properties.
    /// </summary>
    void Instance_ReplyViewAdEvent(ViewAdResult arg1, ViewAdReplyMessage arg2)
    {
        if (arg2.Category == AdCategory.NativeAd)
            return;

        if (arg1 != ViewAdResult.Finished)
        {
            return;
        }

        if (arg2.EntryList.Count <= 0)
        {
            return;
        }

        var gameData = GameDataSet.Instance;
        var rewardEntry = arg2.EntryList[0];

        if (rewardEntry.ItemType != ItemType.Hint)
        {
            return;
        }

        PlayCoinAddAudio();

        var itemData = gameData.GetHintItemData(rewardEntry.ItemID);

        NewCollectItemViewModel.Instance.EnableNewBoughtItem(itemData.IconName, itemData.Name, itemData.Amount, itemData.Description);

        NotifyAllPropertiesChanged();
    }

    void OnEnterMessageBox()
    {
        EnableAdsRotate = true;
        NotifyAllPropertiesChanged();
    }

    /// <summary>
    /// The coin sound plays on every successful reply, even when the bought id has no shop data.
    /// Currency and hint items are shown in the reward popup; other item types only trigger the
    /// refresh.
    /// </summary>
    void OnReplyBuyShopItemEvent(InventoryResult result, int id, string error)
    {
        if (result != InventoryResult.Success)
        {
            return;
        }

        PlayCoinAddAudio();

        var gameData = GameDataSet.Instance;
        var itemData = gameData.GetShopItemData(id);

        if (itemData == null)
        {
            return;
        }

        if (itemData.ItemRef.ItemType == ItemType.Currency)
        {
            var currencyItemData = gameData.GetCurrencyItemData(itemData.ItemRef.ItemID);

            NewCollectItemViewModel.Instance.EnableNewBoughtItem(currencyItemData.IconName, currencyItemData.Name, currencyItemData.Amount, currencyItemData.Description);
        }
        else if (itemData.ItemRef.ItemType == ItemType.Hint)
        {
            var hintItemData = gameData.GetHintItemData(itemData.ItemRef.ItemID);

            NewCollectItemViewModel.Instance.EnableNewBoughtItem(hintItemData.IconName, hintItemData.Name, hintItemData.Amount, hintItemData.Description);
        }

        NotifyAllPropertiesChanged();
    }

    void OnDestroy()
    {
        // The store event is removed only when the service provider exists, matching how Start
        // added it.
        var serviceProvider = ServiceProviderManager.Instance;
        if (serviceProvider != null)
        {
            serviceProvider.StoreInitCompleted -= OnStoreInitCompleted;
        }

        ClientService.Instance.ReplyBuyShopItemEvent -= OnReplyBuyShopItemEvent;
        ClientService.Instance.ReplyViewAdEvent -= Instance_ReplyViewAdEvent;
        BindUtility.RemoveSource(this);
    }

    /// <summary>
    /// Maps the power-up in use to its rewarded ad category; for any other type only the confirm
    /// sound plays.
    /// </summary>
    void ViewAds()
    {
        PlayConfirmAudio();

        switch (GamePlayStateController.Instance.currentUseItemType)
        {
            case PowerUpType.Hint:
                AdvertisementViewModel.PlayAd(AdCategory.RewardedHint);
                break;

            case PowerUpType.Step:
                AdvertisementViewModel.PlayAd(AdCategory.RewardedStep);
                break;

            case PowerUpType.Still:
                AdvertisementViewModel.PlayAd(AdCategory.RewardedStill);
                break;
        }

    }

    /// <summary>
    /// Buys whatever CostDesc last chose; if CostDesc has never been evaluated, the id is still 0.
    /// </summary>
    void ConfirmBuyItem()
    {
        PlayConfirmAudio();
        LocalServerService.Instance.BuyShopItem(currentShopItemID);
    }

    void ExitPanel()
    {
        MessageBoxManager.Instance.Close("BuyHintMessageBox", true);
    }

    /// <summary>
    /// Reached through the message box registration in Start and returns the level to
    /// "NormalState".
    /// </summary>
    void ExitPanelCallBack()
    {
        PlayConfirmAudio();
        LevelStateMachine.Instance.ChangeState("NormalState");
    }

    /// <summary>
    /// Announces a CostDesc change so bound views read it again, which re-runs the item choice.
    /// </summary>
    void OnStoreInitCompleted()
    {
        NotifyPropertyChanged("CostDesc");
    }

    void PlayConfirmAudio()
    {
        // GetInstance() is tested through Unity's object-to-bool conversion, so no sound plays
        // when no manager exists.
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }

    void PlayCoinAddAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlayAudioIgnorePause(AudioName.CoinAdd);
        }
    }
}
