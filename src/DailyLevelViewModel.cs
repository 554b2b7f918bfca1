/*
 * Bindable view model for a daily level: lists the rewards from the daily-level reward table,
 * exposes a localized button caption that follows the state of the day's level missions, and sends
 * button clicks to the server. ClaimCommand claims the reward once no mission is still uncompleted
 * and otherwise asks to start the level; DoubleCommand asks for a doubled claim unless the
 * player's state already marks it. Replies arrive as ClientService events: a claim reply shows a
 * toast or the first reward, a start reply fills the global level data and loads the level scene.
 * Start registers this and GameStateManager as binding sources; OnDestroy removes them with the
 * subscriptions.
 */
using System;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;

/// <summary>
/// 每日关卡 ViewModel
/// </summary>
public class DailyLevelViewModel : BindableMonoBehaviour
{
    private const string BindingName = "DailyLevelViewModel";
    private GameStateManager gsm;
    
    private ObservableList<RewardItemModel> rewardItems;
    public ObservableList<RewardItemModel> RewardItems
    {
        get
        {
            return rewardItems;
        }
        set
        {
            SetProperty<ObservableList<RewardItemModel>>(ref rewardItems, value,
                "RewardItems");
        }
    }

    #region property

    /// <summary>
    /// The all-claimed text wins first, then the all-past-Uncompleted text, else the start text;
    /// for example, one Completed and one Claimed mission give text 1161. With no daily items the
    /// claimed text 1138 shows, because the claim check is true on an empty list.
    /// </summary>
    public string StartLevelFormat
    {
        get
        {
            if (CheckDailyLevelClaimState())
            {
                return Localization.Instance.Get(1138);
            }
            else
            {
                if (CheckDailyLevelState())
                {
                    return Localization.Instance.Get(1161);
                }
                else
                {
                    return Localization.Instance.Get(1160);
                }
            }
        }
    }

    public bool EnableAd
    {
        get
        {
            return true;
        }
    }

    #endregion

    #region command

    public ICommand ClaimCommand { get; private set; }

    public ICommand DoubleCommand { get; private set; }

    #endregion

    #region MonoBehaviour

    // Use this for initialization
    private void Start()
    {
        gsm = GameStateManager.Instance;

        // The list is created before LoadData fills it, and it is filled through the field, so no
        // RewardItems change notification is raised.
        rewardItems = new ObservableList<RewardItemModel>();

        LoadData();
       
        ClaimCommand = new RelayCommand(ClickClaimBtn);
        DoubleCommand = new RelayCommand(ClickDoubleBtn);

        // Add Data Source
        BindUtility.AddSource(this, BindingName);
        // GameStateManager is also registered as a source so views can bind to its properties
        // under that name.
        BindUtility.AddSource(gsm, "GameStateManager");

        ClientService.Instance.ReplyClaimDailyLevelEvent += OnReplyClaimDailyLevelEvent;
        ClientService.Instance.ReplyStartDailyLevelEvent += OnReplyStartDailyLevelEvent;
        Localization.Instance.LanguageChanged += Instance_LanguageChanged;
    }

    /// <summary>
    /// Each daily level item refreshes its own localized texts; StartLevelFormat is not renotified
    /// here.
    /// </summary>
    private void Instance_LanguageChanged()
    {
        foreach (DailyLevelItemModel model in GameStateManager.Instance.DailyLevelItems)
        {
            model.OnLanguageChanged();
        }
    }

    /// <summary>
    /// Remove binding source and command
    /// </summary>
    void OnDestroy()
    {
        ClientService.Instance.ReplyClaimDailyLevelEvent -= OnReplyClaimDailyLevelEvent;
        ClientService.Instance.ReplyStartDailyLevelEvent -= OnReplyStartDailyLevelEvent;
        Localization.Instance.LanguageChanged -= Instance_LanguageChanged;
        if (gsm != null)
        {
            BindUtility.RemoveSource(gsm);
        }
        BindUtility.RemoveSource(this);
    }

    #endregion

    #region Method

    /// <summary>
    /// Already-claimed and uncompleted results show a toast, other failures return silently, and
    /// only Success plays the coin sound when an audio manager exists and shows the first reward,
    /// then renotifies the caption.
    /// </summary>
    private void OnReplyClaimDailyLevelEvent(MissionResult result)
    {
        if (result == MissionResult.AlreadyClaimed)
        {
            ToastViewModel toast = InstanceManager.Instance.toast;
            string         txt   = Localization.Instance.Get(1138);
            toast.ShowGeneralText(txt);
        }
        else if (result == MissionResult.UncompletedMission)
        {
            ToastViewModel toast = InstanceManager.Instance.toast;
            string         txt   = Localization.Instance.Get(1094);
            toast.ShowGeneralText(txt);
        }

        if (result != MissionResult.Success)
            return;

        NewCollectItemViewModel collectInstance = NewCollectItemViewModel.Instance;
        if (rewardItems.Count > 0)
        {
            //played audio
            
            if (GameAudioManager.GetInstance())
            {
                GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
            }

            RewardItemModel item = rewardItems[0];
            collectInstance.EnableNewBoughtItem(item.IconName, item.Name, item.Count, item.Desc);
        }
        NotifyPropertyChanged("StartLevelFormat");
    }

    private void OnReplyStartDailyLevelEvent(LevelResult result, int levelId)
    {
        if (result != LevelResult.Success)
            return;

        // The reply's level id must be present as a key in both LevelNodeDic and
        // DailyLevelItemDic.
        LevelNodeInfo levelNodeInfo = gsm.LevelNodeDic[levelId];

        GlobalManager global = GlobalManager.Instance;
        // Scene name, level config, selected node and endless-level data are all set before
        // OpenLevel is called.
        global.nextSceneName = levelNodeInfo.SceneAssetName;
        global.levelData.levelConfigID = levelNodeInfo.AssetName;
        GameStateManager.Instance.SelectedLevelNode = levelNodeInfo;
        EndlessLevelDataContainer.Instance.LevelName = gsm.DailyLevelItemDic[levelId].ItemName;
        EndlessLevelDataContainer.Instance.levelType = LevelType.DailyLevel;
        SceneChangeController.Instance.OpenLevel(global.nextSceneName);
    }

    private void ClickClaimBtn()
    {
        // Claims without doubling when no mission is still uncompleted; otherwise asks the server
        // to start the level.
        if (CheckDailyLevelState())
        {
            ClientService.Instance.ServerService.ClaimDailyLevel(false);
        }
        else
        {
            ClientService.Instance.ServerService.StartDailyLevel();
        }
    }

    private void ClickDoubleBtn()
    {
        FreeRewardStateMessage state = PlayerCharacter.Instance.PlayerMsg.FreeRewardState;

        // When DailyLevelDouble is false a doubled claim is requested; when true no request is
        // sent and a toast shows text 1138 instead.
        if (!state.DailyLevelDouble)
        {
            ClientService.Instance.ServerService.ClaimDailyLevel(true);
        }
        else
        {
            ToastViewModel toast = InstanceManager.Instance.toast;
            string         txt   = Localization.Instance.Get(1138);
            toast.ShowGeneralText(txt);            
        }
    }

    /// <summary>
    /// True only when every item's mission is in a state other than Uncompleted; the loop stops at
    /// the first uncompleted one, and an empty item list gives false.
    /// </summary>
    private bool CheckDailyLevelState()
    {
        bool complete = false;
        foreach (DailyLevelItemModel model in gsm.DailyLevelItems)
        {
            if (model.NestMissionMsg.State != MissionState.Uncompleted)
            {
                complete = true;
            }
            else
            {
                complete = false;
                break;
            }
        }
        return complete;
    }

    /// <summary>
    /// True when every mission is Claimed; an empty item list also gives true.
    /// </summary>
    private bool CheckDailyLevelClaimState()
    {
        bool claimed = true;
        foreach (DailyLevelItemModel model in gsm.DailyLevelItems)
        {
            if (model.NestMissionMsg.State != MissionState.Claimed)
            {
                claimed = false;
                break;
            }
        }
        return claimed;
    }

    /// <summary>
    /// One RewardItemModel per table entry, in table order, so rewardItems[0] shown after a claim
    /// is the table's first reward.
    /// </summary>
    private void LoadData()
    {
        GameDataSet dataSet = GameDataSet.Instance;
        DialyLevelRewardData dialyLevelRewardData = dataSet.dailyLevelRewardData;
        foreach (var reward in dialyLevelRewardData.Rewards )
        {
            RewardItemModel rewardItem = new RewardItemModel(reward);
            rewardItems.Add(rewardItem);
        }
    }

    #endregion
}
