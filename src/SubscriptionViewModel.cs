/*
 * Shows one subscription item's rewards and status and can start that subscription. Start takes
 * the first entry of the state message's SubscriptionItems, fills RewardItemList from its data in
 * LoadData, registers the binding source and forwards IsExpire changes. BtnState is derived on
 * each read from IsExpire and ExpireTime.
 */
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Linq;

public class SubscriptionViewModel : BindableMonoBehaviour
{
    /// <summary>
    /// Button states: OFF means the subscription was never started, ON means it is active, and
    /// Expired means it has lapsed.
    /// </summary>
    public enum SubscriptionBtnState
    {
        OFF,
        ON,
        Expired
    }

    private const string BindName = "SubscriptionViewModel";

    private SubscriptionItemState subscriptionItem;

    private ObservableList<RewardItemModel> rewardItemList;

    public ObservableList<RewardItemModel> RewardItemList
    {
        get { return rewardItemList; }
        set { SetProperty(ref rewardItemList, value); }
    }

    public bool IsExpire
    {
        get
        {
            return subscriptionItem.IsExpire;
        }
    }

    /// <summary>
    /// Expired takes precedence. Otherwise an ExpireTime equal to DateTime.MinValue means no expiry
    /// was ever set, which gives OFF; any other time gives ON.
    /// </summary>
    public SubscriptionBtnState BtnState
    {
        get
        {
            if (IsExpire)
            {
                return SubscriptionBtnState.Expired;
            }
            else
            {
                if (subscriptionItem.ExpireTime.Equals(System.DateTime.MinValue))
                {
                    return SubscriptionBtnState.OFF;
                }
                else
                {
                    return SubscriptionBtnState.ON;
                }
            }
        }
    }

    public ICommand SubscribeCommand
    {
        get;
        private set;
    }

    public ICommand CloseSubscriptionCommand
    {
        get;
        private set;
    }

    // Use this for initialization
    void Start()
    {
        GameStateManager gsm = GameStateManager.Instance;

        // Uses whichever value the collection enumerates first. The code below dereferences it, so
        // at least one SubscriptionItemState must exist.
        subscriptionItem = gsm.StateMsg.SubscriptionItems.Values.FirstOrDefault() as SubscriptionItemState;

        rewardItemList = new ObservableList<RewardItemModel>();

        LoadData();

        // Binding resource
        BindUtility.AddSource(this, BindName);

        subscriptionItem.PropertyChanged += OnSubscriptionItemPropertyChanged;
        ClientService.Instance.ReplyStartSubscriptionItemEvent += OnReplyStartSubscriptionItemEvent;
    }

    private void OnDestroy()
    {
        ClientService.Instance.ReplyStartSubscriptionItemEvent -= OnReplyStartSubscriptionItemEvent;
        if (subscriptionItem != null)
        {
            subscriptionItem.PropertyChanged -= OnSubscriptionItemPropertyChanged;
        }

        BindUtility.RemoveSource(this);
    }

    private void OnSubscriptionItemPropertyChanged(object sender, string propertyName)
    {
        if (propertyName == "IsExpire")
        {
            NotifyPropertyChanged("IsExpire");
        }
    }

    private void OnReplyStartSubscriptionItemEvent(string itemID, SubscriptionResult result)
    {
    }

    private void LoadData()
    {
        // The reward list comes from static game data looked up by the item's ItemID. There is one
        // model per reward, in data order.
        SubscriptionItemData subscriptionItemData = GameDataSet.Instance.GetSubscriptionItemData(subscriptionItem.ItemID);
            
        foreach (var item in subscriptionItemData.RewardList)
        {
            RewardItemModel itemModel = new RewardItemModel(item);
            rewardItemList.Add(itemModel);
        }

        SubscribeCommand = new RelayCommand(SubscribeAction);
        CloseSubscriptionCommand = new RelayCommand(CloseSubscription);
    }

    /// <summary>
    /// Sends the start request through LocalServerService for this item's ID, and does nothing when
    /// the service is absent.
    /// </summary>
    private void SubscribeAction()
    {
        LocalServerService localServerService = LocalServerService.Instance;


        if (localServerService != null)
        {
            localServerService.StartSubscriptionItem(subscriptionItem.ItemID);
        }
    }

    private void CloseSubscription()
    {
        MessageBoxManager.Instance.Close("SubscriptionMessageBox", true);
    }
}
