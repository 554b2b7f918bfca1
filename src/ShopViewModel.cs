/*
 * Builds the shop screen's bindable item lists from game data and the bag manager, then keeps them
 * in step with the player's state. Start creates the lists and commands, fills them through
 * LoadData, registers the binding source and subscribes to player, language, store and panel
 * events. OnDestroy removes each of those subscriptions. A purchase goes from an item's BuyCommand
 * through BuyShopItem to BagManager. The reply arrives through
 * ClientService.ReplyBuyShopItemEvent, and this class listens to it only while the shop panel is
 * entered.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Gravity.DataBinding;
using Gravity.Platform;
using Gravity.DOB;

public class ShopViewModel : BindableMonoBehaviour
{
    /// <summary>
    /// Name under which this view model is registered with BindUtility, so views bind to it by this
    /// string.
    /// </summary>
    private const string bindName = "ShopViewModel";
    /// <summary>
    /// Separate binding name for the constant package model, so views can bind to characterPackage
    /// directly rather than through a list.
    /// </summary>
    private const string PackageBindName = "ContantPackage";

    private bool canPlayTabAudio = false;

    /// <summary>
    /// Scratch list reused by OnReplyPaymentStatePropertyChanged to gather packages before removing
    /// them, because PackageItemList cannot be changed while a foreach is enumerating it.
    /// </summary>
    private List<GamePackageItemModel> pendingList;
    private ObservableList<ShopCurrencyItemModel> diamondItemList;
    public ObservableList<ShopCurrencyItemModel> DiamondItemList
    {
        get { return diamondItemList; }
        set { SetProperty(ref diamondItemList, value); }
    }
    private ObservableList<GamePackageItemModel> packageItemList;
    public ObservableList<GamePackageItemModel> PackageItemList
    {
        get { return packageItemList; }
        set { SetProperty(ref packageItemList, value); }
    }
    private ObservableList<ShopHintItemModel> hintItemList;
    public ObservableList<ShopHintItemModel> HintItemList
    {
        get { return hintItemList; }
        set { SetProperty(ref hintItemList, value); }
    }

    private ObservableList<ShopItemModel> adHintItemList;
    public ObservableList<ShopItemModel> AdHintItemList
    {
        get { return adHintItemList; }
        set { SetProperty(ref adHintItemList, value); }
    }

    private bool enableAdShop;
    public bool EnableAdShop
    {
        get { return enableAdShop; }
        set { SetProperty(ref enableAdShop, value); }
    }

    public bool IsGooglePlay
    {
        get { return true; }
    }

    private bool enableContantPackage;
    public bool EnableContantPackage
    {
        get { return enableContantPackage; }
        set { SetProperty(ref enableContantPackage, value); }
    }


    /// <summary>
    /// The shop entry of type ConstantPackage, built in SetShopItemListData. It is null when no
    /// such entry exists. If several exist, the last one enumerated is kept.
    /// </summary>
    private GamePackageItemModel characterPackage;
    public ICommand BackCommand
    {
        get;
        private set;
    }

    public ICommand ChangeTabCommand
    {
        get;
        private set;
    }

    // Use this for initialization
    void Start()
    {
        // The lists must exist before LoadData adds to them. Assigning the fields directly raises
        // no change notification, because the source is not registered yet.
        diamondItemList = new ObservableList<ShopCurrencyItemModel>();
        packageItemList = new ObservableList<GamePackageItemModel>();
        hintItemList = new ObservableList<ShopHintItemModel>();
        adHintItemList = new ObservableList<ShopItemModel>();

        BackCommand = new RelayCommand(OnBack);

        // pendingList must exist before any PackageFlag change reaches
        // OnReplyPaymentStatePropertyChanged.
        pendingList = new List<GamePackageItemModel>();

        ChangeTabCommand = new RelayCommand(ChangeTab);
        // LoadData runs before AddSource, so bindings see already filled lists and a set
        // characterPackage.
        LoadData();

        // Binding resource
        BindUtility.AddSource(this, bindName);

        // EnterPanel and ExitPanel run when the "ShopPanel" screen state is entered or left; they
        // attach and detach the purchase reply handler.
        ScreenStates.RegisterStateEvent("ShopPanel", EnterPanel, ExitPanel);

        PlayerMessage playerMsg = PlayerCharacter.Instance.PlayerMsg;
        playerMsg.PropertyChanged += OnReplyPlayerMsgPropertyChanged;
        // PackageFlag changes remove bought packages, and OwnMonthCard changes remove the monthly
        // card package.
        playerMsg.PaymentState.PropertyChanged += OnPaymentStatePropertyChanged;
        playerMsg.FreeRewardState.PropertyChanged += OnFreeRewardStatePropertyChanged;
        Localization.Instance.LanguageChanged += Instance_LanguageChanged;
        // The store service may not exist, so its init event is subscribed only when an instance
        // is present.
        var PSM = ServiceProviderManager.Instance;
        if (PSM != null)
        {
            PSM.StoreInitCompleted += OnStoreInitCompleted;
        }

        // characterPackage is only known after LoadData, so its binding source is added last and
        // only when a ConstantPackage entry was found.
        if (characterPackage != null)
        {
            BindUtility.AddSource(characterPackage, PackageBindName);
        }
    }

    /// <summary>
    /// Reverses every subscription made in Start and in the constant package registration.
    /// Otherwise the publishers would keep invoking handlers on this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        var PSM = ServiceProviderManager.Instance;
        if (PSM != null)
        {
            PSM.StoreInitCompleted -= OnStoreInitCompleted;
        }

        BindUtility.RemoveSource(this);

        ScreenStates.UnregisterStateEvent("ShopPanel", EnterPanel, ExitPanel);
        Localization.Instance.LanguageChanged -= Instance_LanguageChanged;
        PlayerCharacter.Instance.PlayerMsg.PropertyChanged -= OnReplyPlayerMsgPropertyChanged;
        PlayerCharacter.Instance.PlayerMsg.PaymentState.PropertyChanged -= OnPaymentStatePropertyChanged;
        PlayerCharacter.Instance.PlayerMsg.FreeRewardState.PropertyChanged -= OnFreeRewardStatePropertyChanged;
        if (characterPackage != null)
        {
            BindUtility.RemoveSource(characterPackage);
        }
    }

    #region Private
    /// <summary>
    /// Fills the three item lists first, then the package list from BagManager. A monthly card is
    /// skipped when the player already owns one. A normal shop package is added only if its
    /// category bit is clear in PackageFlag: with PackageFlag 0b0100, a category of 0b0100 gives a
    /// nonzero AND and is left out, while 0b0010 gives 0 and is added.
    /// </summary>
    private void LoadData()
    {
        BagManager bagManager = BagManager.Instance;

        SetShopItemListData();

        var message = PlayerCharacter.Instance.PlayerMsg;

        foreach (var item in bagManager.PackageItemList)
        {
            if (item.NestPackageItemData.ItemCategory == PackageCategoryFlag.MonthlyCard && message.FreeRewardState.OwnMonthCard)
            {
                continue;
            }

            if (item.ItemShopType == ShopType.NormalShop && (message.PaymentState.PackageFlag & item.NestPackageItemData.ItemCategory) == 0)
            {
                packageItemList.Add(item);
            }
        }

        // Buy commands are wired only after every list is filled, so only items present at this
        // point get a BuyCommand.
        InitItemBuyCommand();
    }

    /// <summary>
    /// Drops each listed package whose category bit is now set in PackageFlag, meaning it was
    /// bought. Items are collected first and removed afterwards to avoid changing the list during
    /// enumeration. The explicit notification refreshes views bound to the property itself.
    /// </summary>
    private void OnReplyPaymentStatePropertyChanged()
    {
        pendingList.Clear();
        foreach (var item in PackageItemList)
        {
            if ((PlayerCharacter.Instance.PlayerMsg.PaymentState.PackageFlag & item.NestPackageItemData.ItemCategory) != 0)
            {
                pendingList.Add(item);
            }
        }

        foreach (var item in pendingList)
        {
            PackageItemList.Remove(item);
        }

        NotifyPropertyChanged("PackageItemList");
    }

    private void OnPaymentStatePropertyChanged(object obj, string propertyName)
    {
        // Only PackageFlag changes affect the package list; all other payment state properties are
        // ignored.
        if (propertyName == "PackageFlag")
        {
            OnReplyPaymentStatePropertyChanged();
        }
    }

    private void OnFreeRewardStatePropertyChanged(object obj, string propertyName)
    {
        FreeRewardStateMessage fmsg = PlayerCharacter.Instance.PlayerMsg.FreeRewardState;

        // Acts only when OwnMonthCard turns true, removing the first monthly card package if one
        // is listed.
        if (propertyName == "OwnMonthCard")
        {
            if (fmsg.OwnMonthCard == true)
            {
                GamePackageItemModel mcPackage = packageItemList.FirstOrDefault(
                    x => x.NestPackageItemData.ItemCategory == PackageCategoryFlag.MonthlyCard);
                if (mcPackage != null)
                {
                    packageItemList.Remove(mcPackage);
                }
            }
        }
    }

    private void OnReplyPlayerMsgPropertyChanged(object obj, string propertyName)
    {
        // Diamond refreshes currency and ad items. Hint, Step and Still each refresh hint and ad
        // items. Any other property name is ignored.
        switch (propertyName)
        {
            case "Diamond":
                foreach (var item in this.DiamondItemList)
                {
                    item.NotifyOwnerChanged();
                }
                foreach (var item in adHintItemList)
                {
                    item.NotifyOwnerChanged();
                }
                break;
            case "Hint":
                foreach (var item in this.HintItemList)
                {
                    item.NotifyOwnerChanged();
                }
                foreach (var item in adHintItemList)
                {
                    item.NotifyOwnerChanged();
                }
                break;
            case "Step":
                foreach (var item in this.HintItemList)
                {
                    item.NotifyOwnerChanged();
                }
                foreach (var item in adHintItemList)
                {
                    item.NotifyOwnerChanged();
                }
                break;
            case "Still":
                foreach (var item in this.HintItemList)
                {
                    item.NotifyOwnerChanged();
                }
                foreach (var item in adHintItemList)
                {
                    item.NotifyOwnerChanged();
                }
                break;
        }
    }

    /// <summary>
    /// Handles a purchase reply. A failure does nothing. On success it plays the coin sound, looks
    /// up the shop entry by id (an unknown id stops here) and recomputes the constant package flag
    /// from the current PackageFlag. It then shows the bought item popup for currency, hint and
    /// package items.
    /// </summary>
    private void OnReplyBuyShopItemEvent(InventoryResult result, int id, string error)
    {
        if (result != InventoryResult.Success)
        {
            return;
        }

        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
        }

        GameDataSet dataSet = GameDataSet.Instance;
        ShopItemData shopItemData = dataSet.GetShopItemData(id);
        if (shopItemData == null) return;

        UpdateContantPackageState();

        if (shopItemData.ItemRef.ItemType == ItemType.Currency)
        {
            var currencyItemData = GameDataSet.Instance.GetCurrencyItemData(shopItemData.ItemRef.ItemID);

            if (currencyItemData == null)
                return;

            // A currency purchase also builds a reward model for one unit of that item and calls
            // RewardItemIdentify on it before the popup shows.
            RewardItemModel item = new RewardItemModel();
            item.SetRewardItemInfo(ItemType.Currency, shopItemData.ItemRef.ItemID, 1);
            item.RewardItemIdentify();
            NewCollectItemViewModel.Instance.EnableNewBoughtItem(currencyItemData.IconName,
                                                                      currencyItemData.Name,
                                                                      currencyItemData.Amount,
                                                                      currencyItemData.Description);
        }
        else if (shopItemData.ItemRef.ItemType == ItemType.Hint)
        {
            var hintItemData = dataSet.GetHintItemData(shopItemData.ItemRef.ItemID);
            NewCollectItemViewModel.Instance.EnableNewBoughtItem(hintItemData.IconName,
                                                                      hintItemData.Name,
                                                                      hintItemData.Amount,
                                                                      hintItemData.Description);
        }
        else if (shopItemData.ItemRef.ItemType == ItemType.Package)
        {
            var packageItemData = dataSet.GetPackageItemData(shopItemData.ItemRef.ItemID);
            // A monthly card purchase shows no popup. Other packages show one with an amount of 0.
            if (packageItemData.ItemCategory == PackageCategoryFlag.MonthlyCard)
            {
                return;
            }

            NewCollectItemViewModel.Instance.EnableNewBoughtItem(packageItemData.IconName,
                                                                      packageItemData.Name,
                                                                      0,
                                                                      packageItemData.Description);
        }
    }

    /// <summary>
    /// Splits the shop data dictionary by type. ConstantPackage becomes characterPackage.
    /// NormalShop currency and hint entries go to their lists, in dictionary enumeration order.
    /// AdHint entries are skipped here, because ad items are taken as ready models from
    /// BagManager.AdsPowerUpItemDic.
    /// </summary>
    private void SetShopItemListData()
    {
        Dictionary<int, ShopItemData> dic = GameDataSet.Instance.shopItemDataDictionary;
        ShopCurrencyItemModel currencyItem = null;
        CurrencyItemData currencyItemData = null;
        GameDataSet DataSet = GameDataSet.Instance;
        HintItemData hintItemData = null;
        ShopHintItemModel hintItem = null;
        foreach (KeyValuePair<int, ShopItemData> item in dic)
        {
            if (item.Value.Type == ShopType.ConstantPackage)
            {
                var packageItemData = DataSet.GetPackageItemData(item.Value.ItemRef.ItemID);
                characterPackage = new GamePackageItemModel(item.Key, item.Value, packageItemData);
            }

            if (item.Value.Type == ShopType.NormalShop)
            {
                switch (item.Value.Category)
                {
                    case ItemType.Currency:
                        currencyItemData = DataSet.GetCurrencyItemData(item.Value.ItemRef.ItemID);
                        currencyItem = new ShopCurrencyItemModel(item.Key, item.Value, currencyItemData);
                        diamondItemList.Add(currencyItem);
                        break;
                    case ItemType.Hint:
                        hintItemData = DataSet.GetHintItemData(item.Value.ItemRef.ItemID);
                        hintItem = new ShopHintItemModel(item.Key, item.Value, hintItemData);
                        hintItemList.Add(hintItem);
                        break;
                    case ItemType.AdHint:
                        break;
                }
            }
        }
        foreach (KeyValuePair<string, ShopItemModel> item in BagManager.Instance.AdsPowerUpItemDic)
        {
            adHintItemList.Add(item.Value);
        }

        // Runs after the loop because characterPackage is only final once every entry has been
        // seen.
        UpdateContantPackageState();
    }

    /// <summary>
    /// Offers the constant package only when it exists and is not bought. If it is null, the result
    /// is false. If PackageFlag 0b0011 is ANDed with category 0b0001, the result is nonzero, the
    /// package is bought and the value is false. If the AND is 0, the value is true.
    /// </summary>
    private void UpdateContantPackageState()
    {
        if (characterPackage == null)
        {
            EnableContantPackage = false;
        }
        else if ((PlayerCharacter.Instance.PlayerMsg.PaymentState.PackageFlag & characterPackage.NestPackageItemData.ItemCategory) != 0)
        {
            EnableContantPackage = false;
        }
        else
        {
            EnableContantPackage = true;
        }
    }

    private void InitItemBuyCommand()
    {
        foreach (var item in diamondItemList)
        {
            // Copying the loop variable gives each lambda its own item, whatever the foreach
            // capture rules of the compiler.
            var currentItem = item;
            item.BuyCommand = new RelayCommand(() =>
            {
                BuyShopItem(currentItem);
            });
        }

        foreach (var item in packageItemList)
        {
            var currentItem = item;
            item.BuyCommand = new RelayCommand(() =>
            {
                BuyShopItem(currentItem);
            });
        }

        foreach (var item in hintItemList)
        {
            var currentItem = item;
            item.BuyCommand = new RelayCommand(() =>
            {
                BuyShopItem(currentItem);
            });
        }

        foreach (var item in adHintItemList)
        {
            var currentItem = item;
            item.BuyCommand = new RelayCommand(() =>
            {
                BuyShopItem(currentItem);
            },
            (item as IAdShopItemModel).CanBuyItem);
        }

        if (characterPackage != null)
        {
            var currentItem = characterPackage;
            characterPackage.BuyCommand = new RelayCommand(() =>
            {
                BuyShopItem(currentItem);
            });
        }
    }

    private void OnBack()
    {
        PlayChangePanelAudio();

        ScreenManager.Instance.ExitCurrentMenu();
    }

    /// <summary>
    /// Subscribes to purchase replies only while the shop is shown. EnableAdShop follows
    /// GlobalManager.enterAdShop, and that flag is cleared right after reading, so a request to
    /// open on the ad tab applies to one entry only.
    /// </summary>
    private void EnterPanel()
    {
        var clientService = ClientService.Instance;
        if (ClientService.Instance != null)
        {
            clientService.ReplyBuyShopItemEvent += OnReplyBuyShopItemEvent;
        }

        canPlayTabAudio = true;

        var gmi = GlobalManager.Instance;
        if (gmi.enterAdShop)
        {
            EnableAdShop = true;
        }
        else
        {
            EnableAdShop = false;
        }

        gmi.enterAdShop = false;
    }

    private void ExitPanel()
    {
        var clientService = ClientService.Instance;
        if (clientService != null)
        {
            clientService.ReplyBuyShopItemEvent -= OnReplyBuyShopItemEvent;
        }
        canPlayTabAudio = false;
    }

    /// <summary>
    /// Plays the confirm sound even for a null item. The purchase is handed to BagManager, and its
    /// result comes back later through OnReplyBuyShopItemEvent.
    /// </summary>
    private void BuyShopItem(ShopItemModel currentItem)
    {
        PlayConfirmAudio();

        if (currentItem == null)
            return;

        if (BagManager.Instance != null)
        {
            BagManager.Instance.BuyShopItem(currentItem);
        }
    }

    /// <summary>
    /// Every list and the constant package refresh their localized text when the language changes.
    /// </summary>
    private void Instance_LanguageChanged()
    {
        foreach (var item in this.DiamondItemList)
        {
            item.LanguageChanged();
        }

        foreach (var item in PackageItemList)
        {
            item.LanguageChanged();
        }

        foreach (var item in this.hintItemList)
        {
            item.LanguageChanged();
        }

        foreach (var item in this.adHintItemList)
        {
            item.LanguageChanged();
        }
        if (characterPackage != null)
        {
            characterPackage.LanguageChanged();
        }
    }

    private void PlayChangePanelAudio()
    {
        // Audio
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.ChangePanel);
        }
    }

    private void PlayConfirmAudio()
    {
        // Audio
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }

    /// <summary>
    /// Passes store readiness to the diamond, package and hint items. Ad items and characterPackage
    /// are not notified here.
    /// </summary>
    private void OnStoreInitCompleted()
    {
        foreach (var item in this.DiamondItemList)
        {
            item.OnStoreInitCompleted();
        }

        foreach (var item in PackageItemList)
        {
            item.OnStoreInitCompleted();
        }

        foreach (var item in this.hintItemList)
        {
            item.OnStoreInitCompleted();
        }
    }

    /// <summary>
    /// Flips between the normal and ad tabs, which the view selects from EnableAdShop.
    /// </summary>
    private void ChangeTab()
    {
        PlayConfirmAudio();
        EnableAdShop = !EnableAdShop;
    }
    #endregion
}
