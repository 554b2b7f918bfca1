/*
 * Backs the gift-package message box for shop item shopID and package packageItemID. Start builds
 * a package model from shop and package data, splits its rewards into two featured items and a
 * bound list of the rest, and wires the close and buy commands. CheckFatherGift decides whether
 * the main menu shows the gift entry; it runs at Start and on every payment state change. Update
 * opens the box by itself at most once while GameStateManager's fatherGiftPop stays unset, and
 * only after loading, within the offer period and when the gift was not viewed today.
 */
using Gravity;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;

public class FatherGiftViewModel : BindableMonoBehaviour
{
    private const string BindName = "FatherGiftViewModel";

    /// <summary>
    /// Used to fetch shop data in Start. At run time it is also the ID that BuyCommand sends and
    /// that the purchase reply is matched against.
    /// </summary>
    public int shopID = 12;

    /// <summary>
    /// Read only in Start, to fetch the package data.
    /// </summary>
    public string packageItemID = "FatherGiftBag";


    private GamePackageItemModel itemModel;
    private RewardItemModel specialRewardItem;
    private RewardItemModel specialRewardBItem;
    private Localization localizationInstance;
    private PaymentStateMessage paymentStateMsg;
    private ObservableList<RewardItemModel> rewardItemList;


    public ObservableList<RewardItemModel> RewardItemList
    {
        get { return rewardItemList; }
        set { this.SetProperty(ref rewardItemList, value, "RewardItemList"); }
    }

    public string SpecialItemIcon
    {
        get { return this.specialRewardItem.IconName; }
    }

    public string SpecialBItemIcon
    {
        get { return this.specialRewardBItem.IconName; }
    }

    public string SpecialItemDesc
    {
        get { return localizationInstance.Get(1055); }
    }

    public string PaymentFormat
    {
        get { return this.itemModel.PaymentFormat; }
    }

    public string OriginalPayment
    {
        get
        {
            return localizationInstance.Get(1056);
        }
    }

    /// <summary>
    /// Buying is enabled while the NewSpringDiscounts bit is clear in PackageFlag. The same bit
    /// hides the menu entry in CheckFatherGift and stops the automatic pop-up.
    /// </summary>
    public bool EnableBuy
    {
        get
        {
            return (this.paymentStateMsg.PackageFlag & PackageCategoryFlag.NewSpringDiscounts) == 0;
        }
    }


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

    void Start()
    {
        this.paymentStateMsg = PlayerCharacter.Instance.PlayerMsg.PaymentState;
        var shopItem = GameDataSet.Instance.GetShopItemData(shopID);
        var packageItem = GameDataSet.Instance.GetPackageItemData(this.packageItemID);

        this.itemModel = new GamePackageItemModel(this.shopID, shopItem, packageItem);

        // RewardList must hold at least two entries. The first two become the featured items and
        // are removed from the copied list, so RewardItemList shows only the remaining rewards.
        this.specialRewardItem = this.itemModel.RewardList[0];
        this.specialRewardBItem = this.itemModel.RewardList[1];

        this.rewardItemList = new ObservableList<RewardItemModel>();
        this.rewardItemList.AddRange(this.itemModel.RewardList);
        this.rewardItemList.Remove(specialRewardItem);
        this.rewardItemList.Remove(specialRewardBItem);

        this.CloseCommand = new RelayCommand(() =>
        {
            MessageBoxManager.Instance.Close("FatherGiftMessageBox", true);
        });

        this.BuyCommand = new RelayCommand(() =>
        {
            ClientService.Instance.ServerService.BuyShopItem(shopID);
        });

        BindUtility.AddSource(this, FatherGiftViewModel.BindName);

        this.paymentStateMsg.PropertyChanged += OnPaymentStateMsgPropertyChanged;
        this.localizationInstance = Localization.Instance;
        this.localizationInstance.LanguageChanged += Instance_LanguageChanged;

        this.CheckFatherGift();
        ClientService.Instance.ReplyBuyShopItemEvent += OnReplyBuyShopItemEvent;
    }

    void OnDestroy()
    {
        ClientService.Instance.ReplyBuyShopItemEvent -= OnReplyBuyShopItemEvent;

        if (this.localizationInstance != null)
        {
            this.localizationInstance.LanguageChanged -= Instance_LanguageChanged;
        }

        if (paymentStateMsg != null)
        {
            this.paymentStateMsg.PropertyChanged -= OnPaymentStateMsgPropertyChanged;
        }

        BindUtility.RemoveSource(this);
    }

   
    /// <summary>
    /// The session flag is set before the offer checks. The checks therefore run only on the first
    /// frame after loading, whatever their outcome, and an offer that is closed or already viewed
    /// is not retried later.
    /// </summary>
    void Update()
    {
        if (!SceneChangeController.Instance.CheckLoadDone())
        {
            return;
        }

        if (GameStateManager.Instance.fatherGiftPop)
        {
            return;
        }

        GameStateManager.Instance.fatherGiftPop = true;
        if((PlayerCharacter.Instance.PlayerMsg.PaymentState.PackageFlag & PackageCategoryFlag.NewSpringDiscounts) != 0)
        {
            return;
        }

        var currentTime = TimeUtility.Now();
        if (this.itemModel.NestPackageItemData.Period.StartDate > currentTime || this.itemModel.NestPackageItemData.Period.EndDate < currentTime)
        {
            return;
        }

        // FatherPackageTime is compared with now by calendar day, so a gift viewed earlier today
        // does not pop up again.
        if(TimeUtility.IsSameDay(TimeUtility.Now(), PlayerCharacter.Instance.PlayerMsg.FatherPackageTime))
        {
            return;
        }


        ClientService.Instance.ServerService.ViewFatherGift();
        MessageBoxManager.Instance.Open("FatherGiftMessageBox", new MessageBoxManager.MessageBoxArgs());
    }


    private void Instance_LanguageChanged()
    {
        this.NotifyPropertyChanged("PaymentFormat");
        this.NotifyPropertyChanged("OriginalPayment");
        this.NotifyPropertyChanged("SpecialItemDesc");
    }

    /// <summary>
    /// Any payment state change can flip the purchase bit, so both bindings and the menu entry are
    /// refreshed without checking which property changed.
    /// </summary>
    private void OnPaymentStateMsgPropertyChanged(object sender, string propertyName)
    {
        this.NotifyPropertyChanged("EnableBuy");
        this.NotifyPropertyChanged("PaymentFormat");

        this.CheckFatherGift();
    }

    
    /// <summary>
    /// Replies for other shop items share this event and are ignored. Only a successful purchase of
    /// shopID closes the box and shows the first featured reward, with a fixed description key.
    /// </summary>
    private void OnReplyBuyShopItemEvent(InventoryResult result, int shopItemID, string errorMsg)
    {
        if (shopItemID != this.shopID)
        {
            return;
        }

        if (result != InventoryResult.Success)
        {
            return;
        }

        this.CloseCommand.Execute();

        var rewardItemViewModel = NewCollectItemViewModel.Instance;

        if (this.specialRewardItem != null)
        {
            var desc = "FatherGift_GetAvaterDesc";
            rewardItemViewModel.EnableNewCharacterItem(specialRewardItem.IconName, specialRewardItem.Name, specialRewardItem.Count, desc);
        }
    }



    /// <summary>
    /// The entry is cleared first, so every early return leaves it hidden. If the end date is not
    /// after the start date, the entry stays hidden. Otherwise it shows when now lies between the
    /// two dates, inclusive, and the purchase bit is clear.
    /// </summary>
    private void CheckFatherGift()
    {
        var mainMenu = InstanceManager.Instance.mainMenu;
        mainMenu.EnableFatherGift = false;

        var validPeriod = this.itemModel.NestPackageItemData.Period;
        if (validPeriod.EndDate <= validPeriod.StartDate)
        {
            mainMenu.EnableFatherGift = false;
            return;
        }

        var currentTime = TimeUtility.Now();
        if (currentTime < validPeriod.StartDate || currentTime > validPeriod.EndDate)
        {
            mainMenu.EnableFatherGift = false;
            return;
        }

        if ((PlayerCharacter.Instance.PlayerMsg.PaymentState.PackageFlag & PackageCategoryFlag.NewSpringDiscounts) != 0)
        {
            mainMenu.EnableFatherGift = false;
            return;
        }

        mainMenu.EnableFatherGift = true;
    }
}
