/*
 * Exposes the player's month card to the UI: whether it is owned, how many days remain and whether
 * today's reward can be claimed. All of these are derived from the free reward state message and
 * the month card table. The commands send the player to the shop or request the daily claim.
 * Replies to a purchase of MonthCardShopID or to a claim open the reward pop-up. Changes to the
 * card's ownership or timing re-announce the derived properties and may light the gachabox red
 * point.
 */
using System;
using Gravity;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class MonthlyViewModel : BindableMonoBehaviour
{
    private const string BindingName = "MonthlyViewModel";
    private FreeRewardStateMessage rewardMessage;
    private MonthCardData monthCardData;

    public int MonthCardShopID = 21;

    public GachaboxViewModel gachabox;

    public bool IsOwnMonthCard
    {
        get { return rewardMessage.OwnMonthCard; }
    }

    /// <summary>
    /// Counts whole days since the start date, with the start day itself counted as used. For
    /// example, a 30-day card started 10 days ago gives 30 - 10 - 1 = 19. A negative result is held
    /// at 0.
    /// </summary>
    public int RemainDay
    {
        get
        {
            if (IsOwnMonthCard)
            {
                return Mathf.Max(0,
                    monthCardData.Days - (DateTime.Today - rewardMessage.MonthCardStartTime).Days - 1);
            }
            return 0;
        }
    }

    public string RemainDayDesc
    {
        get
        {
            if (IsOwnMonthCard)
            {
                string format = Localization.Instance.Get(1141);
                return string.Format(format, RemainDay);
            }
            return Localization.Instance.Get(1142);
        }
    }

    /// <summary>
    /// Claimable when the card is owned and the last claim was not today. Returns false until Start
    /// has fetched the state message.
    /// </summary>
    public bool CanGetMonthCardAward
    {
        get
        {
            if (rewardMessage == null)
            {
                return false;
            }
            return IsOwnMonthCard &&
                !TimeUtility.IsSameDay(rewardMessage.LastMonthCardClaimTime, DateTime.Now);
        }
    }


    public string Price
    {
        get { return string.Empty; }
    }


    public ICommand GotoShopCommand
    {
        get;
        private set;
    }

    public ICommand GetMonthCardRewardCommand
    {
        get;
        private set;
    }


    void Start()
    {
        monthCardData = GameDataSet.Instance.monthCardData;
        rewardMessage = PlayerCharacter.Instance.PlayerMsg.FreeRewardState;

        // Each command's second argument is its can-execute check: shopping is allowed only
        // without a card, and claiming only when a reward is due.
        this.GotoShopCommand = new RelayCommand(
            () => { BuyCard(); },
            () => { return !this.IsOwnMonthCard; }
        );

        this.GetMonthCardRewardCommand = new RelayCommand(
            () => { ClaimCard(); },
            () => { return this.CanGetMonthCardAward; }
        );



        BindUtility.AddSource(this, BindingName);
        rewardMessage.PropertyChanged += OnRewardMessagePropertyChanged;


        var clientService = ClientService.Instance;

        clientService.ReplyClaimMonthCardRewardEvent += ReplyClaimMonthCardRewardEvent;
        clientService.ReplyBuyShopItemEvent += OnReplyBuyShopItemEvent;

        // This view model only switches the red point on and never clears it, so a point already
        // lit for another reason stays lit.
        gachabox.EnableRedPoint = gachabox.EnableRedPoint || CanGetMonthCardAward;
    }

    void OnDestroy()
    {
        var clientService = ClientService.Instance;

        clientService.ReplyClaimMonthCardRewardEvent -= ReplyClaimMonthCardRewardEvent;
        clientService.ReplyBuyShopItemEvent -= OnReplyBuyShopItemEvent;


        if (rewardMessage != null)
        {
            rewardMessage.PropertyChanged -= OnRewardMessagePropertyChanged;
        }
        BindUtility.RemoveSource(this);
    }

    private void BuyCard()
    {
        ScreenManager.Instance.EnterMenu("ShopPanel");
    }

    private void ClaimCard()
    {
        ClientService.Instance.ServerService.ClaimMonthCardReward();
    }

    /// <summary>
    /// Only these three card fields affect the derived values. Other changes to the reward state
    /// are ignored.
    /// </summary>
    private void OnRewardMessagePropertyChanged(object obj, string propertyName)
    {
        if (propertyName == "OwnMonthCard" ||
            propertyName == "MonthCardStartTime" ||
            propertyName == "LastMonthCardClaimTime")
        {
            this.NotifyPropertyChanged("RemainDayDesc");
            this.NotifyPropertyChanged("IsOwnMonthCard");
            this.NotifyPropertyChanged("CanGetMonthCardAward");

            this.gachabox.EnableRedPoint = this.gachabox.EnableRedPoint || this.CanGetMonthCardAward;
        }
    }

    /// <summary>
    /// Replies for other shop items share this event and are ignored. A successful card purchase
    /// shows the first initial reward from the table.
    /// </summary>
    private void OnReplyBuyShopItemEvent(InventoryResult result, int shopID, string error)
    {
        if(shopID != this.MonthCardShopID)
        {
            return;
        }

        if(result != InventoryResult.Success)
        {
            return;
        }
        var newBoughtItemViewModel = NewCollectItemViewModel.Instance;
        var rewards = this.monthCardData.InitRewards;
        var itemModel = new RewardItemModel(rewards.FirstOrDefault());

        newBoughtItemViewModel.EnableNewBoughtItem(
            itemModel.IconName,
            itemModel.Name,
            itemModel.Count,
            itemModel.Desc
        );
    }

    /// <summary>
    /// Shows the first daily reward from the table, and plays the coin sound only if the audio
    /// manager exists.
    /// </summary>
    private void ReplyClaimMonthCardRewardEvent(MonthCardRewardResult result)
    {
        if (result != MonthCardRewardResult.Success)
            return;

        var newBoughtItemViewModel = NewCollectItemViewModel.Instance;
        var rewards = this.monthCardData.Rewards;
        var itemModel = new RewardItemModel(rewards.FirstOrDefault());

        newBoughtItemViewModel.EnableNewBoughtItem(
            itemModel.IconName,
            itemModel.Name,
            itemModel.Count,
            itemModel.Desc
        );

        if (GameAudioManager.GetInstance() != null)
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
        }
    }
}
