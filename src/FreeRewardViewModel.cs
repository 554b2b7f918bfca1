/*
 * Shows one free reward with a countdown until it can be claimed. Start builds the reward model
 * from the first configured reward and listens to the player's free-reward state. It also asks the
 * server for the remaining time, and each reply updates CountDownFormat. While the countdown is
 * visible, Update asks the server again each time the timer ends. A claim goes to the server, and
 * a success reply shows the reward, asks for a new countdown and refreshes CanClaim.
 */
using System;
using System.Linq;

using Gravity.DataBinding;
using Gravity.DOB;

using UnityEngine;

public class FreeRewardViewModel : BindableMonoBehaviour
{
    private const string BindName = "FreeRewardViewModel";
    /// <summary>
    /// Polled in Update only while the countdown is visible. When it ends, it is reset and another
    /// countdown request is sent.
    /// </summary>
    private Timer timer;
    private FreeRewardStateMessage freeRewardMsg;

    private RewardItemModel rewardItemModel;
    private string countDownFormat;

    /// <summary>
    /// In the CountDown state, IsViewAd decides what is shown: the countdown when it is true, the
    /// ad button when it is false. In any other state the reward can be claimed.
    /// </summary>
    public bool IsShowCountDown
    {
        get
        {
            return freeRewardMsg.ItemState == FreeRewardState.CountDown && freeRewardMsg.IsViewAd;
        }
    }

    public bool IsShowAds
    {
        get
        {
            return freeRewardMsg.ItemState == FreeRewardState.CountDown && !freeRewardMsg.IsViewAd;
        }
    }

    public bool CanClaim
    {
        get
        {
          return freeRewardMsg.ItemState != FreeRewardState.CountDown;
        }
    }

    public int RewardAmount
    {
        get
        {
            return rewardItemModel.Count;
        }
    }

    public string RewardIcon
    {
        get
        {
            return rewardItemModel.IconName;
        }
    }

    public string CountDownFormat
    {
        get
        {
            return countDownFormat;
        }
        set
        {
            SetProperty(ref countDownFormat, value);
        }
    }
	public ICommand ClaimCommand { get; private set; }


	private void Start()
	{
        timer = new Timer(1, false);

        // Only the first reward in the configured list is shown and claimed.
        Reward reward = GameDataSet.Instance.FreeRewardItemData.RewardList.FirstOrDefault();
        rewardItemModel = new RewardItemModel(reward);

        freeRewardMsg = PlayerCharacter.Instance.PlayerMsg.FreeRewardState;
        freeRewardMsg.PropertyChanged += OnPropertyChanged;

        // CanExecute follows CanClaim. That value is re-raised when ItemState changes and after a
        // successful claim.
        ClaimCommand = new RelayCommand(ClaimFreeReward, () =>
        {
            return CanClaim;
        });
        BindUtility.AddSource(this, BindName);

        ClientService.Instance.ReplyClaimFreeRewardEvent += OnReplyClaimFreeRewardEvent;
        ClientService.Instance.ReplyGetClaimFreeRewardCountDownEvent += OnReplyGetClaimFreeRewardCountDownEvent;
        ClientService.Instance.ServerService.GetClaimFreeRewardCountDown();
	}

    private void OnDestroy()
    {
        ClientService.Instance.ReplyClaimFreeRewardEvent -= OnReplyClaimFreeRewardEvent;
        ClientService.Instance.ReplyGetClaimFreeRewardCountDownEvent -= OnReplyGetClaimFreeRewardCountDownEvent;

        if (freeRewardMsg != null)
        {
            freeRewardMsg.PropertyChanged -= OnPropertyChanged;
        }
        BindUtility.RemoveSource(this);
   }

	private void Update()
	{
        if (IsShowCountDown == false)
        {
            return;
        }
        timer.Update();
        if (timer.IsEnd)
        {
            timer.Reset();
            ClientService.Instance.ServerService.GetClaimFreeRewardCountDown();
        }
	}

    /// <summary>
    /// Turns changes on the player's state object into notifications for the properties derived
    /// from them. A change to IsViewAd does not affect CanClaim.
    /// </summary>
    private void OnPropertyChanged(object obj, string propertyName)
    {
        switch (propertyName)
        {
            case "ItemState":
                NotifyPropertyChanged("IsShowAds");
                NotifyPropertyChanged("IsShowCountDown");
                NotifyPropertyChanged("CanClaim");
                break;
            case "IsViewAd":
                NotifyPropertyChanged("IsShowAds");
                NotifyPropertyChanged("IsShowCountDown");
                break;
            default:
                break;
        }

    }

    #region Command
    private void ClaimFreeReward()
    {
        ClientService.Instance.ServerService.ClaimFreeReward();
    }

    private void OnReplyClaimFreeRewardEvent(FreeRewardResult result)
    {
        if (result != FreeRewardResult.Success)
        {
            return;
        }

        PlayAddCoinAudio();
        NewCollectItemViewModel.Instance.EnableNewBoughtItem(rewardItemModel.IconName, rewardItemModel.Name, rewardItemModel.Count, rewardItemModel.Desc);
        ClientService.Instance.ServerService.GetClaimFreeRewardCountDown();
        
        NotifyPropertyChanged("CanClaim");
    }

    private void OnReplyGetClaimFreeRewardCountDownEvent(TimeSpan time, bool result)
    {
        if (result == false)
        {
            return;
        }

        // Hours come from TotalHours, so durations over a day keep adding to the hour field. For
        // example, 1 day 2 h 3 min 4 s shows as "26:03:04".
        CountDownFormat = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
    }

    #endregion

    #region Utility

    private void PlayAddCoinAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
        }
    }

    #endregion
}
