/*
 * Runs a shortcut purchase dialog when the client reports that the player lacks some currency. It
 * picks a currency shop item big enough to cover the shortfall, fills the "QuickPaymentMessageBox"
 * through bound properties, and buys on confirm. For a non-diamond currency that the player's
 * diamonds cannot pay for, it first buys a diamond item (the intermediate), then buys the target
 * when the server replies for that item. When inGamePay is set, the level is paused while the box
 * is open and resumed on close unless it was already paused. Closing the box resets the chosen
 * items and calls ExitDialog.
 */
using System.Collections.Generic;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;
using System;
using Gravity.Platform;

public class QuickPaymentViewModel : BindableMonoBehaviour
{
    private const string BindName = "QuickPaymentViewModel";

    /// <summary>
    /// Public so it can be set per instance. It turns on the pause handling, and it lets LoadData
    /// skip building the shop table when InGameGameData does not use external data.
    /// </summary>
    public bool inGamePay = false;

    int standardDiamondAmount = 0;
    /// <summary>
    /// Records whether the level was already paused before this dialog acted. Closing resumes the
    /// level only when this is false.
    /// </summary>
    bool enterWithPauseState = false;
    /// <summary>
    /// True while this dialog holds the pause. It stops a second payment error from re-reading
    /// IsPaused, which would then record the dialog's own pause as the player's.
    /// </summary>
    bool paused = false;

    /// <summary>
    /// Currency-category shop items keyed by shop ID; built in LoadData and searched by
    /// FindCurrencyShopItem.
    /// </summary>
    Dictionary<int, ShopItemData> shopCurrencyItemDic = null;


    /// <summary>
    /// A shop ID above 0 means an item is chosen. Reset sets both IDs to -1 and every check uses
    /// &gt; 0, so both 0 and -1 mean none.
    /// </summary>
    int targetShopID = 0;
    ShopItemData targetShopData = null;

    int intermediateShopID = 0;
    ShopItemData intermediateShopData = null;

    /// <summary>
    /// The currency item shown in the box: the target's item, or the intermediate diamond item when
    /// one is needed.
    /// </summary>
    CurrencyItemData currencyItemData = null;

    int needAmount = 0;
    CurrencyType needCurrency;

    /// <summary>
    /// ExitDialog is called on every close and kept. buyCurrencySuccess is called once, after a
    /// successful target purchase, and then cleared.
    /// </summary>
    internal Action ExitDialog;
    internal Action buyCurrencySuccess;


    public string IconName
    {
        get
        {
            if (currencyItemData != null)
            {
                return currencyItemData.IconName;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Only a diamond currency item gives a title; other currency types give an empty string.
    /// </summary>
    public string TitleName
    {
        get
        {
            if (currencyItemData.CurrencyType == CurrencyType.Diamond)
            {
                string titleLocalName = "QuickPayment_Title_Diamond";
                var localTitle = Localization.Instance.Get(titleLocalName);
                return localTitle;
            }

            return string.Empty;
        }
    }

    public string Description
    {
        get
        {
            if (currencyItemData.CurrencyType == CurrencyType.Diamond)
            {
                string descriptLocalName = "QuickPayment_Desc_Diamond";
                var localDescript = Localization.Instance.Get(descriptLocalName);
                // Fills the localized text with the needed amount and the player's current
                // diamonds, in that order.
                localDescript = String.Format(localDescript, needAmount, PlayerCharacter.Instance.PlayerMsg.Diamond);
                return localDescript;
            }

            return string.Empty;
        }
    }

    public string CostDesc
    {
        get
        {
            var localString = "Payment_Format_NoDesc";
            localString = Localization.Instance.Get(localString);
            var lang = Localization.Instance.Language;
            // The intermediate item's price is shown first, since ConfirmBuyItem buys that item
            // first; otherwise the target's price is shown.
            if (intermediateShopData != null)
            {
                return ShopItemPriceFormat(intermediateShopData, localString);
            }

            if (targetShopData != null)
            {
                return ShopItemPriceFormat( targetShopData,localString);
            }

            return string.Empty;
        }
    }

    public string BuyItemDesc
    {
        get
        {
            string str = string.Empty;

            string icon = PlayerCharacter.ConvertMoneyTypeToIconName(needCurrency);
            // With an intermediate item, the text gets the needed currency's icon and amount, then
            // the diamond icon and the item's total amount including any Extra bonus. Without one,
            // it gets only the icon and the item's base Amount.
            if (intermediateShopID > 0 && currencyItemData.CurrencyType == CurrencyType.Diamond)
            {
                var localString = "Payment_Format_NoDesc";
                str = Localization.Instance.Get(localString);

                var diamondMoneyIcon = PlayerCharacter.ConvertMoneyTypeToIconName(CurrencyType.Diamond);
                return string.Format(str, icon, needAmount, diamondMoneyIcon, GetCurrencyItemAmount(currencyItemData));
            }
            else if (currencyItemData.CurrencyType == CurrencyType.Diamond)
            {
                var localString = "Payment_Format_NoDesc";
                str = Localization.Instance.Get(localString);

                int amount = currencyItemData.Amount;
                return string.Format(str, icon, amount);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Returns 0 when there is no player or no PlayerMsg; it is re-raised after every purchase
    /// reply.
    /// </summary>
    public long GoldCount
    {
        get
        {
            PlayerCharacter pChar = PlayerCharacter.Instance;
            if (pChar == null) return 0;
            if (pChar.PlayerMsg == null) return 0;
            return pChar.Diamond;
        }
    }

    public ICommand BuyCommand { get; private set; }
    public ICommand BackCommand { get; private set; }

    // Use this for initialization
    void Start()
    {
        // The currency shop table is built before the commands and the binding source are set up.
        LoadData();

        BuyCommand = new RelayCommand(ConfirmBuyItem);

        BackCommand = new RelayCommand(CloseBuyItem);

        BindUtility.AddSource(this, BindName);

        var client = ClientService.Instance;
        // The payment error event is the entry point that opens the dialog; the purchase reply
        // handler is added later, in OpenQuickPayment.
        client.NotifyPaymentErrorEvent += this.OnNotifyPaymentErrorEvent;

        var serviceMgr = ServiceProviderManager.Instance;
        if (serviceMgr != null)
        {
            // CostDesc is re-raised once the store has initialized, so the price text is read
            // again.
            serviceMgr.StoreInitCompleted += this.OnStoreInitCompleted;
        }


        MessageBoxManager.Instance.RegisterStateEvent("QuickPaymentMessageBox", null, OnCloseQuickPaymentMessageBox);
    }

    private void OnDestroy()
    {
        var msgManager = MessageBoxManager.Instance;
        if (msgManager != null)
        {
            msgManager.UnregisterStateEvent("QuickPaymentMessageBox", null, OnCloseQuickPaymentMessageBox);
        }

        var serviceMgr = ServiceProviderManager.Instance;
        if (serviceMgr != null)
        {
            serviceMgr.StoreInitCompleted -= this.OnStoreInitCompleted;
        }

        // The reply handler is removed here too, since only a successful target purchase removes
        // it earlier.
        ClientService.Instance.ReplyBuyShopItemEvent -= this.OnReplyBuyShopItemEvent;
        ClientService.Instance.NotifyPaymentErrorEvent -= this.OnNotifyPaymentErrorEvent;
        BindUtility.RemoveSource(this);
    }

    private void OnReplyBuyShopItemEvent(InventoryResult result, int shopItemID, string error)
    {
        // A reply for the intermediate diamond item starts the target purchase. Setting the ID to
        // -1 sends later replies and confirms to the target branch.
        if (intermediateShopID > 0 && shopItemID == intermediateShopID)
        {
            ClientService.Instance.ServerService.BuyShopItem(targetShopID);
            intermediateShopID = -1;
        }
        else if (targetShopID > 0 && shopItemID == targetShopID && result == InventoryResult.Success)
        {
            if (GameAudioManager.GetInstance())
                GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);

            CloseBuyItem();
            ClientService.Instance.ReplyBuyShopItemEvent -= this.OnReplyBuyShopItemEvent;
            if (buyCurrencySuccess != null)
                buyCurrencySuccess();
            buyCurrencySuccess = null;

            var shopData = GameDataSet.Instance.GetShopItemData(shopItemID);
            if (shopData.ItemRef.ItemType == ItemType.Currency)
            {
                var myCurrency = GameDataSet.Instance.GetCurrencyItemData(shopData.ItemRef.ItemID);

                NewCollectItemViewModel.Instance.EnableNewBoughtItem(myCurrency.IconName, myCurrency.Name, myCurrency.Amount, myCurrency.Description);
            }

        }

        // Raised for every reply, whichever branch ran.
        NotifyPropertyChanged("GoldCount");
    }

    void MessageBoxResult(MessageBoxResult result)
    {
    }

    /// <summary>
    /// Picks the items, refreshes every bound property, then opens the box.
    /// </summary>
    void OnNotifyPaymentErrorEvent(CurrencyType type, int delta)
    {
        OpenQuickPayment(type, delta);
        NotifyAllPropertiesChanged();

        MessageBoxManager.Instance.Open("QuickPaymentMessageBox", new MessageBoxManager.MessageBoxArgs());

        if (inGamePay)
        {
            // Example: while the level runs, the first error records enterWithPauseState as false
            // and pauses. A second error while the box is open sees paused as true, so it keeps
            // that false value instead of reading the pause the dialog caused.
            if (!paused)
            {
                enterWithPauseState = LevelStateMachine.Instance.IsPaused;
            }

            if (!enterWithPauseState)
            {
                LevelStateMachine.Instance.ChangeState("PauseState");
                paused = true;
            }
        }
    }

    void CloseBuyItem()
    {
        PlayConfirmAudio();

        // Clean-up is left to OnCloseQuickPaymentMessageBox, which Start registers for this box's
        // close.
        MessageBoxManager.Instance.Close("QuickPaymentMessageBox", true);
    }

    void OnCloseQuickPaymentMessageBox()
    {
        Reset();

        // Resumes only a level this dialog paused; a level that was paused before the dialog
        // opened stays paused.
        if (!enterWithPauseState && inGamePay)
        {
            LevelStateMachine.Instance.ChangeState("NormalState");
            enterWithPauseState = false;
            paused = false;
        }

        if (ExitDialog != null)
            ExitDialog();
    }

    void ConfirmBuyItem()
    {
        PlayConfirmAudio();

        // When an intermediate diamond item is set, it is bought first, and its reply then starts
        // the target purchase.
        if (intermediateShopID > 0)
        {
            ClientService.Instance.ServerService.BuyShopItem(intermediateShopID);
        }
        else if (targetShopID > 0)
        {
            ClientService.Instance.ServerService.BuyShopItem(targetShopID);
        }
    }

    void Reset()
    {
        needAmount = 0;

        targetShopID = -1;
        targetShopData = null;

        intermediateShopData = null;
        intermediateShopID = -1;

        currencyItemData = null;
    }

    /// <summary>
    /// Returns the first item of the given currency, in dictionary enumeration order, whose total
    /// amount covers the request. If none covers it, it returns the last matching item seen, and -1
    /// if no item has that currency. Example: items worth 100 then 120 with a need of 150 give the
    /// 120 item's key; items worth 300 then 100 give the 300 item's key.
    /// </summary>
    int FindCurrencyShopItem(CurrencyType currency, long amount)
    {
        int amountPerDiamond = 0;
        int shopID = -1;
        CurrencyItemData itemData = null;
        foreach (var item in shopCurrencyItemDic)
        {
            itemData = GameDataSet.Instance.GetCurrencyItemData(item.Value.ItemRef.ItemID);
            if (itemData.CurrencyType != currency) continue;
            amountPerDiamond = GetCurrencyItemAmount(itemData);
            if (amountPerDiamond >= amount)
            {
                shopID = item.Key;
                break;
            }

            shopID = item.Key;
        }

        return shopID;
    }

    /// <summary>
    /// Adds the Amount of the currency item named by Extra, when that item exists, to the item's
    /// own Amount: 100 plus an extra of 20 gives 120. Null data gives 0.
    /// </summary>
    int GetCurrencyItemAmount(CurrencyItemData data)
    {
        int amount = 0;
        if (data != null)
            amount = data.Amount;

        if (data != null && !string.IsNullOrEmpty(data.Extra))
        {
            CurrencyItemData otherData = GameDataSet.Instance.GetCurrencyItemData(data.Extra);
            if (otherData != null)
                amount += otherData.Amount;

        }

        return amount;
    }

    void LoadData()
    {
        // Skipped in game unless InGameGameData uses external data; in that case
        // shopCurrencyItemDic keeps its null value.
        if (inGamePay && !InGameGameData.Instance.UseExternal)
        {
            return;
        }

        var gamedata = GameDataSet.Instance;
        var allShopItems = gamedata.shopItemDataDictionary;
        shopCurrencyItemDic = new Dictionary<int, ShopItemData>();
        foreach (var data in allShopItems)
        {
            if (data.Value.Category != ItemType.Currency) continue;
            shopCurrencyItemDic.Add(data.Key, data.Value);
        }

    }

    /// <summary>
    /// 快速购买
    /// </summary>
    void OpenQuickPayment(CurrencyType currency, int amount)
    {
        var client = ClientService.Instance;
        client.ReplyBuyShopItemEvent += this.OnReplyBuyShopItemEvent;

        // Clears the previous selection before new items are chosen.
        Reset();
        needCurrency = currency;
        needAmount = amount;
        var gamedata = GameDataSet.Instance;

        targetShopID = FindCurrencyShopItem(currency, amount);
        targetShopData = gamedata.GetShopItemData(targetShopID);
        currencyItemData = gamedata.GetCurrencyItemData(targetShopData.ItemRef.ItemID);

        // For diamonds, the target item is bought directly, with no intermediate.
        if (currency == CurrencyType.Diamond)
            return;

        PlayerCharacter player = PlayerCharacter.Instance;
        long playerMoney = player.PlayerMsg.Diamond;
        currencyItemData = gamedata.GetCurrencyItemData(targetShopData.ItemRef.ItemID);
        // For other currencies, if the player's Diamond value is below the target's price, a
        // diamond item covering the difference is chosen. Example: a price of 60 with 45 diamonds
        // asks FindCurrencyShopItem for 15. currencyItemData then points at that diamond item.
        if (playerMoney < targetShopData.Price)
        {
            long diffMoney = targetShopData.IntPrice - playerMoney;
            intermediateShopID = FindCurrencyShopItem(CurrencyType.Diamond, diffMoney);
            intermediateShopData = gamedata.GetShopItemData(intermediateShopID);
            currencyItemData = gamedata.GetCurrencyItemData(intermediateShopData.ItemRef.ItemID);
        }
    }

    private void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
    }

    private void OnStoreInitCompleted()
    {
        NotifyPropertyChanged("CostDesc");
    }

    /// <summary>
    /// Formats a shop item's price. For a CNY item, it uses the store's localized price string for
    /// ProductID when the service provider exists and returns one; otherwise it uses the localized
    /// currency symbol with PriceDesc. Other currencies fill the given format with the currency
    /// icon and PriceDesc.
    /// </summary>
    public static string ShopItemPriceFormat(ShopItemData itemData, string format)
    {
        var icon = PlayerCharacter.ConvertMoneyTypeToIconName(itemData.Currency);
        var localPriceSymbol = PlayerCharacter.GetLocalizedCurrencySymbol();

        var localFormatWithoutIcon = Localization.Instance.Get(964);
        var provider = ServiceProviderManager.Instance;
        if (provider != null && itemData.Currency == CurrencyType.CNY)
        {
            var locPrice = provider.GetLocalizedPriceString(itemData.ProductID);
            if (string.IsNullOrEmpty(locPrice))
            {
                return string.Format(localFormatWithoutIcon, localPriceSymbol, itemData.PriceDesc);
            }
            return locPrice;
        }
        else if (itemData.Currency == CurrencyType.CNY)
        {
            return string.Format(localFormatWithoutIcon, localPriceSymbol, itemData.PriceDesc);
        }
        return string.Format(format, icon, itemData.PriceDesc);
    }
}
