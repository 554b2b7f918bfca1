/*
 * Represents one day on the daily sign-in track. The day number and the first reward come from
 * static data. The sign state is derived from the player's shared FreeRewardState message, which
 * is subscribed in the constructor so that changes to the claim time or the counter refresh
 * IsSigned and CanSign.
 */
using System.Linq;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;
using Gravity;

public class DailyRewardItemModel : Gravity.DataBinding.BindableObject
{
    private Gravity.DOB.DailyRewardData nestData;
    private RewardItemModel rewardItem;
    private FreeRewardStateMessage freeStateMsg;

    public DailyRewardItemModel(Gravity.DOB.DailyRewardData data)
    {
        this.nestData = data;
        this.freeStateMsg = PlayerCharacter.Instance.PlayerMsg.FreeRewardState;
        // First() throws if the data has no rewards, so every day entry needs at least one reward.
        rewardItem = new RewardItemModel(nestData.Rewards.First());
        freeStateMsg.PropertyChanged += OnFreeStateMsgPropertyChanged;
    }

    public RewardItemModel RewardItem
    {
        get
        {
            return this.rewardItem;
        }
    }

    public int Day
    {
        get
        {
            return this.nestData.Day;
        }
    }

    public string RewardIcon
    {
        get
        {
            return this.rewardItem.IconName;
        }
    }
    public int RewardCount
    {
        get
        {
            return this.rewardItem.Count;
        }
    }
    public bool IsSigned
    {
        get
        {
            // The day counts as signed once the counter reaches it. For example, a counter of 3
            // marks days 1 to 3 as signed.
            return this.freeStateMsg.DailyRewardCounter >= Day;
        }
    }
    public bool CanClaimAdsReward
    {
        get
        {
            // This is true when fewer ad rewards than sign-ins have been claimed, or when this day
            // is still unsigned. It is not re-notified when the counters change.
            return this.freeStateMsg.DailyAdsCounter < this.freeStateMsg.DailyRewardCounter 
                || this.IsSigned == false;
        }
    }
    public bool CanSign
    {
        get
        {
            // Signing needs no claim yet today and this day to be the next one. For example, with
            // a counter of 2 and the last claim yesterday, only day 3 can sign.
            return !TimeUtility.IsSameDay(this.freeStateMsg.DailyRewardClaimTime, TimeUtility.Now())
                && this.freeStateMsg.DailyRewardCounter + 1 == this.Day;
        }
    }

    public DailyRewardType DailyItemType
    {
        get
        {
            return this.nestData.type;
        }
    }
    void OnFreeStateMsgPropertyChanged(object sender,string propertyName)
    {
        switch (propertyName)
        {
            case "DailyRewardClaimTime":
            case "DailyRewardCounter":
                this.NotifyPropertyChanged("IsSigned");
                this.NotifyPropertyChanged("CanSign");
                break;
            default:
                break;
        }
    }
}
