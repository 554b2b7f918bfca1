/*
 * Backs the settings message box through data binding. It exposes sound and effect switches, the
 * current language name, Facebook bind state and relay commands. Switch values are stored in
 * PlayerPrefs as 0/1 integers and passed to GameAudioManager when one exists. Start must run
 * first: it creates the commands, registers the binding source, loads the saved switches and
 * subscribes to the language and Facebook bind events, and OnDestroy unsubscribes from them.
 * Facebook state comes either from the cached login at start or from a later bind event.
 */
using UnityEngine;
using UnityEngine.UI;
using Gravity.DataBinding;
using Gravity.DOB;
using DG.Tweening;
using System.Linq;

public class GameSettingViewModel : BindableMonoBehaviour
{
    const string GameSettingViewModelString = "GameSettingViewModel";

    public const string SettingConfigString = "SettingConfig";
    public const string SoundSwitchString = "SoundSwitch";
    public const string EffectSwitchString = "EffectSwitch";

    #region 绑定
    bool audioEnable;
    public bool AudioEnable 
    {
        get { return audioEnable; }
        set { SetProperty(ref audioEnable, value); }
    }
    /// <summary>
    /// Read fresh from Localization on every get; Instance_LanguageChanged raises a change for this
    /// name so bound views re-read it after the language switches.
    /// </summary>
    public string Language { get { string language = Localization.Instance.Get("Language_Name"); return language; } }

    bool soundSwitch;
    public bool SoundSwitch
    {
        get { return soundSwitch; }
        set
        { 
            // The side effects run only when SetProperty returns true, so assigning the current
            // value neither touches audio nor writes PlayerPrefs.
            if (SetProperty(ref soundSwitch, value, SoundSwitchString))
            {
                if (GameAudioManager.GetInstance())
                {
                    GameAudioManager.GetInstance().SetSoundSwitch(value);                
                }
                PlayerPrefsSetBool(SoundSwitchString, value);
                PlayerPrefs.Save();

                // Any effective write marks the settings as user-configured; the SettingConfig
                // setter ignores the assigned value and always stores true.
                SettingConfig = true;
            }
        }
    }

    bool effectSwitch;
    public bool EffectSwitch 
    {
        get { return effectSwitch; }
        set
        {
            // The return value is ignored, so every assignment runs the audio call, the
            // PlayerPrefs write and the SettingConfig flag, even when the value is unchanged.
            SetProperty(ref effectSwitch, value, EffectSwitchString);
            if (GameAudioManager.GetInstance())
            {
                GameAudioManager.GetInstance().SetEffectSwitch(value);              
            }
            PlayerPrefsSetBool(EffectSwitchString, value);
            PlayerPrefs.Save();
            SettingConfig = true;
        }
    }

    bool canAdjustVolume;
    public bool CanAdjustVolume
    {
        get { return canAdjustVolume; }
        set { SetProperty(ref canAdjustVolume, value); }
    }   

    bool settingConfig;
    public bool SettingConfig
    {
        get { return settingConfig; }
        // The value is discarded, so the flag can only become true, both in memory and in
        // PlayerPrefs, and no change notification is raised. LoadData reads it back to decide
        // whether saved switch values exist.
        set 
        { 
            settingConfig = true;
            PlayerPrefsSetBool(SettingConfigString, true);
        }
    }

    string facebookName;
    public string FacebookName
    {
        set { SetProperty(ref facebookName, value); }
        get { return facebookName; }
    }

    bool bindFacebookSuccess;
    public bool BindFacebookSuccess
    {
        set { SetProperty(ref bindFacebookSuccess, value); }
        get { return bindFacebookSuccess; }
    }

    /// <summary>
    /// The command properties have private setters that raise no change notification, so Start
    /// assigns all of them before the source is registered.
    /// </summary>
    public ICommand BackCommand
    {
        get;
        private set;
    }

    public ICommand SwitchSoundCommand
    {
        get;
        private set;
    }

    public ICommand SwitchEffectCommand
    {
        get;
        private set;
    }

    public ICommand RestoreCommand
    {
        get;
        private set;
    }    

    public ICommand NextLanguageCommand
    {
        get;
        private set;
    }

    public ICommand FacebookLoginCommand
    {
        get;
        private set;
    }

    public ICommand FAQCommand
    {
        get;
        private set;
    }

    public ICommand ContactUsCommand
    {
        get;
        private set;
    }

    public ICommand SignInCommand
    {
        get;
        private set;
    }

    public ICommand RateCommand
    {
        get;
        private set;
    }
    public bool EnableFacebookBtn
    {
        get
        {
            return true;
        }
    }
    public bool EnableRestoreBtn
    {
        get
        {
            return false;
        }
    }
    public bool EnableBelverioBtn
    {
        get
        {
            return true;
        }
    }
    public ICommand SubscriptionCommand
    {
        get;
        private set;
    }
    public ICommand CloseSubscriptionCommand
    {
        get;
        private set;
    }
    #endregion

    void Start()
    {
        FacebookName = Localization.Instance.Get(1005);
        // Written to the field directly, bypassing SetProperty. FacebookLoginCommand's can-execute
        // check reads this field, so login stays offered until a bind that returns an avatar URL
        // succeeds.
        bindFacebookSuccess = false;
        SwitchSoundCommand = new RelayCommand(SwitchSound);
        SwitchEffectCommand = new RelayCommand(SwitchEffect);
        BackCommand = new RelayCommand(ExitCurrentPanel);
        RestoreCommand = new RelayCommand(Restore);
        NextLanguageCommand = new RelayCommand(() => {
            SetNewLanguage(1);
        });
        FacebookLoginCommand = new RelayCommand(LoginFacebook, () => {
            return !bindFacebookSuccess;
        });
        FAQCommand = new RelayCommand(OpenFAQ);
        ContactUsCommand = new RelayCommand(ContactUs);
        SignInCommand = new RelayCommand(SignIn);
        SubscriptionCommand = new RelayCommand(EnterSubscription);
        CloseSubscriptionCommand = new RelayCommand(ExitSubscription);
        RateCommand = new RelayCommand(RateGame);

        // Registered before LoadData, so the loaded switch values pass through their setters while
        // the source is bound.
        BindUtility.AddSource(this, GameSettingViewModelString);
        LoadData();

        Localization.Instance.LanguageChanged += Instance_LanguageChanged;
        // The provider is kept in a field so OnDestroy can unsubscribe from the same instance. The
        // cached login state is applied only after the subscription.
        belverioServiceProvider = Gravity.Platform.Belverio.BelverioServiceProvider.Instance;
        belverioServiceProvider.BindFacebookEvent += OnBindFacebookSuccess;
        InitFacebookBindState();
    }

    void OnDestroy()
    {
        if(belverioServiceProvider != null)
        {
            belverioServiceProvider.BindFacebookEvent -= OnBindFacebookSuccess;
        }
       
        BindUtility.RemoveSource(this);
        Localization.Instance.LanguageChanged -= Instance_LanguageChanged;
    }

    void LoadData()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so on a first run this is false and both
        // switches default to on. Because the EffectSwitch setter always sets SettingConfig, the
        // flag is persisted as true when this method ends, on either path.
        settingConfig = PlayerPrefsGetBool(SettingConfigString);
        if (settingConfig)
        {
            SoundSwitch = PlayerPrefsGetBool(SoundSwitchString);
            EffectSwitch = PlayerPrefsGetBool(EffectSwitchString);
        }
        else
        {
            SoundSwitch = true;
            EffectSwitch = true;           
        }
    }


    private void Restore()
    {
        PlayConfirmAudio();
        Gravity.Platform.ServiceProviderManager.Instance.RestorePurchases();
    }

    private void ExitCurrentPanel()
    {
        PlayConfirmAudio();
        MessageBoxManager.Instance.Close(ScreenStates.GameSettingMessageBox);
    }

    private void EnterSubscription() 
    {
        PlayConfirmAudio();
        MessageBoxManager.Instance.Open(ScreenStates.SubscriptionExplainMessageBox, new MessageBoxManager.MessageBoxArgs());
    }

    public void ExitSubscription() 
    {
        PlayConfirmAudio();
        MessageBoxManager.Instance.Close(ScreenStates.SubscriptionExplainMessageBox);
    }
   
    /// <summary>
    /// Toggles through the property setter, so the audio manager and PlayerPrefs are updated before
    /// the confirm sound plays.
    /// </summary>
    void SwitchSound()
    {
        SoundSwitch = !SoundSwitch;
        PlayConfirmAudio();
    }

    void SwitchEffect()
    {
        EffectSwitch = !EffectSwitch;
        PlayConfirmAudio();
    }

    public static void PlayerPrefsSetBool(string name, bool value)
    {
        PlayerPrefs.SetInt(name, (value == true) ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Any nonzero value reads as true; a missing key reads as 0 and so as false.
    /// </summary>
    public static bool PlayerPrefsGetBool(string name)
    {
        return (PlayerPrefs.GetInt(name) == 0) ? false : true;
    }

    /// <summary>
    /// LanguageController picks the target from the offset, and NextLanguageCommand always passes
    /// 1. The language is assigned only when it differs from the current one, so landing on the
    /// same language changes nothing.
    /// </summary>
    public void SetNewLanguage(int offset)
    {
        PlayConfirmAudio();
        LanguageController languageController = LanguageController.Instance;
        Language newLanguage = languageController.GetNextLanguage(offset);
        if (newLanguage != Localization.Instance.Language)
        {
            Localization.Instance.Language = newLanguage;
        }
    }

    private void Instance_LanguageChanged()
    {
        NotifyPropertyChanged("Language");
    }

    void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);          
        }
    }

    void LoginFacebook()
    {
        Gravity.Platform.Belverio.BelverioServiceProvider.Instance.FacebookLogin();
    }

    void OpenFAQ()
    {
        Gravity.Platform.Belverio.BelverioServiceProvider.Instance.OpenFAQ();
    }

    void ContactUs()
    {
        Gravity.Platform.Belverio.BelverioServiceProvider.Instance.OpenFeedback();
    }

    void SignIn()
    {
        MessageBoxManager.Instance.Open(ScreenStates.DialyRewardMessageBox, new MessageBoxManager.MessageBoxArgs());
    }

    void RateGame()
    {
        Gravity.Platform.Belverio.BelverioServiceProvider.Instance.OpenFacebookPage();
    }

    void OnBindFacebookSuccess(string avaterUrl, string name)
    {
        FacebookName = name;
        // The bind counts as successful only when an avatar URL came back. An empty URL still sets
        // the name but leaves the login command executable.
        BindFacebookSuccess = !string.IsNullOrEmpty(avaterUrl);
        AsyncImageDownload.Instance.SetAsyncImage(avaterUrl);

        //Facebook奖励
        FacebookReward reward = GameDataSet.Instance.FacebookRewardList.FirstOrDefault();
        // FirstOrDefault yields null for an empty reward list, and then no reward popup appears.
        // Only the first configured reward is ever used.
        if(reward == null)
        {
            return;
        }

        RewardItemModel rewardItem = new RewardItemModel();
        // The model is built with a quantity of 1 only to resolve the icon, name and description;
        // the amount shown comes from reward.RewardItem.Amount.
        rewardItem.SetRewardItemInfo(ItemType.Currency, reward.RewardItem.ItemID, 1);
        rewardItem.RewardItemIdentify();

        NewCollectItemViewModel.Instance.EnableNewBoughtItem(rewardItem.IconName, rewardItem.Name, reward.RewardItem.Amount, rewardItem.Desc);
    }

    Gravity.Platform.Belverio.BelverioServiceProvider belverioServiceProvider;
    void InitFacebookBindState()
    {
        // The provider's cached login info is applied only when LocalServerService reports a
        // completed Facebook bind. Otherwise the player keeps the default name set in Start.
        Gravity.Platform.Belverio.LoginInfo login = belverioServiceProvider.UserInfo;
        bool bind = LocalServerService.Instance.BindFacebookSuccess;

        if (bind)
        {
            FacebookName = login.name;
            BindFacebookSuccess = !string.IsNullOrEmpty(login.avaterUrl);
            AsyncImageDownload.Instance.SetAsyncImage(login.avaterUrl);
        }
    }
}
