/*
 * Drives the daily missions screen: it binds itself, the game state manager and the first activity
 * mission for the UI, gives each daily mission a claim command, sends claim and refresh requests
 * to the server, and reacts to the replies with reward popups, toasts and a re-sort of the list.
 * Start must run before the handlers, because it fills the gsm, client and activityMission fields
 * they all read. OnDestroy removes the subscriptions and bindings Start made. A refresh request
 * mutes game audio and shows a mask under a timeout until a reply arrives or waitTime passes.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;

public class DailyMissionsViewModel : BindableMonoBehaviour
{
    /// <summary>
    /// Seconds the mask stays up after a refresh request before the scheduled timeout closes it;
    /// set in the inspector, 20 by default.
    /// </summary>
    [SerializeField]
    float waitTime = 20f;

    const string BindName = "DailyMissionsViewModel";

    /// <summary>
    /// Handle of the scheduled timeout; non-null only while one is pending, which lets StartTimeout
    /// refuse a second start.
    /// </summary>
    IEnumerator timeoutTask;

    GameStateManager gsm;

    ClientService client;

    /// <summary>
    /// First entry of the game state manager's activity mission dictionary, or null when it is
    /// empty; the activity claim commands and the language handler read it.
    /// </summary>
    ActivityMissionItemModel activityMission;

    /// <summary>
    /// Mission sent in the last single claim, used by the reply handler to pick the reward it
    /// shows.
    /// </summary>
    DailyMissionsItemModel selectedItemModel;

    /// <summary>
    /// Sorted view of the daily mission list, held only between the attach and detach callbacks so
    /// RefreshView can re-sort it.
    /// </summary>
    ICollectionView collectionView;

    /// <summary>
    /// Tells the claim reply handler whether the pending request was a claim-all, which changes how
    /// the shown reward amount is computed.
    /// </summary>
    bool isClaimAll;

    /// <summary>
    /// Mission ids of the last claim-all, kept so the reply can scale the shown reward by their
    /// count.
    /// </summary>
    MissionMessageArgs args;

    bool enableRedPoint;

    public bool EnableRedPoint
    {
        get { return enableRedPoint; }
        set
        {
            SetProperty(ref enableRedPoint, value, "EnableRedPoint");
        }
    }

    bool enableMissionTab;

    public bool EnableMissionTab
    {
        get { return enableMissionTab; }
        set { SetProperty(ref enableMissionTab, value, "EnableMissionTab"); }
    }

    bool enableLevelTab;

    public bool EnableLevelTab
    {
        get { return enableLevelTab; }
        set { SetProperty(ref enableLevelTab, value, "EnableLevelTab"); }
    }

    /// <summary>
    /// Constant true; the ad option is never hidden by this view model.
    /// </summary>
    public bool EnableAd
    {
        get
        {
            return true;
        }
    }

    public ICommand MissionTabCommand
    {
        get;
        private set;
    }

    public ICommand LevelTabCommand
    {
        get;
        private set;
    }

    public ICommand BackCommand
    {
        get;
        private set;
    }

    public ICommand ClaimFinishCommand
    {
        get;
        private set;
    }

    public ICommand RefreshCommand
    {
        get;
        private set;
    }

    public ICommand ClaimAllCommand
    {
        get;
        private set;
    }

    /// <summary>
    /// Fields are filled first because LoadData and the handlers subscribed below depend on them;
    /// the red point is seeded and the mission tab chosen before any event fires.
    /// </summary>
    void Start()
    {
        isClaimAll = false;
        client = ClientService.Instance;
        gsm = GameStateManager.Instance;
        activityMission = gsm.ActivityMissionItemModelDic.Values.FirstOrDefault();
        MissionTabCommand = new RelayCommand(ClickMissionTab);
        LevelTabCommand = new RelayCommand(ClickLevelTab);
        BackCommand = new RelayCommand(CloseMission);
        ClaimFinishCommand = new RelayCommand(ClaimFinish);
        ClaimAllCommand = new RelayCommand(ClaimAllFinish);
        RefreshCommand = new RelayCommand(RefreshNewMission);
        BindUtility.AddSource(activityMission, "DailyMissionActivityMission");
        BindUtility.AddSource(this, DailyMissionsViewModel.BindName);
        BindUtility.AddSource(this.gsm, "GameStateManager");
        this.LoadData();
        client.ReplyClaimActivityMissionEvent += OnReplyClaimActivityMission;
        client.ReplyClaimDailyMissionRewardEvent += OnReplyClaimDailyMissionRewardEvent;
        client.ReplyRefreshDailyMissionEvent += OnReplyRefreshDailyMissionEvent;
        gsm.NotifyHaveItemChange += OnNotifyHaveItemChange;
        Localization.Instance.LanguageChanged += OnLanguageChanged;
        // Registers for attach and detach notices on the list's collection view, which install and
        // remove the sort.
        CollectionViewSource.Instance.AddCallback(gsm.DailyMissionsItemModelList, OnCollectionView);

        OnNotifyHaveItemChange();
        ClickMissionTab();
        // Entering from a daily level opens the dialog on the level tab instead of the mission
        // tab.
        if (EndlessLevelDataContainer.Instance.levelType == LevelType.DailyLevel)
        {
            StartCoroutine(DelayOpenDailyMission());
        }
    }

    void OnDestroy()
    {
        if (gsm!=null)
        {
            gsm.NotifyHaveItemChange -= OnNotifyHaveItemChange;
        }
        CollectionViewSource.Instance.RemoveCallback(gsm.DailyMissionsItemModelList, OnCollectionView);
        Localization.Instance.LanguageChanged -= OnLanguageChanged;
        if (client != null)
        {
            client.ReplyClaimActivityMissionEvent -= OnReplyClaimActivityMission;
            client.ReplyClaimDailyMissionRewardEvent -= OnReplyClaimDailyMissionRewardEvent;
            client.ReplyRefreshDailyMissionEvent -= OnReplyRefreshDailyMissionEvent;
        }
        // Clears item claim commands so a later instance's LoadData, which skips items that
        // already have one, builds fresh commands bound to itself.
        this.UnloadData();
        BindUtility.RemoveSource(activityMission);
        BindUtility.RemoveSource(this.gsm);
        BindUtility.RemoveSource(this);

        this.ForceStopTimeout();
    }

    void ClickMissionTab()
    {
        EnableMissionTab = true;
        EnableLevelTab = false;
    }

    void ClickLevelTab()
    {
        EnableMissionTab = false;
        EnableLevelTab = true;
    }

    /// <summary>
    /// Waits 0.1 s, after Start has already chosen the mission tab, then switches to the level tab
    /// and opens the dialog.
    /// </summary>
    IEnumerator DelayOpenDailyMission()
    {
        yield return new WaitForRealSeconds(0.1f);
        ClickLevelTab();
        var messageArgs = new MessageBoxManager.MessageBoxArgs();
        MessageBoxManager.Instance.Open ("DialyMissionMessageBox", messageArgs);
    }

    void CloseMission()
    {
        MessageBoxManager.Instance.Close("DialyMissionMessageBox");
    }

    /// <summary>
    /// Sends a claim for the activity mission's nested mission id; the result arrives through
    /// OnReplyClaimActivityMission.
    /// </summary>
    void ClaimFinish()
    {
        ClientService.Instance.ServerService.ClaimActivityMission(activityMission.NestMissionMessage.MissionID);
    }

    /// <summary>
    /// Collects the ids of all missions marked done into one request; with none done it returns
    /// without contacting the server or touching isClaimAll.
    /// </summary>
    void ClaimAllFinish()
    {
        var id = new MissionMessageArgs();
        foreach (var item in gsm.DailyMissionsItemModelList)
        {
            if (item.IsDone)
            {
                id.missionIDs.Add(item.ItemID);
            }
        }
        if (id.missionIDs.Count < 1)
        {
            return;
        }
        // Set before sending so the reply handler takes the claim-all branch.
        isClaimAll = true;
        args = id;
        ClientService.Instance.ServerService.ClaimDailyMissionReward(id);
    }

    /// <summary>
    /// Claims one mission only when it is done and not yet awarded; otherwise the command does
    /// nothing.
    /// </summary>
    void ClaimDailyMissionItem(DailyMissionsItemModel itemModel)
    {
        if (itemModel.IsDone && !itemModel.IsGetAward)
        {
            var id = new MissionMessageArgs();
            id.missionIDs.Add(itemModel.ItemID);
            ClientService.Instance.ServerService.ClaimDailyMissionReward(id);
            selectedItemModel = itemModel; 
        }
    }

    void ClaimActivityMission()
    {
        ClientService.Instance.ServerService.ClaimActivityMission(activityMission.NestMissionMessage.MissionID);
    }

    /// <summary>
    /// Returns early when every mission is already awarded, which includes an empty list; otherwise
    /// requests new missions, mutes audio and starts the mask timeout, which
    /// OnReplyRefreshDailyMissionEvent clears.
    /// </summary>
    void RefreshNewMission()
    {
        bool flag = true;
        foreach (var daily in gsm.DailyMissionsItemModelList)
        {
            if(!daily.IsGetAward)
            {
                flag = false;
                break;
            }
        }
        if(flag)
        {
            return;
        }
        client.ServerService.RefreshDailyMission();
        this.MuteGameAudio();
        this.StartTimeout();
    }

    void OnReplyClaimActivityMission(MissionResult result)
    {
        // An uncompleted mission shows localized string 1094 as a toast; success shows the nested
        // reward in the new item popup.
        if (result == MissionResult.UncompletedMission)
        {
            string msg = Localization.Instance.Get(1094);
            InstanceManager.Instance.toast.ShowGeneralText(msg);
        }
        else if (result == MissionResult.Success)
        {
            NewCollectItemViewModel newItemView = NewCollectItemViewModel.Instance;
            RewardItemModel awardItem = activityMission.NestRewardItemModel;
            newItemView.EnableNewBoughtItem(awardItem.IconName, awardItem.Name, awardItem.Count, awardItem.Desc);
        }
    }

    void OnReplyClaimDailyMissionRewardEvent(MissionResult result)
    {
        // Only success shows a popup and re-sorts; other results leave the view as it was.
        if (result != MissionResult.Success)
        {
            return;
        }

        NewCollectItemViewModel newItemView = NewCollectItemViewModel.Instance;

        // For a claim-all the shown amount is the first list item's first award count times the
        // number of claimed ids, e.g. count 50 and 3 ids give 150; the id list is then dropped.
        if (isClaimAll)
        {
            DailyMissionsItemModel itemModel = gsm.DailyMissionsItemModelList.FirstOrDefault();
            isClaimAll = false;
            RewardItemModel awardItem = itemModel.AwardList.FirstOrDefault();
            newItemView.EnableNewBoughtItem(awardItem.IconName, awardItem.Name, awardItem.Count * args.missionIDs.Count, awardItem.Desc);
            args.missionIDs = null;
        }
        else
        {
            // A single claim shows the first award of the mission remembered in
            // ClaimDailyMissionItem.
            RewardItemModel awardItem = selectedItemModel.AwardList.FirstOrDefault();
            newItemView.EnableNewBoughtItem(awardItem.IconName, awardItem.Name, awardItem.Count, awardItem.Desc);
        }
        // Re-sorts the list so the item order follows CompareTo after the claim.
        this.RefreshView();
    }

    void OnReplyRefreshDailyMissionEvent(MissionResult result)
    {
        // An ad failure shows a toast and clears the mask, timeout and mute; success clears them
        // and wires commands for the new missions; any other result leaves the mask until the
        // timeout closes it.
        if (result == MissionResult.AdsFailed)
        {
            if (InstanceManager.Instance != null)
            {
                string msg = Localization.Instance.Get(1001);
                InstanceManager.Instance.toast.ShowGeneralText(msg);
            }
            this.StopTimeout();
            return;
        }
        if (result != MissionResult.Success)
        {
            return;
        }

        this.StopTimeout();

        this.LoadData();
    }

    /// <summary>
    /// Items that already have a claim command are skipped, so calling this again after a refresh
    /// only wires new items. Each command captures its own item copy, so it claims that item and no
    /// other.
    /// </summary>
    void LoadData()
    {
        foreach (var item in gsm.DailyMissionsItemModelList)
        {
            if(item.ClaimCommand != null)
                continue;
            DailyMissionsItemModel currentItem = item;
            currentItem.ClaimCommand = new RelayCommand(() =>
            {
                ClaimDailyMissionItem(currentItem);
            });
        }
        // The activity command is replaced on every call.
        activityMission.ClaimCommand = new RelayCommand(ClaimActivityMission);
    }

    void UnloadData()
    {
        if (gsm == null)
        {
            return;
        }

        foreach (var dailyMission in gsm.DailyMissionsItemModelList)
        {
            DailyMissionsItemModel currentItem = dailyMission;
            currentItem.ClaimCommand = null;
        }
    }

    void OnLanguageChanged()
    {
        activityMission.OnLocalize();

        foreach (var dailyMission in gsm.DailyMissionsItemModelList)
        {
            dailyMission.OnLocalize();
        }
    }

    /// <summary>
    /// flag is true when the view attaches, which installs the sort and keeps the view; false
    /// removes both.
    /// </summary>
    void OnCollectionView(ICollectionView collectionView, bool flag)
    {
        if(flag)
        {
            collectionView.Sort = SortItem;
            this.collectionView = collectionView;
        }
        else
        {
            collectionView.Sort = null;
            this.collectionView = null;
        }
    }

    /// <summary>
    /// Casts both entries to daily mission models and defers to their CompareTo.
    /// </summary>
    int SortItem(object lhs, object rhs)
    {
        DailyMissionsItemModel itemModelLhs = lhs as DailyMissionsItemModel;
        DailyMissionsItemModel itemModelRhs = rhs as DailyMissionsItemModel;
        int result = itemModelLhs.CompareTo(itemModelRhs);
        return result;
    }

    void RefreshView()
    {
        if (collectionView != null)
        {
            this.collectionView.Refresh();
        }
    }

    /// <summary>
    /// Returns at once when a timeout is pending so calls never stack. The mask opens only if the
    /// message box manager has one registered, and WaitTimeoutShowVideoAd runs after waitTime
    /// seconds.
    /// </summary>
    void StartTimeout()
    {
        if (this.timeoutTask != null)
        {
            return;
        }

        MessageBoxManager mgrMsgBox = MessageBoxManager.Instance;
        if (mgrMsgBox != null && mgrMsgBox.GetMessageBoxItem("MaskMessageBox") != null)
        {
            MessageBoxManager.Instance.Open("MaskMessageBox", new MessageBoxManager.MessageBoxArgs());
        }
        this.timeoutTask = TimeService.Instance.CreateScheduledAction(this.WaitTimeoutShowVideoAd, TimeSpan.FromSeconds(waitTime));
        TimeService.Instance.StartTask(this.timeoutTask);
    }

    /// <summary>
    /// Timeout callback: closes the mask and clears the handle so a new timeout can start; it does
    /// not resume audio.
    /// </summary>
    void WaitTimeoutShowVideoAd()
    {
        MessageBoxManager mgrMsgBox = MessageBoxManager.Instance;
        if (mgrMsgBox != null && mgrMsgBox.GetMessageBoxItem("MaskMessageBox") != null)
        {
            MessageBoxManager.Instance.Close("MaskMessageBox");
        }
        if (this.timeoutTask != null)
        {
            TimeService.Instance.StopTask(this.timeoutTask);
            this.timeoutTask = null;
        }
    }

    /// <summary>
    /// Like WaitTimeoutShowVideoAd but also resumes the audio muted by RefreshNewMission.
    /// </summary>
    void StopTimeout()
    {
        MessageBoxManager mgrMsgBox = MessageBoxManager.Instance;
        if (mgrMsgBox != null && mgrMsgBox.GetMessageBoxItem("MaskMessageBox") != null)
        {
            MessageBoxManager.Instance.Close("MaskMessageBox");
        }
        this.ResumeGameAudio();

        if ((this.timeoutTask != null))
        {
            TimeService.Instance.StopTask(this.timeoutTask);
            this.timeoutTask = null;
        }
    }

    void ResumeGameAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().ResumeAllAudio();
        }
    }

    void MuteGameAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().MuteAllAudio();
        }
    }

    /// <summary>
    /// Used on destroy: resumes audio and stops a pending timeout, checking that TimeService still
    /// exists.
    /// </summary>
    void ForceStopTimeout()
    {
        ResumeGameAudio();
        if ((this.timeoutTask != null) && (TimeService.Instance != null))
        {
            TimeService.Instance.StopTask(this.timeoutTask);
            this.timeoutTask = null;
        }
    }

    /// <summary>
    /// The red point shows whenever the game state reports a positive HaveItem count.
    /// </summary>
    void OnNotifyHaveItemChange()
    {
        EnableRedPoint = gsm.HaveItem > 0;
    }
}
