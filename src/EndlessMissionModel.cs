/*
 * Wraps one endless mission for data binding. Static mission data supplies the text, target and
 * rewards, and a MissionMessage supplies the player's progress and state. Until SetStateMessage is
 * called, the model holds a default message carrying only the mission ID. After that call, changes
 * on the message are forwarded as notifications for the derived properties, and claims go to the
 * server service only for completed missions.
 */
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;
using System.Linq;

public class EndlessMissionModel : BindableObject
{
    public EndlessMissionModel(EndlessMissionData data)
    {
        missionData = data;
        // The award list is built from the reward data before any state exists, so RewardIcon and
        // RewardCount work from construction on.
        InitAwardListData();
        missionState = new MissionMessage(){MissionID = data.MissionID};
        ClaimCommand = new RelayCommand(ClaimEndelssMission); 
    }

    public int ItemID
    {
        get { return missionState.MissionID; }
    }

    public string IconName
    {
        get { return missionData.IconName; }
    }

    public string ItemDesc
    {
        get
        {
            var key = missionData.Description;
            var desc = Localization.Instance.Get(key);
            // The localized text is a format string whose {0} receives the target value.
            return string.Format(desc, ItemValue);
        }
    }

    public int ItemValue
    {
        get { return missionData.TargetValue; }
    }

    public string CurrentProgressFormatDesc
    {
        // The current value is capped at the target for display, so 15 against a target of 10
        // shows "10/10".
        get { return string.Format("{0}/{1}", Mathf.Min(ItemCurrentValue, ItemValue), ItemValue); }
    }

    public float Progress
    {
       get
       {
           // A zero current value yields a tiny positive number instead of 0; otherwise the ratio
           // is not capped, so 15 of 10 gives 1.5.
           if (missionState.CurrentValue == 0)
           {
               return 0.0001f;
           }
           return missionState.CurrentValue * 1.0f / ItemValue;
       }
    }
    
    public int ItemCurrentValue
    {
        get { return missionState.CurrentValue; }
    }

    public bool IsDone
    {
        get { return missionState.State == MissionState.Completed; }
    }
    
    public bool IsGetAward
    {
        get { return missionState.State == MissionState.Claimed; }
    }    
    
    public bool UnComplete
    {
        get { return missionState.State == MissionState.Uncompleted; }
    }    

    public string RewardIcon
    {
        get
        {
            // Only the first reward is shown; with no rewards the icon is an empty string and the
            // count is 0.
            var firstReward = awardList.FirstOrDefault();
            if (firstReward == null)
            {
                return string.Empty;
            }
            return firstReward.IconName;
        }
    }

    public int RewardCount
    {
        get
        {
            var firstReward = awardList.FirstOrDefault();
            if (firstReward == null)
            {
                return 0;
            }
            return firstReward.Count;
        }
    }

    public ObservableList<RewardItemModel> AwardList
    {
        get { return awardList; }
        set { SetProperty(ref awardList, value, "AwardList"); }
    }

    public ICommand ClaimCommand
    {
        get { return claimCommand; }
        set { SetProperty(ref claimCommand, value, "ClaimCommand"); }
    }

    void ClaimEndelssMission()
    {
        // Claims are sent only from the Completed state, so uncompleted or already claimed
        // missions do nothing.
        if (missionState.State != MissionState.Completed)
        {
            return ;
        }
        ClientService.Instance.ServerService.ClaimEndlessMission(ItemID);
    }

    void OnMissionMsgPropertyChanged(object obj, string propertyName)
    {
        if (propertyName == "CurrentValue")
        {
            NotifyPropertyChanged("Progress");
            NotifyPropertyChanged("CurrentProgressFormatDesc");
        }
        else if (propertyName == "State")
        {
            NotifyPropertyChanged("IsDone");
            NotifyPropertyChanged("IsGetAward");
            NotifyPropertyChanged("UnComplete");
        }
    }

    void InitAwardListData()
    {
        awardList = new ObservableList<RewardItemModel>();
        RewardItemModel rewardModel = null;
        foreach (var reward in missionData.Rewards)
        {
            rewardModel = new RewardItemModel(reward);
            awardList.Add(rewardModel);
        }
    }

    public void SetStateMessage(MissionMessage state)
    {
        missionState = state;
        missionState.PropertyChanged += OnMissionMsgPropertyChanged;
        // Nearly every property reads the message, so all of them are announced rather than a
        // chosen few.
        NotifyAllPropertiesChanged();
    }

    public void OnLocalize()
    {
        NotifyPropertyChanged("ItemDesc");
    }
    
    EndlessMissionData missionData;
    MissionMessage missionState;
    ObservableList<RewardItemModel> awardList;
    ICommand claimCommand;
}
