/*
 * Backs a data-bound dialog for spending step items. When the "EndlessStepMessageBox" panel opens,
 * the level is paused and the chosen count starts at 1, or at 0 if the player has no steps; the
 * relay commands then keep the count between 0 and the player's step total. Confirming records the
 * count on the game-play controller, sends it to the server service and closes the panel.
 * Cancelling ends the game when the task has no steps left, then closes the panel. Either choice
 * sets an input lock that blocks further confirm or cancel calls until the panel opens again, and
 * leaving the panel puts the level back in its normal state.
 */
using System;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;
using UnityEngine.UI;

public class UseStepItemViewModel : BindableMonoBehaviour
{
    private const string BindName = "UseStepItemViewModel";
    private bool inpuLocked;
    private int currentCount;
    public int CurrentCount
    {
        get
        {
            return currentCount;
        }
        set
        {
            SetProperty(ref currentCount, value, "CurrentCount");
        }
    }

    private int originalCount;
    public int OriginalCount
    {
        get
        {
            return originalCount;
        }
        set
        {
            SetProperty(ref originalCount, value, "OriginalCount");

        }
    }

    public string Description
    {
        get
        {
            // The localized format string is filled with originalCount as argument {0}; because
            // Description is computed, code that changes originalCount raises a separate
            // notification for it.
            var format = Localization.Instance.Get(1109);
            return String.Format(format, originalCount);
        }
    }

    public string YesText
    {
        get
        {
            return Localization.Instance.Get(1112);
        }
    }
    public string NoText
    {
        get
        {
            return Localization.Instance.Get(1113);
        }
    }

    public ICommand AddCountCommand { get; private set; }
    public ICommand DecreaseCommand { get; private set; }
    public ICommand YesCommand { get; private set; }
    public ICommand NoCommand { get; private set; }
    public ICommand Ads { get; private set; }

    public bool EnableRotateAds
    {
        get
        {
            // Read each time a binding asks, so it reflects whether an ad is ready at that moment.
            return AdvertisementManager.Instance.IsReady;
        }
    }

    public bool EnableAdsInfo
    {
        get
        {
            return true;
        }
    }

    // Use this for initialization
    void Start()
    {
        AddCountCommand = new RelayCommand(AddCount, CanAddCount);
        DecreaseCommand = new RelayCommand(DecreaseCount, CanDecrease);
        YesCommand = new RelayCommand(ConfirmUse, CanUse);
        NoCommand = new RelayCommand(CancelUse);
        Ads = new RelayCommand(ViewAdsCommand);

        // The subscription is made only if PlayerMsg exists at Start; otherwise later step changes
        // are not tracked by this handler.
        if (PlayerCharacter.Instance.PlayerMsg != null)
        {
            PlayerCharacter.Instance.PlayerMsg.PropertyChanged += this.PlayerMsg_PropertyChanged;
        }

        // Registered under BindName so bindings can find this source; OnDestroy removes it.
        BindUtility.AddSource(this, BindName);

        MessageBoxManager.Instance.RegisterStateEvent("EndlessStepMessageBox", this.OnEnterPanel, this.OnExitPanel);
    }

    void PlayerMsg_PropertyChanged(object arg1, string arg2)
    {
        if (arg2 == "Step")
        {
            long step = PlayerCharacter.Instance.PlayerMsg.Step;
            // The long step value is cast to int, so a count above int.MaxValue would not fit.
            OriginalCount = (int)step;
            NotifyPropertyChanged("Description");
        }
    }

    void OnDestroy()
    {
        if (PlayerCharacter.Instance.PlayerMsg != null)
        {
            PlayerCharacter.Instance.PlayerMsg.PropertyChanged -= this.PlayerMsg_PropertyChanged;
        }

        BindUtility.RemoveSource(this);
    }

    private void ViewAdsCommand()
    {
        PlayConfirmAudio();
        // The confirm sound plays either way, but the ad flow runs only when UseExternal is set.
        if (!InGameGameData.Instance.UseExternal)
            return;
        
        if (!AdvertisementManager.Instance.IsReady)
        {
            InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1002));
        }
        else
        {
            AdvertisementViewModel.PlayAd(AdCategory.RewardedStep);
        }
    }

    private void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }

    void OnEnterPanel()
    {
        var step = PlayerCharacter.Instance.PlayerMsg.Step;
        // Example: 5 steps give CurrentCount 1 and OriginalCount 5; 0 steps give 0 and 0, so
        // CanUse is false.
        if (step >= 1)
        {
            CurrentCount = 1;
            OriginalCount = (int)step;
        }
        else
        {
            CurrentCount = 0;
            OriginalCount = 0;
        }
        LevelStateMachine.Instance.ChangeState("PauseState");

        // Each opening of the panel unlocks input again after the previous confirm or cancel.
        inpuLocked = false;
        // Refreshes every binding at once, including computed ones such as Description and the
        // button texts.
        NotifyAllPropertiesChanged();
    }

    void OnExitPanel()
    {
        LevelStateMachine.Instance.ChangeState("NormalState");
    }



    bool CanAddCount()
    {
        return currentCount < originalCount;
    }

    bool CanDecrease()
    {
        return currentCount > 0;
    }

    bool CanUse()
    {
        return currentCount > 0 && !inpuLocked;
    }

    void AddCount()
    {
        PlayConfirmAudio();
        // These guards keep the count within 0..originalCount even when the method runs while
        // CanAddCount would be false.
        if (originalCount == 0)
            return;
        if (currentCount >= originalCount)
            return;
        CurrentCount++;
        NotifyPropertyChanged("Description");
    }

    void DecreaseCount()
    {
        PlayConfirmAudio();
        if (currentCount == 0)
            return;
        CurrentCount--;
        NotifyPropertyChanged("Description");
    }

    void ConfirmUse()
    {
        if(inpuLocked)
        {
            return;
        }
        PlayConfirmAudio();
        if (currentCount == 0)
            return;
        // The lock is set before the server call, so a second click cannot send the request again.
        inpuLocked = true;
        GamePlayStateController.Instance.selectedSteps = currentCount;

        ClientService.Instance.ServerService.UseStepItem(currentCount);

        MessageBoxManager.Instance.Close("EndlessStepMessageBox", true);
        GamePlayStateController.Instance.useEndlessStepEnabled = false;
    }

    public void CancelUse()
    {
        if(inpuLocked)
        {
            return;
        }
        PlayConfirmAudio();
        if(TaskViewModel.Instance.RemainSteps <= 0)
        {
            // When the task has no steps left, declining ends the game as lost.
            GamePlayStateController.Instance.EndGame(false);
        }
        inpuLocked = true;
        MessageBoxManager.Instance.Close("EndlessStepMessageBox", true);
        GamePlayStateController.Instance.useEndlessStepEnabled = false;
    }


}
