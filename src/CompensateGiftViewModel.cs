/*
 * Bindable view model for a compensation gift package, by default on shop entry 13. Start builds
 * the package model from the game data tables, keeps the first reward as the featured item and
 * fills RewardItemList with every reward, including that one. It then creates close and buy
 * commands and subscribes to payment-state, language and purchase-reply events, all of which
 * OnDestroy removes. It sets no menu flag and never opens its own message box.
 */
using System;
using System.Collections.Generic;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;

/// <summary>
/// 红包补偿礼包 view model
/// </summary>
public class CompensateGiftViewModel : BindableMonoBehaviour
{
    public int            shopID        = 13;
    public string         packageItemID = "CompensateGift";
    private GamePackageItemModel itemModel;
    private RewardItemModel       specialRewardItem;
    private Localization          localizationInstance;
    private PaymentStateMessage   paymentStateMsg;

    private bool messagePoped = false;

    #region property

    private ObservableList<RewardItemModel> rewardItemList;
    public ObservableList<RewardItemModel> RewardItemList
    {
        get { return rewardItemList; }
        set { SetProperty(ref rewardItemList, value, "RewardItemList"); }
    }
    
    private const string BindName = "CompensateGiftViewModel";

    #endregion

    #region command

    public ICommand CloseCommand { get; private set; }

    public ICommand BuyCommand { get; private set; }

    /// <summary>
    /// Always false, so a bound buy control reads as disabled whatever the payment state; the
    /// payment-state handler still raises a change for it.
    /// </summary>
    public bool EnableBuy { get { return false; } }
    
    

    #endregion

    #region MonoBehaviour


    private void Start()
    {
        paymentStateMsg = PlayerCharacter.Instance.PlayerMsg.PaymentState;
        ShopItemData    data     = GameDataSet.Instance.GetShopItemData(shopID);
        PackageItemData itemData = GameDataSet.Instance.GetPackageItemData(packageItemID);
        itemModel          = new GamePackageItemModel(shopID, data, itemData);
        // Only index 0 is read, so the package data needs at least one reward.
        specialRewardItem  = itemModel.RewardList[0];
        rewardItemList     = new ObservableList<RewardItemModel>();
        rewardItemList.AddRange(itemModel.RewardList);

        CloseCommand = new RelayCommand(() =>
        {
            MessageBoxManager.Instance.Close("CompensateGiftMessageBox");
        });

        BuyCommand = new RelayCommand(() =>
        {
            ClientService.Instance.ServerService.BuyShopItem(shopID);
        });

        // Add Data Source
        BindUtility.AddSource(this, BindName);
        paymentStateMsg.PropertyChanged += OnPaymentStateMsgPropertyChanged;

        localizationInstance = Localization.Instance;
        localizationInstance.LanguageChanged += Instance_LanguageChanged;

        ClientService.Instance.ReplyBuyShopItemEvent += OnReplyBuyShopItemEvent;
    }

    /// <summary>
    /// Remove binding source and command
    /// </summary>
    private void OnDestroy()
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

    #region Method

    /// <summary>
    /// Nothing is refreshed on a language change, since no bound property here reads localized
    /// text.
    /// </summary>
    private void Instance_LanguageChanged() {}

    private void OnPaymentStateMsgPropertyChanged(object sender, string propertyName)
    {
        NotifyPropertyChanged("EnableBuy");
    }

    /// <summary>
    /// Ignores replies for other shop entries and failed purchases; on success it closes the
    /// compensation message box and shows the featured reward, passing the description as the
    /// numeric localization id 1047 rather than a string key.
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
            int desc = 1047;
            collectInstance.EnableNewCharacterItem(specialRewardItem.IconName, specialRewardItem.Name,
                specialRewardItem.Count, desc);
        }
    }

    #endregion
}
