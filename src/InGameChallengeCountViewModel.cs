/*
 * Backs the "EndlessChallengeMessageBox" dialog with localized texts, the unlimited-challenge bag
 * item and three commands. When the box opens, OnEnterPanel takes the first bag item of the
 * UnlimitedChallenge category and refreshes every binding; when it closes, the level returns to
 * "NormalState". Yes and No both leave for the MainMenu scene and differ only in the panel list:
 * Yes opens the shop, while No goes back to the endless entry or level node panel.
 * GamePauseMenuViewModel calls CancelUse through InstanceManager when Escape is pressed over this
 * box.
 */
using System.Collections.Generic;
using Gravity;
using Gravity.DOB;
using Gravity.Platform;
using Gravity.DataBinding;

public class InGameChallengeCountViewModel : BindableMonoBehaviour
{
    private const string BindName = "InGameChallengeCountViewModel";
    /// <summary>
    /// Stays null until the box first opens. If no bag item matches, it keeps the item found on an
    /// earlier opening.
    /// </summary>
    private GamePackageItemModel model;
    /// <summary>
    /// Set at the end of CancelUse, so a second tap or an Escape press cannot start another scene
    /// load.
    /// </summary>
    private bool inputLocked;

    public string Description
    {
        get { return Localization.Instance.Get(1115); }
    }

    public string YesText
    {
        get { return Localization.Instance.Get(1116); }
    }

    public string NoText
    {
        get { return Localization.Instance.Get(1117); }
    }

    public string ItemIconName
    {
        get { return model != null ? model.IconName : null; }
    }

    public string ItemName
    {
        get { return model != null ? model.Name : null; }
    }

    public bool EnableRotateAds
    {
        get { return AdvertisementManager.Instance.IsReady; }
    }

    public bool EnableAdsInfo
    {
        get { return true; }
    }

    public ICommand YesCommand { get; private set; }
    public ICommand NoCommand { get; private set; }
    public ICommand Ads { get; private set; }


    void Start()
    {
        YesCommand = new RelayCommand(ConfirmBuy);
        NoCommand = new RelayCommand(CancelUse);
        Ads = new RelayCommand(ViewAdsCommand);

        BindUtility.AddSource(this, BindName);
        // The registered name is the same one GamePauseMenuViewModel compares against to decide to
        // call CancelUse.
        MessageBoxManager.Instance.RegisterStateEvent("EndlessChallengeMessageBox", OnEnterPanel, OnExitPanel);
    }

    void OnDestroy()
    {
        BindUtility.RemoveSource(this);
    }

    /// <summary>
    /// The confirm sound plays before the checks, so every tap gives feedback. In tutorial mode
    /// nothing more happens. When no ad is ready, a toast is shown instead of the FreeChallenge ad.
    /// </summary>
    private void ViewAdsCommand()
    {
        PlayConfirmAudio();

        if (!InGameGameData.Instance.UseExternal)
            return;

        if (!AdvertisementManager.Instance.IsReady)
        {
            InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1002));
            return;
        }

        AdvertisementViewModel.PlayAd(AdCategory.FreeChallenge);
    }
    void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
    }

    protected void OnEnterPanel()
    {
        var packages = BagManager.Instance.PackageItemList;
        foreach (var item in packages)
        {
            if (item.ItemCategory == PackageCategoryFlag.UnlimitedChallenge)
            {
                model = item;
                break;
            }
        }

        // This also re-reads EnableRotateAds, which reflects ad readiness at this moment.
        NotifyAllPropertiesChanged();
    }

    protected void OnExitPanel()
    {
        LevelStateMachine.Instance.ChangeState("NormalState");
    }

    /// <summary>
    /// Replaces the panel list with main menu plus shop, clearing the previous list object first.
    /// It caches the endless level or the selected level node ID, depending on level type, before
    /// loading MainMenu.
    /// </summary>
    private void ConfirmBuy()
    {
        PlayConfirmAudio();

        if (GlobalManager.Instance.panelNames != null)
        {
            GlobalManager.Instance.panelNames.Clear();
        }

        List<string> panelNames = new List<string>();
        panelNames.Add("MainMenuPanel");
        panelNames.Add("ShopPanel");
        GlobalManager.Instance.panelNames = panelNames;

        GlobalManager.Instance.enterAdShop = false;

        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
        {
            GameStateManager.Instance.chacedEndlessLevel = EndlessLevelDataContainer.Instance.currentLevelID;
        }
        else
        {
            GameStateManager.Instance.lastCachedLevelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
        }
        
        SceneChangeController.Instance.OpenLevel("MainMenu");
    }

    /// <summary>
    /// Returns to the endless entry panel or the level node panel, caching the level to return to.
    /// After the first call it becomes a no-op through inputLocked.
    /// </summary>
    public void CancelUse()
    {
        if (inputLocked)
            return;

        PlayConfirmAudio();

        if (GlobalManager.Instance.panelNames != null)
        {
            GlobalManager.Instance.panelNames.Clear();
        }

        List<string> panelNames = new List<string>();
        panelNames.Add("MainMenuPanel");

        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
        {
            GameStateManager.Instance.chacedEndlessLevel = EndlessLevelDataContainer.Instance.currentLevelID;
            panelNames.Add("EndlessForePanel");
        }
        else
        {
            GameStateManager.Instance.lastCachedLevelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
            panelNames.Add("LevelNodePanel");
        }
        GlobalManager.Instance.panelNames = panelNames;
        SceneChangeController.Instance.OpenLevel("MainMenu");

        inputLocked = true; 
    }
}
