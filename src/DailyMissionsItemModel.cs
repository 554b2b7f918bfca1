/*
 * Wraps one daily mission message together with its static definition, and builds the reward list
 * from that definition. It keeps the shared GameStateManager.HaveItem counter adjusted: +1 when
 * the model is built in the Completed state or the message moves to Completed, and -1 when it
 * moves to Claimed. Changes on the message are forwarded as notifications of the derived progress
 * and state properties. CompareTo orders missions by state for sorting, and GotoCommand jumps to
 * the box or menu the definition names.
 */
using System;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Linq;

public class DailyMissionsItemModel : Gravity.DataBinding.BindableObject, IComparable
{
    #region Model
    private DailyMissionData nestDailyMissionData;
    private Gravity.DOB.MissionMessage nestMissionMsg;
    private ObservableList<RewardItemModel> awardList;
    private ICommand claimCommand;
    #endregion

    #region Constructor

    public DailyMissionsItemModel(Gravity.DOB.MissionMessage msg)
    {
        // With a null message the constructor returns early. Every field stays null, including
        // GotoCommand and the reward list.
        if(msg == null)
        {
            return;
        }
        nestMissionMsg = msg;
        // The definition must be loaded before InitAwardListData runs, because that method reads
        // the definition's Rewards.
        nestDailyMissionData = GameDataSet.Instance.GetDailyMissionData(this.nestMissionMsg.MissionID);
        GotoCommand = new RelayCommand(GotoPanel);
        InitAwardListData();
        this.nestMissionMsg.PropertyChanged += OnMissionMsgPropertyChanged;
        if (IsDone)
        {
            GameStateManager.Instance.HaveItem++;
        }
    }
    #endregion

    #region Properties
    public int ItemID
    {
        get { return nestMissionMsg.MissionID; }
    }

    public string IconName
    {
        get { return nestDailyMissionData.IconName; }
    }
    public string ItemDesc
    {
        get
        {
            string id = nestDailyMissionData.Description;
            string str = Localization.Instance.Get(id);
            // The localized text is used as a format string with TargetValue as {0}. For example,
            // "Win {0} games" with a target of 3 becomes "Win 3 games".
            return String.Format(str, ItemValue);
        }
    }
    public int ItemValue
    {
        get { return nestDailyMissionData.TargetValue; }
    }
    public string CurrentProgressFormatDesc
    {
        // The current value is capped at the target for display. For example, current 7 with
        // target 5 shows "5/5".
        get { return string.Format("{0}/{1}", Mathf.Min(ItemCurrentValue,ItemValue), ItemValue); }
    }  

    public float Progress
    {
        get
        {
            // A current value of 0 returns a tiny value that is not zero, instead of 0.
            if (nestMissionMsg.CurrentValue == 0)
            {
                return 0.0001f;
            }
            // There is no cap here. Current 3 with target 5 gives 0.6, and current 7 gives 1.4.
            return ((float)nestMissionMsg.CurrentValue) / ItemValue;
        }
    }
    public int ItemCurrentValue
    {
        get { return nestMissionMsg.CurrentValue; }
    }
    public bool IsDone
    {
        get { return nestMissionMsg.State == Gravity.DOB.MissionState.Completed; }
    }
    public bool IsGetAward
    {
        get { return nestMissionMsg.State == MissionState.Claimed; }
    }
    public bool UnComplete
    {
        get { return nestMissionMsg.State == Gravity.DOB.MissionState.Uncompleted; }
    }
    public string RewardIcon
    {
        get 
        {
            // Only the first reward is shown. An empty list yields an empty icon name, and
            // RewardCount below yields 0.
            RewardItemModel item = awardList.FirstOrDefault();
            if (item == null)
            {
                return string.Empty;
            }
            return item.IconName;
        }
    }

    public int RewardCount
    {
        get
        {
            RewardItemModel item = awardList.FirstOrDefault();
            if (item == null)
            {
                return 0;
            }
            return item.Count;
        }
    }

    public ObservableList<RewardItemModel> AwardList
    {
        get { return awardList; }
        set
        {
            SetProperty(ref awardList, value, "AwardList");
        }
    }
    public ICommand ClaimCommand
    {
        get { return this.claimCommand; }
        set { this.SetProperty(ref this.claimCommand, value, "ClaimCommand"); }
    }
    public ICommand GotoCommand
    {
        get;
        private set;
    }
    #endregion

    #region Function
    private void OnMissionMsgPropertyChanged(object obj, string propertyName)
    {
        // CurrentValue feeds both progress displays, so both are re-raised together.
        if (propertyName == "CurrentValue")
        {
            this.NotifyPropertyChanged("Progress");
            this.NotifyPropertyChanged("CurrentProgressFormatDesc");
        }
        else if (propertyName == "State")
        {
            this.NotifyPropertyChanged("IsDone");
            this.NotifyPropertyChanged("IsGetAward");
            this.NotifyPropertyChanged("UnComplete");

            // HaveItem is raised when the mission becomes Completed and lowered when it becomes
            // Claimed. Any other new state leaves it unchanged.
            if (IsDone)
            {
                GameStateManager.Instance.HaveItem++;
            }
            else if (IsGetAward)
            {
                GameStateManager.Instance.HaveItem--;
            }
        }
    }
    void InitAwardListData()
    {
        // The list is built once from the definition's rewards, and each reward gets its own
        // RewardItemModel.
        awardList = new ObservableList<RewardItemModel>();
        RewardItemModel item = null;
        foreach (var tempReward in nestDailyMissionData.Rewards)
        {
            item = new RewardItemModel(tempReward);
            awardList.Add(item);
        }
    }
    void GotoPanel()
    {
        MessageBoxManager manager = MessageBoxManager.Instance;
        // The daily mission box is closed first, before opening anything else.
        manager.Close("DialyMissionMessageBox",true);
        // If the target names a registered message box, it is opened with default arguments. The
        // literal "LevelNodePanel" stops here without action. Any other name is entered as a menu.
        if (manager.GetMessageBoxItem(nestDailyMissionData.GotoWayItemID) != null)
        {
            MessageBoxManager.MessageBoxArgs args = new MessageBoxManager.MessageBoxArgs();
            manager.Open(nestDailyMissionData.GotoWayItemID, args);
            return;
        }
        if (nestDailyMissionData.GotoWayItemID == "LevelNodePanel")
        {
            return;
        }
        ScreenManager.Instance.EnterMenu(nestDailyMissionData.GotoWayItemID);
    }
    public void OnLocalize()
    {
        this.NotifyPropertyChanged("ItemDesc");
    }
    #endregion

    /// <summary>
    /// The resulting order is Completed missions first, then Uncompleted, then Claimed. Any pair
    /// not covered by these checks, such as two missions in the same state, returns 0.
    /// </summary>
    public int CompareTo(object obj)
    {
        try
        {
            DailyMissionsItemModel itemModel = obj as DailyMissionsItemModel;
            if (this.IsGetAward)
            {
                if (itemModel.UnComplete || itemModel.IsDone)
                {
                    return 1;
                }
            }

            if (this.UnComplete || this.IsDone)
            {
                if (itemModel.IsGetAward)
                {
                    return -1;
                }
            }

            if (this.UnComplete && itemModel.IsDone)
            {
                return 1;
            }

            if (this.IsDone && itemModel.UnComplete)
            {
                return -1;
            }
        }
        catch (Exception ex)
        {
            // Any exception is rethrown as a plain Exception that carries only the message.
            throw new Exception(ex.Message);
        }
        
        return 0;
    }
}
