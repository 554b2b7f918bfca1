/*
 * Binds one advertisement reward slot, looked up in GameDataSet by item ID or by category, to its
 * live watch state. Construction loads the data, sets a placeholder state and builds a model for
 * the first reward. SetItemState later replaces the state, subscribes to it and refreshes every
 * bound property. ItemState changes are relayed as CanViewAd and IsCountDown notifications, and
 * CountDownFormat is a display string pushed in from outside.
 */
using Gravity.DataBinding;
using Gravity.DOB;
using System.Linq;

public class AdvertisementItemModel : BindableObject
{
    AdvertisementItem nestData;

    AdvertisementItemState nestState;

    private string countDownFormat;

    RewardItemModel rewardItemModel;

    ICommand claimCommand;

    public AdvertisementItemModel(string itemID)
    {
        nestData = GameDataSet.Instance.GetAdvertisementItemData(itemID);
        nestState = new AdvertisementItemState();
        InitRewardItemModel();
    }

    public AdvertisementItemModel(AdCategory itemCategory)
    {
        nestData = GameDataSet.Instance.GetAdvertisementItemData(itemCategory);
        nestState = new AdvertisementItemState();
        InitRewardItemModel();
    }

    /// <summary>
    /// Written by outside code; AvaterItemModel.AdCountDown reads it for its own binding.
    /// </summary>
    public string CountDownFormat
    {
        get { return countDownFormat; }
        set { SetProperty(ref countDownFormat, value, "CountDownFormat"); }
    }

    public AdvertisementItem NestData
    {
        get { return nestData; }
    }

    public AdvertisementItemState NestState
    {
        get { return nestState; }
    }

    public RewardItemModel RewardItemModel
    {
        get { return rewardItemModel; }
    }

    public bool IsCountDown
    {
        get { return nestState.ItemState == AdsItemSate.CountDown; }
    }

    public bool CanViewAd
    {
        get { return nestState.ItemState == AdsItemSate.CountDownComplete; }
    }

    public int ViewAdCount
    {
        get { return nestState.ViewCount; }
    }

    /// <summary>
    /// Empty text stands in when the ad data has no rewards.
    /// </summary>
    public string RewardIcon
    {
        get
        {
            if (rewardItemModel == null)
            {
                return string.Empty;
            }

            return rewardItemModel.IconName;
        }
    }

    /// <summary>
    /// Zero stands in when the ad data has no rewards.
    /// </summary>
    public int RewardAmount
    {
        get
        {
            if (rewardItemModel == null)
            {
                return 0;
            }

            return rewardItemModel.Count;
        }
    }

    public ICommand ClaimCommand
    {
        get { return claimCommand; }
        set
        {
            SetProperty(ref claimCommand, value, "ClaimCommand");
        }
    }

    public AdCategory Category
    {
        get { return nestData.Category; }
    }

    /// <summary>
    /// Only the first entry of RewardItems is modelled; with an empty list rewardItemModel stays
    /// null and RewardIcon and RewardAmount fall back.
    /// </summary>
    void InitRewardItemModel()
    {
        if (nestData.RewardItems.Count > 0)
        {
            Reward reward = nestData.RewardItems.FirstOrDefault();
            rewardItemModel = new RewardItemModel(reward);
        }
    }

    public void SetItemState(AdvertisementItemState msg)
    {
        nestState = msg;
        nestState.PropertyChanged += OnStatePropertyChanged;
        NotifyAllPropertiesChanged();
    }

    /// <summary>
    /// Only ItemState is forwarded. A ViewCount change raises nothing, so ViewAdCount shows its
    /// last read value until NotifyAllPropertiesChanged runs again.
    /// </summary>
    void OnStatePropertyChanged(object obj, string propertyName)
    {
        if (propertyName == "ItemState")
        {
            NotifyPropertyChanged("CanViewAd");
            NotifyPropertyChanged("IsCountDown");
        }
    }
}
