/*
 * Wraps one activity mission's static data and its live progress message for data binding. The
 * constructor starts from a placeholder message; SetMissionMessage swaps in the live one,
 * subscribes to it and raises the state and description notifications. After that, the message's
 * change events are relayed as view property changes and also move GameStateManager's HaveItem
 * counter: up when a mission reaches Completed, down when it reaches Claimed.
 */
using Gravity.DataBinding;
using Gravity.DOB;

public class ActivityMissionItemModel : BindableObject
{
    // 活动数据信息
    ActivityMissionData nestActivityMissionData;

    // 当前活动进活动的消息
    MissionMessage nestMissionMessage;

    private RewardItemModel nestRewardItemModel;

    ICommand claimCommand;

    public ActivityMissionItemModel(ActivityMissionData data)
    {
        nestActivityMissionData = data;
        // Placeholder so IsCompleted, IsClaimed and FormatDescription can be read before
        // SetMissionMessage runs.
        nestMissionMessage = new MissionMessage();
        // Each pass replaces the field, so after the loop it holds the model for the last reward
        // only; with an empty Rewards list it stays null.
        foreach (var item in nestActivityMissionData.Rewards)
        {
            nestRewardItemModel = new RewardItemModel(item);
        }
    }

    public RewardItemModel NestRewardItemModel
    {
        get { return nestRewardItemModel; }
    }
    
    public MissionMessage NestMissionMessage
    {
        get { return nestMissionMessage; }
    }

    public ActivityMissionData NestActivityMissionData
    {
        get { return nestActivityMissionData; }
    }

    public int RewardCount
    {
        get { return nestRewardItemModel.Count; }
    }

    public string RewardIconName
    {
        get { return nestRewardItemModel.IconName; }
    }

    public int TargetValue
    {
        get { return nestActivityMissionData.TargetValue; }
    }

    public bool IsCompleted
    {
        get { return nestMissionMessage.State == MissionState.Completed; }
    }

    public bool IsClaimed
    {
        get { return nestMissionMessage.State == MissionState.Claimed; }
    }


    /// <summary>
    /// Fills the localized ActivityMissionFormat string with progress and target. For example, with
    /// a format reading "{0}/{1}", CurrentValue 3 and TargetValue 10 give "3/10".
    /// </summary>
    public string FormatDescription
    {
        get
        {
            string format = Localization.Instance.Get((int)Localize.ActivityMissionFormat);
            return string.Format(format, nestMissionMessage.CurrentValue, TargetValue);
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

    /// <summary>
    /// The constructor's placeholder message was never subscribed, so only messages set here raise
    /// updates. A mission that is already Completed when it arrives counts once toward HaveItem
    /// here, because its State change happened before the subscription.
    /// </summary>
    public void SetMissionMessage(MissionMessage msg)
    {
        nestMissionMessage = msg;
        nestMissionMessage.PropertyChanged += nestMissionMessage_PropertyChanged;
        if (IsCompleted)
        {
            GameStateManager.Instance.HaveItem++;
        }
        NotifyPropertyChanged("IsClaimed");
        NotifyPropertyChanged("IsCompleted");
        NotifyPropertyChanged("FormatDescription");
    }

    public void OnLocalize()
    {
        NotifyPropertyChanged("FormatDescription");
    }

    /// <summary>
    /// CurrentValue only affects the description. A State change re-raises both flags and adjusts
    /// HaveItem: +1 on entering Completed, -1 on entering Claimed, and nothing for any other state.
    /// </summary>
    void nestMissionMessage_PropertyChanged(object obj, string propertyName)
    {
        if (propertyName == "CurrentValue")
        {
            NotifyPropertyChanged("FormatDescription");
        }
        else if (propertyName == "State")
        {
            NotifyPropertyChanged("IsClaimed");
            NotifyPropertyChanged("IsCompleted");

            if (IsCompleted)
            {
                GameStateManager.Instance.HaveItem++;
            }
            else if (IsClaimed)
            {
                GameStateManager.Instance.HaveItem--;
            }
        }
    }
}
