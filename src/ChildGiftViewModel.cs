/*
 * Builds a bindable view model for a gift package sold through a shop entry, exposing its rewards,
 * price text and a buy flag to data-bound UI. Start is a coroutine that builds the package model
 * from the game data tables and keeps the first two rewards apart as featured items, with the rest
 * in RewardItemList. It then creates the close and buy commands, registers the binding source and
 * subscribes to payment-state, language and purchase-reply events. Finally it decides whether the
 * main menu should offer the gift, waits 0.3 seconds and may open the gift message box once per
 * player. OnDestroy undoes those subscriptions and the binding source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gravity.DataBinding;
using Gravity.DOB;
using System;

/// <summary>
/// Child gift view model
/// </summary>
public class ChildGiftViewModel : BindableMonoBehaviour {

    /// <summary>
    /// BuyCommand purchases this shop entry, and purchase replies are matched against it; as public
    /// fields, both ids can be set per instance in the Unity Inspector instead of using these
    /// defaults.
    /// </summary>
    public int shopID = 12;

    public string packageItemID = "OneRMBGiftBag";

    #region property

    private GamePackageItemModel itemModel;
    private RewardItemModel specialRewardItem;
    private RewardItemModel specialRewardBItem;
    private Localization localizationInstance;
    private PaymentStateMessage paymentStateMsg;
    private ObservableList<RewardItemModel> rewardItemList;
    public ObservableList<RewardItemModel> RewardItemList
    {
        get
        {
            return rewardItemList;
        }
        set
        {
            SetProperty<ObservableList<RewardItemModel>>(ref rewardItemList,value,"RewardItemList");
        }
    }
    
    private const string BindName = "ChildGiftViewModel";

    #endregion

    #region command
    public ICommand CloseCommand
    {
        get;
        private set;
    }

    public ICommand BuyCommand
    {
        get;
        private set;
    }
    #endregion

    #region MonoBehaviour

    // Use this for initialization
    IEnumerator Start () {

        // Add model or other bindable source
        paymentStateMsg = PlayerCharacter.Instance.PlayerMsg.PaymentState;
        ShopItemData data = GameDataSet.Instance.GetShopItemData(shopID);
        PackageItemData itemData = GameDataSet.Instance.GetPackageItemData(packageItemID);
        itemModel = new GamePackageItemModel(shopID, data, itemData);
        // Indexes 0 and 1 are read directly, so the package data must supply at least two rewards.
        specialRewardItem = itemModel.RewardList[0];
        specialRewardBItem = itemModel.RewardList[1];
        rewardItemList = new ObservableList<RewardItemModel>();
        rewardItemList.AddRange(itemModel.RewardList);

        // Both featured rewards are taken out so the bound list shows only the remaining ones; the
        // featured pair is exposed separately through SpecialItemIcon and SpecialBItemIcon.
        rewardItemList.Remove(specialRewardItem);
        rewardItemList.Remove(specialRewardBItem);

        CloseCommand = new RelayCommand(()=>{
            MessageBoxManager.Instance.Close("ChildGiftMessageBox");
        });
        
        BuyCommand = new RelayCommand( () => {
            ClientService.Instance.ServerService.BuyShopItem(shopID);
        });
        
        // Add Data Source
        BindUtility.AddSource(this, BindName);
        paymentStateMsg.PropertyChanged += OnPaymentStateMsgPropertyChanged;

        localizationInstance = Localization.Instance;
        localizationInstance.LanguageChanged += Instance_LanguageChanged;

        // CheckChildGift reads itemModel, so it runs only after the model is built; it sets the
        // main menu flag that PopItem checks later.
        CheckChildGift();

        ClientService.Instance.ReplyBuyShopItemEvent += OnReplyBuyShopItemEvent;

        // PopItem runs 0.3 seconds after setup, on a later frame than the bindings and
        // subscriptions.
        yield return new WaitForSeconds(0.3f);

        PopItem();
    }
    
    /// <summary>
    /// Remove binding source and command
    /// </summary>
    void OnDestroy()
    {
        ClientService.Instance.ReplyBuyShopItemEvent -= OnReplyBuyShopItemEvent;

        if (localizationInstance != null)
        {
            localizationInstance.LanguageChanged -= Instance_LanguageChanged;
        }

        if (paymentStateMsg != null)
        {
            paymentStateMsg.PropertyChanged -= OnPaymentStateMsgPropertyChanged;
        }

        BindUtility.RemoveSource(this);

    }

    #endregion

    #region Private Method


    /// <summary>
    /// Renotifies the bound texts that come from localization or the model's formatted price, so
    /// the view rereads them in the new language.
    /// </summary>
    private void Instance_LanguageChanged()
    {
        NotifyPropertyChanged("PaymentFormat");
        NotifyPropertyChanged("OriginalPayment");
        NotifyPropertyChanged("SpecialItemDesc");        
    }

    /// <summary>
    /// A payment-state change can flip the buy flag and the price text, and CheckChildGift is rerun
    /// so the main menu flag follows the new package flags.
    /// </summary>
    private void OnPaymentStateMsgPropertyChanged(object sender, string propertyName)
    {
        NotifyPropertyChanged("EnableBuy");
        NotifyPropertyChanged("PaymentFormat");
        CheckChildGift();    
    }

    /// <summary>
    /// Replies for other shop entries and failed purchases are ignored; on success the gift message
    /// box is closed and the first featured reward is shown in the collect view with a string
    /// localization key for its description.
    /// </summary>
    private void OnReplyBuyShopItemEvent(InventoryResult result, int shopItemID, string errorMsg)
    {
        if (shopItemID != shopID)
        {
            return;
        }

        if (result != InventoryResult.Success)
            return;

        CloseCommand.Execute();
        NewCollectItemViewModel collectInstance = NewCollectItemViewModel.Instance;
        if (specialRewardItem != null)
        {
            string desc = "ChildGift_GetAvaterDesc";
            collectInstance.EnableNewCharacterItem(specialRewardItem.IconName, specialRewardItem.Name,
                specialRewardItem.Count, desc);
        }
    }

 #endregion

    #region Public Property
    public string SpecialItemIcon
    {
        get { return specialRewardItem.IconName; }
    }

    public string SpecialBItemIcon
    {
        get{ return specialRewardBItem.IconName; }
    }
    public string SpecialItemDesc
    {
        get { return localizationInstance.Get(1034); }
    }
    
    public string PaymentFormat
    {
        get { return itemModel.PaymentFormat; }
    }
    
    public string OriginalPayment
    {
        get { return localizationInstance.Get(1035); }
    }

    public bool EnableBuy
    {
        get
        {
            // Buying is allowed only while the NewSpringSale bit is clear in the player's package
            // flags; flags with that bit set give false whatever other bits hold.
            return (paymentStateMsg.PackageFlag & PackageCategoryFlag.NewSpringSale) == PackageCategoryFlag.None;           
        }
    }

    #endregion

    #region Method
    /// <summary>
    /// Pop up message box
    /// </summary>
    private void PopItem()
    {
        // Opens the gift message box only when CheckChildGift has enabled the gift and the
        // player's checkChildPackagePop is still false; the flag is set before opening, so later
        // instances skip the popup.
        MainMenuViewModel mainMenuInstance = InstanceManager.Instance.mainMenu;
        if (!mainMenuInstance.EnableChildGift)
        {
            return;
        }

        PlayerCharacter player = PlayerCharacter.Instance;
        if (player.checkChildPackagePop)
        {
            return;
        }

        player.checkChildPackagePop = true;

        MessageBoxManager.MessageBoxArgs args = new MessageBoxManager.MessageBoxArgs();
        MessageBoxManager.Instance.Open("ChildGiftMessageBox", args);
    }

    /// <summary>
    /// Enables the main menu's gift entry only when the package period is well formed, the current
    /// time lies inside it with both ends included, and the NewSpringSale bit is clear.
    /// </summary>
    private void CheckChildGift()
    {
        MainMenuViewModel mainMenuInstance = InstanceManager.Instance.mainMenu;
        // Cleared first so every early return below leaves the gift disabled.
        mainMenuInstance.EnableChildGift = false;
        
        PackageItemData.ValidityPeriod period = itemModel.NestPackageItemData.Period;
        // A period whose end does not come after its start counts as empty; for example, equal
        // start and end keep the gift disabled.
        if (period.EndDate <= period.StartDate)
        {
            mainMenuInstance.EnableChildGift = false;
            return;
        }

        DateTime now = TimeUtility.Now();
        if (now < period.StartDate || now > period.EndDate)
        {
            mainMenuInstance.EnableChildGift = false;
            return;
        }

        // Same test as EnableBuy, read through the player instance instead of the cached message.
        if ((PlayerCharacter.Instance.PlayerMsg.PaymentState.PackageFlag & PackageCategoryFlag.NewSpringSale) != PackageCategoryFlag.None)
        {
            mainMenuInstance.EnableChildGift = false;
            return;
        }

        mainMenuInstance.EnableChildGift = true;
    }
    #endregion
}
