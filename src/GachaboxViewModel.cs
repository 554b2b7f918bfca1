/*
 * Drives the gachabox dialog, which has a gachabox tab and a monthly card tab; inside the gachabox
 * tab, swipes switch between a free box panel and a paid one. Start reads the free box config and
 * the player's free reward state, then opens the gachabox tab. Changes to that state raise notices
 * for the properties computed from it and update the red point. Free box claims and purchases go
 * to the server, and a successful open reply shows the received item in the new item popup.
 */
using System;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.Platform;
using Gravity.DOB;

public class GachaboxViewModel : BindableMonoBehaviour
{
    const string BindingName = "GachaboxViewModel";

    /// <summary>
    /// Assigned in the inspector; its monthly card award state feeds the red point.
    /// </summary>
    public MonthlyViewModel monthlyCard;

    /// <summary>
    /// Shop item id used for the paid box and its price text; serialized, so an inspector value
    /// replaces this default.
    /// </summary>
    public int paymentGachaboxShopId = 22;
    FreeRewardStateMessage rewardMessage;

    GachaboxConfig freeGachaboxConfig;

    bool enableCard;
    public bool EnableCard 
    {
        get { return enableCard; }
        set { SetProperty(ref enableCard, value, "EnableCard"); }
    }

    bool enableGachabox;
    public bool EnableGachabox
    {
        get { return enableGachabox; }
        set { SetProperty(ref enableGachabox, value, "EnableGachabox"); }
    }

    bool enableFreeGachabox;
    public bool EnableFreeGachabox 
    {
        get { return enableFreeGachabox; }
        set { SetProperty(ref enableFreeGachabox, value, "EnableFreeGachabox"); }
    }

    bool enableRedPoint;
    public bool EnableRedPoint 
    {
        get { return enableRedPoint; }
        set { SetProperty(ref enableRedPoint, value, "EnableRedPoint"); }
    }

    /// <summary>
    /// Read straight from the reward state, so it has no change notice of its own;
    /// OnRewardMessagePropertyChanged raises it.
    /// </summary>
    public bool EnableFreeGachaboxFlag 
    {
        get { return rewardMessage.FreeGachaboxFlag; }
    }

    /// <summary>
    /// Fills localized format 1152 with the player's star count and the free box config's required
    /// stars.
    /// </summary>
    public string FreeGahcaboxStarFormat 
    {
        get 
        {
            string format = Localization.Instance.Get(1152);
            return string.Format(format, rewardMessage.GachaboxStarNumber, freeGachaboxConfig.StarNumber);
        }
    }

    /// <summary>
    /// Prefers the store's localized price for the product; when that is empty it falls back to the
    /// shop data's price description, and without a service provider it returns an empty string.
    /// </summary>
    public string PaymentFormat
    {
        get 
        {
            ServiceProviderManager serMgr = ServiceProviderManager.Instance;
            ShopItemData itemData = GameDataSet.Instance.GetShopItemData(paymentGachaboxShopId);
            if(serMgr != null)
            {
                string format = serMgr.GetLocalizedPriceString(itemData.ProductID);
                if (string.IsNullOrEmpty(format))
                {
                    return itemData.PriceDesc.ToString();
                }
                return format ;
            }
            return string.Empty;
        }
    }

    public ICommand GachaboxCommand
    {
        get;
        private set;
    }

    public ICommand CardCommand
    {
        get;
        private set;
    }

    public ICommand FreeGachaboxCommand
    {
        get;
        private set;
    }

    public ICommand PaymentCommand
    {
        get;
        private set;
    }

    public ICommand CloseCommand
    {
        get;
        private set;
    }

    public ICommand SwipeLeftCommand
    {
        get;
        private set;
    }

    public ICommand SwipeRightCommand
    {
        get;
        private set;
    }

    void Start()
    {
        freeGachaboxConfig = GameDataSet.Instance.GetGachabox(GachaboxType.NormalA).Config;
        rewardMessage = PlayerCharacter.Instance.PlayerMsg.FreeRewardState;
        GachaboxCommand = new RelayCommand(this.OpenGachabox);
        CardCommand = new RelayCommand(this.OpenCard);
        SwipeLeftCommand = new RelayCommand(this.SwipeLeft);
        SwipeRightCommand = new RelayCommand(this.SwipeRight);
        FreeGachaboxCommand = new RelayCommand(ClaimFreeGachabox);
        PaymentCommand = new RelayCommand(PaymentGachabox);
        CloseCommand = new RelayCommand(CloseMessagebox);
        BindUtility.AddSource(this, GachaboxViewModel.BindingName);

        rewardMessage.PropertyChanged += OnRewardMessagePropertyChanged;
        ClientService.Instance.ReplyOpenGachaboxEvent += this.OnReplyOpenGachaboxEvent;

        this.OpenGachabox();
    }

    void OnDestroy()
    {
        if (rewardMessage != null)
        {
            rewardMessage.PropertyChanged -= OnRewardMessagePropertyChanged;
        }
        ClientService.Instance.ReplyOpenGachaboxEvent -= this.OnReplyOpenGachaboxEvent;
        BindUtility.RemoveSource(this);
    }

    void SwipeLeft()
    {       
        EnableFreeGachabox = true;
    }

    void SwipeRight()
    {

        EnableFreeGachabox = false;
    }

    /// <summary>
    /// Recomputes the red point before closing so the entry badge is current.
    /// </summary>
    void CloseMessagebox()
    {
        //Check red point;
        EnableRedPoint = CheckRedPoint();
        MessageBoxManager.Instance.Close("GachaboxMessageBox");
    }

    /// <summary>
    /// Without the free flag, localized string 1162 is shown as a toast and no request is sent.
    /// </summary>
    void ClaimFreeGachabox()
    {
        if (!EnableFreeGachaboxFlag)
        {
            ToastViewModel toast = InstanceManager.Instance.toast;
            string msg = Localization.Instance.Get(1162);
            toast.ShowGeneralText(msg);
            return;
        }
        ClientService.Instance.ServerService.OpenGachabox(GachaboxType.NormalA);
    }

    void PaymentGachabox()
    {
        ClientService.Instance.ServerService.BuyShopItem(paymentGachaboxShopId);
    }

    /// <summary>
    /// Only the two fields behind the computed properties trigger notices and a red point update.
    /// </summary>
    void OnRewardMessagePropertyChanged(object obj, string propertyName)
    {
        if (propertyName == "FreeGachaboxFlag" || propertyName == "GachaboxStarNumber")
        {
            NotifyPropertyChanged("EnableFreeGachaboxFlag");
            NotifyPropertyChanged("FreeGahcaboxStarFormat");

            EnableRedPoint = CheckRedPoint();
        }
    }

    /// <summary>
    /// Also resets the panel to the free box.
    /// </summary>
    void OpenGachabox()
    {
        EnableGachabox = true;
        EnableCard = false;

        EnableFreeGachabox = true;

        EnableRedPoint = CheckRedPoint();
    }

    void OpenCard()
    {
        EnableGachabox = false;
        EnableCard = true;

        EnableRedPoint = CheckRedPoint();
    }

    /// <summary>
    /// Builds a reward model from the reply's type, id and amount to get the icon, name and
    /// description for the popup.
    /// </summary>
    void OnReplyOpenGachaboxEvent(GachaboxResult result, GachaboxReplyMessage replyMsg)
    {
        if (result != GachaboxResult.Success)
        {
            return;
        }

        NewCollectItemViewModel newItemView = NewCollectItemViewModel.Instance;
        RewardItemModel newRewardItem = new RewardItemModel();
        newRewardItem.SetRewardItemBaseInfo(replyMsg.ItemType, replyMsg.ItemID, replyMsg.Amount);
        newItemView.EnableNewBoughtItem(newRewardItem.IconName, newRewardItem.Name, newRewardItem.Count, newRewardItem.Desc);

        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
        }
    }

    /// <summary>
    /// The red point shows when a free box is claimable or the monthly card award is ready.
    /// </summary>
    bool CheckRedPoint()
    {
        return EnableFreeGachaboxFlag || monthlyCard.CanGetMonthCardAward;
    }
}
