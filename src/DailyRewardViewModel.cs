/*
 * Runs the daily sign-in reward dialog. Start copies the reward list, works out which day's item
 * is current from the player's claim counter and last claim time, and binds itself and that day's
 * reward; it then waits a frame and may open the dialog. Normal and ad claims go to the server,
 * and ad claims also start a mask timeout that the reply handler clears. On a successful reply it
 * shows the reward scaled by the claim type and raises change notices for all properties, since
 * IsClaim, CanClaimAdsReward and the others are computed from currentDailyItem and player state
 * rather than stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;

public class DailyRewardViewModel : BindableMonoBehaviour
{
    [SerializeField]
    float waitTime = 20f;

    const string BindName = "DailyRewardViewModel";

    IEnumerator timeoutTask;

    /// <summary>
    /// Copy of the current day's reward shown by the bound UI and used for the popup amount.
    /// </summary>
    RewardItemModel currentRewardItem;

    ObservableList<DailyRewardItemModel> dailyItems;

    public ObservableList<DailyRewardItemModel> DailyItems
    {
        get { return dailyItems; }
        set
        {
            SetProperty(ref dailyItems, value, "DailyItems");
        }
    }

    DailyRewardItemModel currentDailyItem;
    public bool IsClaim
    {
        get
        {
            return currentDailyItem.IsSigned;
        }
    }

    public bool CanClaimAdsReward
    {
        get
        {
            return currentDailyItem.CanClaimAdsReward && EnableDouble;
        }
    }
    /// <summary>
    /// True only while today's reward is unsigned and the ad reward is available.
    /// </summary>
    public bool IsDoubleAdsReward
    {
        get { return !this.IsClaim && this.CanClaimAdsReward; }
    }

    /// <summary>
    /// True while the claim counter is below the number of reward days, e.g. counter 6 with 7 days.
    /// </summary>
    public bool EnableDailyReward 
    {
        get
        {
            FreeRewardStateMessage message = PlayerCharacter.Instance.PlayerMsg.FreeRewardState;
            return message.DailyRewardCounter < dailyItems.Count;
        }
    }

    /// <summary>
    /// False on the last reward day, which also turns CanClaimAdsReward off there.
    /// </summary>
    public bool EnableDouble
    {
        get
        {
            return !(currentDailyItem == dailyItems.LastOrDefault());
        }
    }

    public ICommand SignCommand
    {
        get;
        private set;
    }

    public ICommand AdsSignCommand
    {
        get;
        private set;
    }

    public ICommand BackCommand
    {
        get;
        private set;
    }

    IEnumerator Start()
    {
        currentRewardItem = new RewardItemModel();
        dailyItems = new ObservableList<DailyRewardItemModel>();
        dailyItems.AddRange(GameStateManager.Instance.DailyItems);
        BackCommand = new RelayCommand(() =>
        {
            MessageBoxManager.Instance.Close("DialyRewardMessageBox");
        });

        SignCommand = new RelayCommand(() =>
        {
            ClaimReward(ClaimDailyRewardType.Normal);        
        });

        AdsSignCommand = new RelayCommand(() =>
        {
            ClaimReward(ClaimDailyRewardType.Ads);
        });

        // If the last claim was today the counter already points past today's item, so one is
        // subtracted; e.g. counter 3 claimed today gives index 2, claimed earlier gives 3.
        var freeRewardState = PlayerCharacter.Instance.PlayerMsg.FreeRewardState;
        int day = freeRewardState.DailyRewardCounter;
        if(TimeUtility.IsSameDay(TimeUtility.Now(), freeRewardState.DailyRewardClaimTime))
        {
            day = Mathf.Max(0, day - 1);
        }
        else
        {
            day = Mathf.Max(0, day - 0); 
        }

        GameStateManager gsm = GameStateManager.Instance;
       
        // Clamped to the last index, so with 7 items a counter of 9 still selects index 6.
        day = Mathf.Min(day, gsm.DailyItems.Count - 1);
        currentDailyItem = gsm.DailyItems[day];

        
        currentRewardItem.SetRewardItemInfo(currentDailyItem.RewardItem);

        BindUtility.AddSource(this, DailyRewardViewModel.BindName);
        BindUtility.AddSource(currentRewardItem, "CurrentDailyRewardItem");
        ClientService.Instance.ReplyClaimDailyRewardEvent += this.OnReplyClaimDailyRewardEvent;

        // Waits one frame before DelayPop.
        yield return null;

        this.DelayPop();
    }

    void OnDestroy()
    {
        ClientService.Instance.ReplyClaimDailyRewardEvent -= this.OnReplyClaimDailyRewardEvent;
        BindUtility.RemoveSource(currentRewardItem);
        BindUtility.RemoveSource(this);

        this.ForceStopTimeout();
    }

    /// <summary>
    /// Opens the dialog only when days remain, today's item is unsigned and the player's
    /// checkDailyReward flag is unset; setting that flag keeps the dialog from opening again.
    /// </summary>
    void DelayPop()
    {
        FreeRewardStateMessage freeRewardState = PlayerCharacter.Instance.PlayerMsg.FreeRewardState;
        var player = PlayerCharacter.Instance;
        if (freeRewardState.DailyRewardCounter >= dailyItems.Count)
        {
            return;
        }


        if (!currentDailyItem.IsSigned && !player.checkDailyReward)
        {
            player.checkDailyReward = true;
            MessageBoxManager.Instance.Open("DialyRewardMessageBox", new MessageBoxManager.MessageBoxArgs());
        }
    }

    //Claim reward
    void ClaimReward(ClaimDailyRewardType type)
    {
        // An ad claim after today's normal sign is sent as AdsDelay; otherwise the type is sent
        // unchanged.
        if (type == ClaimDailyRewardType.Ads && this.IsClaim && this.CanClaimAdsReward)
        {
            type = ClaimDailyRewardType.AdsDelay;
        }
        else if (type == ClaimDailyRewardType.Ads && !this.IsClaim && this.CanClaimAdsReward)
        {
          
        }

        ClientService.Instance.ServerService.ClaimDailyReward(type);

        // Both ad types show the mask under a timeout until the reply arrives.
        if (type == ClaimDailyRewardType.Ads || type == ClaimDailyRewardType.AdsDelay)
        {
            this.StartTimeout();
        }
    }

    void OnReplyClaimDailyRewardEvent(MissionResult result, ClaimDailyRewardType type)
    {
        // Ad replies close the mask and cancel the timeout before the result is checked, so a
        // failure does not leave them up.
        if (type == ClaimDailyRewardType.Ads || type == ClaimDailyRewardType.AdsDelay)
        {
            this.WaitTimeoutShowVideoAd();
        }

        if (result == MissionResult.AdsFailed)
        {
            if (InstanceManager.Instance != null)
            {
                string msg = Localization.Instance.Get(1001);
                InstanceManager.Instance.toast.ShowGeneralText(msg);
            }
            return;
        }
        if (result != MissionResult.Success)
        {
            return;
        }

        NewCollectItemViewModel newItemView = NewCollectItemViewModel.Instance;
        // Normal keeps the amount, Ads doubles it and resumes audio, AdsDelay stays at 1, and
        // character rewards are never multiplied; e.g. 100 coins claimed via Ads show 200.
        int bonusRate = 1;
        switch (type)
        {
            case ClaimDailyRewardType.Normal:
                bonusRate = 1;
                break;
            case ClaimDailyRewardType.Ads:
                ResumeGameAudio();
                bonusRate = 2;
                break;
            default:                
                break;
        }
        if (currentRewardItem.ItemType == ItemType.Character)
        {
            bonusRate = 1; 
        }

        newItemView.EnableNewBoughtItem(currentRewardItem.IconName, currentRewardItem.Name, currentRewardItem.Count * bonusRate, currentRewardItem.Desc);

        this.PlayAddCoinAudio();

        // Re-raises the computed properties so buttons reflect the new signed state.
        this.NotifyAllPropertiesChanged();
    }

    void PlayAddCoinAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
        }
    }

    /// <summary>
    /// Returns while a timeout is pending; otherwise opens the mask if registered and schedules
    /// WaitTimeoutShowVideoAd after waitTime seconds, 20 by default.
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
    /// Closes the mask and clears the handle so another timeout can start.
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

    void StopTimeout()
    {
        MessageBoxManager mgrMsgBox = MessageBoxManager.Instance;
        if (mgrMsgBox != null && mgrMsgBox.GetMessageBoxItem("MaskMessageBox") != null)
        {
            MessageBoxManager.Instance.Close("MaskMessageBox");
        }
        ResumeGameAudio();

        if (this.timeoutTask != null)
        {
            TimeService.Instance.StopTask(this.timeoutTask);
            this.timeoutTask = null;
        }
    }

    void ResumeGameAudio()
    {
        if(GameAudioManager.GetInstance())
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
    /// On destroy: resumes audio and stops any pending timeout.
    /// </summary>
    void ForceStopTimeout()
    {
        ResumeGameAudio();
        if (this.timeoutTask != null)
        {
            TimeService.Instance.StopTask(this.timeoutTask);
            this.timeoutTask = null;
        }
    }
}
