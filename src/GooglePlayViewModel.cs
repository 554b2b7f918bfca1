/*
 * Backs the Google Play message box. It registers as a binding source, toggles sign-in through
 * SocialController, opens the achievements screen and keeps the sign-in label in step with the
 * authentication state.
 */
using Gravity.DataBinding;

public class GooglePlayViewModel : BindableMonoBehaviour
{
    const string BindName = "GooglePlayViewModel";

    Gravity.Platform.SocialController socialController;

    void Start()
    {
        BackCommand = new RelayCommand(() => { MessageBoxManager.Instance.Close(ScreenStates.GooglePlayMessageBox); });
        LoginCommand = new RelayCommand(LoginGooglePlay);
        AchievementCommand = new RelayCommand(OpenAchievement);
        BindUtility.AddSource(this, BindName);

        socialController = Gravity.Platform.SocialController.Instance;
        socialController.AuthenticateComplete += OnAuthenticateComplete;
    }

    void OnDestroy()
    {
        if (socialController != null)
        {
            socialController.AuthenticateComplete -= this.OnAuthenticateComplete;
        }

        BindUtility.RemoveSource(this);
    }

    public string SignInText
    {
        get
        {
            // The null check covers reads made before Start has cached the controller; in either
            // case a localized string is chosen by its id.
            if (socialController != null && socialController.IsAuthenticate)
            {
                return Localization.Instance.Get(1171);
            }
            else
            {
                return Localization.Instance.Get(1170);
            }
        }
    }
    public ICommand LoginCommand { get; set; }
    public ICommand AchievementCommand { get; set; }
    public ICommand BackCommand { get; set; }

    void LoginGooglePlay()
    {
        if (socialController.IsAuthenticate)
        {
            socialController.Logout();
        }
        else
        {
            socialController.Authenticate();
        }

        // Raised right after the call and again from OnAuthenticateComplete, so the label is
        // re-read whether the state changes during the call or later.
        NotifyPropertyChanged("SignInText");
    }

    void OpenAchievement()
    {
        // Without authentication the achievements UI is not opened. A toast is shown instead,
        // built from a localized format string with one localized argument.
        if (!socialController.IsAuthenticate)
        {
            string toastContent = string.Format(Localization.Instance.Get("SocialAuthenticateFailed"), Localization.Instance.Get(1135));
            InstanceManager.Instance.toast.ShowGeneralText(toastContent);
            return;
        }
        socialController.ShowAchievementsUI();
    }

    void OnAuthenticateComplete(bool result)
    {
        NotifyPropertyChanged("SignInText");
    }
}
