/*
 * Runs the main menu screen. Start builds one relay command per menu button. Each command opens a
 * message box, enters a menu through ScreenManager, or calls a platform service. Start also
 * registers this object and the player character as binding sources. It hooks enter and exit
 * callbacks for the "MainMenuPanel" screen state and subscribes to social authentication.
 * OnDestroy undoes each of those registrations. On each Escape release, Update closes the topmost
 * overlay or menu through CheckScreenPanelStack, and it opens an exit confirmation only when
 * nothing is left to close.
 */
using UnityEngine;
using System.Collections;
using Gravity.DataBinding;
using System;
using Gravity.Platform;
using Gravity.Platform.Belverio;
using Gravity.Platform.GooglePlay;
using Gravity.DOB;

public class MainMenuViewModel : BindableMonoBehaviour
{
    #region field

    /// <summary>
    /// Seconds the mask message box stays open before the scheduled StopMaskTask closes it on its
    /// own.
    /// </summary>
    [SerializeField]
    private float maskTimeout = 10.0f;

    /// <summary>
    /// Name this object is registered under as a binding source, so views bind to it by this
    /// string.
    /// </summary>
    private const string bindName = "MainMenuViewModel";

    /// <summary>
    /// Kept so OnDestroy unsubscribes from the same instance Start subscribed to. It stays null if
    /// Start never ran, which the null check in OnDestroy allows for.
    /// </summary>
    private SocialController social;

    /// <summary>
    /// Update reacts to Escape only while this is false. CustomGameExitCallback sets it back to
    /// false after the exit dialog answers.
    /// </summary>
    private bool pressEscapeKey = false;

    /// <summary>
    /// Default background name read through BgName until a new value is set.
    /// </summary>
    private string bgName = "GAMEBG_03";

    /// <summary>
    /// Non-null exactly while a mask is shown. It also serves as the guard that stops StartMask
    /// from opening a second mask or scheduling a second timeout.
    /// </summary>
    private IEnumerator timeoutTask;

    private string gameModeName;
    
    private bool enableChildGift;
    private bool enableFatherGift;

    #endregion

    #region property

    /// <summary>
    /// SetProperty raises a change notification under the given name, so the string must match the
    /// property name for bound views to refresh.
    /// </summary>
    public string BgName
    {
        get { return bgName; }
        set { this.SetProperty(ref bgName, value, "BgName"); }
    }

    public string GameModeName
    {
        get { return gameModeName; }
        set { this.SetProperty(ref gameModeName, value, "GameModeName"); }
    }

    /// <summary>
    /// Fixed answers with no setter. They never raise notifications, so a bound view reads them
    /// once.
    /// </summary>
    public bool EnableGameCenterBtn
    {
        get
        {
            return false;
        }      
    }

    public bool EnableFacebookBtn
    {
        get
        {
            return true;
        }
    }

    public bool EnableChildGift
    {
        get { return enableChildGift; }
        set { this.SetProperty(ref enableChildGift, value, "EnableChildGift"); }
    }

    public bool EnableFatherGift
    {
        get { return enableFatherGift; }
        set { this.SetProperty(ref enableFatherGift, value, "EnableFatherGift"); }
    }

    public bool EnableFreeReward
    {
        get {
            return true;
        }
    }

    public bool EnableDailyMission
    {
        get {
            return true;
        }
    }

    public bool EnableGachabox
    {
        get {

            return true;

        }
    }
    
    public bool EnableRank
    {
        get {

            return true;

        }

    }
    #endregion

    #region command property

    /// <summary>
    /// Assigned in Start, so every command here is null until Start has run.
    /// </summary>
    public ICommand LevelPanelCommand { get; private set; }

    public ICommand ShopCommand { get; private set; }

    public ICommand GameSettingCommand { get; private set; }

    public ICommand CharacterCommand { get; private set; }

    public ICommand PokedexCommand { get; private set; }

    public ICommand RateCommand { get; private set; }

    public ICommand GameCenterCommand { get; private set; }

    public ICommand SubscriptionCommand { get; private set; }

    public ICommand ChildGiftCommand { get; private set; }

    public ICommand AdsShopCommand { get; private set; }

    public ICommand FatherGiftCommand { get; private set; }

    public ICommand ForumCommand { get; private set; }

    public ICommand SignInCommand { get; private set; }

    public ICommand DialyMissionCommand { get; private set; }

    public ICommand OpenRankCommand { get; private set; }

    public ICommand GachaboxCommand { get; private set; }

    #endregion

    #region private method
    // Use this for initialization
    private void Start()
    {
        // Each button command wraps one private handler. The two gift commands instead open their
        // message boxes inline.
        LevelPanelCommand = new RelayCommand(EnterLevelPanel);
        ShopCommand = new RelayCommand(EnterShopPanel);
        GameSettingCommand = new RelayCommand(EnterGameSettingPanel);
        CharacterCommand = new RelayCommand(EnterCharacterPanel);
        PokedexCommand = new RelayCommand(EnterPokedexPanel);
        RateCommand = new RelayCommand(RateGame);
        GameCenterCommand = new RelayCommand(EnterGameCenter);
        SubscriptionCommand = new RelayCommand(EnterSubscription);
        AdsShopCommand = new RelayCommand(EnterAdShop);
        ChildGiftCommand = new RelayCommand(()=>{
                        MessageBoxManager.Instance.Open("ChildGiftMessageBox");
                    });

        FatherGiftCommand = new RelayCommand(()=>{
            MessageBoxManager.Instance.Open("FatherGiftMessageBox");
        });

        ForumCommand = new RelayCommand(ShowForum);
        SignInCommand = new RelayCommand(SignIn);
        DialyMissionCommand = new RelayCommand(DialyMission);
        OpenRankCommand = new RelayCommand(OpenRankPanel);
        GachaboxCommand = new RelayCommand(OpenGachabox);
        

        // Both sources are removed in OnDestroy by object reference, so the same
        // PlayerCharacter.Instance must still be current then.
        BindUtility.AddSource(this, bindName);
        BindUtility.AddSource(PlayerCharacter.Instance, "PlayerInfo");

        // The same delegates are passed to UnregisterStateEvent in OnDestroy, which is how the
        // registration is matched and removed.
        ScreenStates.RegisterStateEvent("MainMenuPanel", OnEnterPanel, OnExitPanel);

        //Title
        UIModelManager.Instance.ActiveUIModelItem("BookItems", true);

        //Check Google Play
        social = SocialController.Instance;
        // Only a failed authentication produces visible output, a toast shown by
        // OnAuthenticateComplete.
        social.AuthenticateComplete += OnAuthenticateComplete;

        //StartLoadNativeAd
        StartLoadNativeAd();
    }

    /// <summary>
    /// Reverses Start's subscriptions so the destroyed object is no longer called by the social
    /// controller, the state events or bindings.
    /// </summary>
    private void OnDestroy()
    {
        if (social != null)
        {
            social.AuthenticateComplete -= OnAuthenticateComplete;
        }
        ScreenStates.UnregisterStateEvent("MainMenuPanel", OnEnterPanel, OnExitPanel);
        BindUtility.RemoveSource(this);
        BindUtility.RemoveSource(PlayerCharacter.Instance);
    }

    void Update()
    {

        // GetKeyUp is true only in the frame the key is released, so one Escape press performs one
        // step of GameExit.
        if (Input.GetKeyUp(KeyCode.Escape) && pressEscapeKey == false)
        {
            GameExit();
        }
    }
#endregion

    #region command

    #region rate
    /// <summary>
    /// The rate button opens the Facebook page through the service provider.
    /// </summary>
    private void RateGame(){

        BelverioServiceProvider.Instance.OpenFacebookPage();

    }
    #endregion
    #region rank

    private void OpenRankPanel()
    {
        ScreenManager.Instance.EnterMenu("RankPanel");
    }
    #endregion

    #region Gachabox

    private void OpenGachabox()
    {
        MessageBoxManager.Instance.Open("GachaboxMessageBox");
    }
    #endregion

    #region pokedex

    private void EnterPokedexPanel()
    {
        PlayChangePanelAudio();
        ScreenManager.Instance.EnterMenu("PokedexPanel");
    }

    #endregion

    #region character
    private void EnterCharacterPanel()
    {
        PlayChangePanelAudio();
        ScreenManager.Instance.EnterMenu("AvaterPanel");
    }

    #endregion

    #region EnterLevelPanel

    private void EnterLevelPanel()
    {
        ScreenManager.Instance.EnterMenu("LevelNodePanel");
    }
    #endregion

    #region Part of State

    /// <summary>
    /// Each time the main menu state is entered, the book model is shown again and the
    /// EnterMainMenu ad category is played. Leaving the state hides the book.
    /// </summary>
    private void OnEnterPanel()
    {
        UIModelManager.Instance.ActiveUIModelItem("BookItems", true);
        AdvertisementViewModel.PlayAd(AdCategory.EnterMainMenu);
    }

    private void OnExitPanel()
    {
        UIModelManager.Instance.ActiveUIModelItem("BookItems", false);
    }

    #endregion

    #region ShopButton

    private void EnterShopPanel()
    {
        PlayChangePanelAudio();
        ScreenManager.Instance.EnterMenu("ShopPanel");
    }

    #endregion

    #region gameSettings
    private void EnterGameSettingPanel()
    {
        PlayConfirmAudio();
        MessageBoxManager.Instance.Open("GameSettingMessageBox");
    }

    /// <summary>
    /// The Unity object bool check is false for a missing or destroyed instance, so the sound is
    /// silently skipped.
    /// </summary>
    private void PlayConfirmAudio()
    {
        if(GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }

    private void PlayChangePanelAudio()
    {
        if(GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.ChangePanel);
        }
    }

    #endregion

    #region Mask
    /// <summary>
    /// Opens the mask and schedules StopMaskTask after maskTimeout seconds. With the default 10,
    /// the mask closes after 10 s unless StopMaskTask is called sooner. Calls made while a mask is
    /// active return immediately.
    /// </summary>
    public void StartMask()
    {
        if (timeoutTask != null) {
            return;
        }
        MessageBoxManager.Instance.Open("MaskMessageBox");
        timeoutTask = TimeService.Instance.CreateScheduledAction(StopMaskTask, TimeSpan.FromSeconds(maskTimeout));
        TimeService.Instance.StartTask(timeoutTask);
    }

    /// <summary>
    /// Called both by the timeout and by outside code. The null check makes a second call do
    /// nothing, and clearing timeoutTask lets the next StartMask run.
    /// </summary>
    public void StopMaskTask()
    {
        if (timeoutTask != null)
        {
            MessageBoxManager.Instance.Close("MaskMessageBox");
            TimeService.Instance.StopTask(timeoutTask);
            timeoutTask = null;
        }
    }
    #endregion

    #region Exit Game

    /// <summary>
    /// One Escape press either consumes one layer through CheckScreenPanelStack or, when that
    /// returns false, opens the exit confirmation built from localized texts.
    /// </summary>
    private void GameExit()
    {
        if (CheckScreenPanelStack()) {
            return;
        }

        MessageBoxManager.MessageBoxArgs args = new MessageBoxManager.MessageBoxArgs();
        args.titleText = Localization.Instance.Get(994);
        args.messageText = Localization.Instance.Get(995);
        args.yesText = Localization.Instance.Get(997);
        args.noText = Localization.Instance.Get(996);
        // The dialog answer is routed to CustomGameExitCallback, which decides whether to quit.
        args.resultCallback = CustomGameExitCallback;
        MessageBoxManager.Instance.Open("ExitGameMessageBox", args);
    }

    /// <summary>
    /// Returns true when this Escape press was used up, and false only when the start menu is
    /// current with none of the listed overlays open. Checks run in priority order and at most one
    /// thing is closed per press. If the event system is inactive, it returns true without closing
    /// anything, so Escape does nothing.
    /// </summary>
    private bool CheckScreenPanelStack() {
        if (!InstanceManager.Instance.eventSystem.activeInHierarchy) {
            return true;
        }

        if (NewCollectItemViewModel.Instance.EnableCollectView) {
            NewCollectItemViewModel.Instance.ExitPanelCommand.Execute();
            return true;
        }

        // The pet box is closed through the pet view model so its 3D pet model is hidden as well,
        // not just the box.
        if (MessageBoxManager.Instance.CurrentOpenMSG == "PetMessagebox") {
            InstanceManager.Instance.petViewmodel.ClosePanel();
            return true;
        }

        // Any message box on the name stack is closed before the individually checked boxes below.
        // Only the current one is closed per press.
        if (MessageBoxManager.Instance.MsgboxNameStack.Count > 0) {
            MessageBoxManager.Instance.CloseCurrentMessagebox();
            return true;
        }

        // These boxes are checked by whether their panel is active, and each one takes its own
        // Escape press.
        if (MessageBoxManager.Instance.GetMessageBoxItem("QuickPaymentMessageBox").panel.activeInHierarchy) {
            MessageBoxManager.Instance.Close("QuickPaymentMessageBox");
            return true;
        }

        if (MessageBoxManager.Instance.GetMessageBoxItem("UnlockChapterMessageBox").panel.activeInHierarchy) {
            MessageBoxManager.Instance.Close("UnlockChapterMessageBox");
            return true;
        }

        if (MessageBoxManager.Instance.GetMessageBoxItem("DialyMissionMessageBox").panel.activeInHierarchy) {
            MessageBoxManager.Instance.Close("DialyMissionMessageBox");
            return true;
        }

        if (MessageBoxManager.Instance.GetMessageBoxItem("DialyRewardMessageBox").panel.activeInHierarchy) {
            MessageBoxManager.Instance.Close("DialyRewardMessageBox");
            return true;
        }

        if (MessageBoxManager.Instance.GetMessageBoxItem("GameSettingMessageBox").panel.activeInHierarchy) {
            MessageBoxManager.Instance.Close("GameSettingMessageBox");
            return true;
        }

        // Steps back one menu. For example, in ShopPanel, Escape exits the shop, and the next
        // press at the start state reaches the exit dialog. Level node and endless panels go back
        // through their own BackCommand; any other menu uses ExitCurrentMenu.
        if (ScreenManager.Instance.GetCurrentMenuName() != ScreenManager.Instance.startState) {
            
            if (ScreenManager.Instance.GetCurrentMenuName() == "LevelNodePanel") {
                InstanceManager.Instance.levelNode.BackCommand.Execute();
                return true;

            } else if (ScreenManager.Instance.GetCurrentMenuName() == "EndlessForePanel") {
                InstanceManager.Instance.endlessViewModel.BackCommand.Execute();
                return true;
            }

            ScreenManager.Instance.ExitCurrentMenu();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only Yes quits. Any answer re-enables Escape handling by clearing pressEscapeKey.
    /// </summary>
    private void CustomGameExitCallback(MessageBoxResult result){
        if(result == MessageBoxResult.Yes){
            ServiceProviderManager.Instance.ExitGame();
        }

        pressEscapeKey = false;
    }

    #endregion

    #region Subscription
    private void EnterSubscription() {

        PlayConfirmAudio();
        MessageBoxManager.Instance.Open("SubscriptionMessageBox");
    }
    #endregion

    #region AdsShop
    private void EnterAdShop() {

    }
    #endregion

    #region GameCenter
    private void EnterGameCenter() {

        MessageBoxManager.Instance.Open("GooglePlayMessageBox");
    }
    #endregion

    #region Foroom

    private void ShowForum() {
        ServiceProviderManager.Instance.ShowForum();
    }
    #endregion

    #region SignIn
    private void SignIn() {
        MessageBoxManager.Instance.Open("DialyRewardMessageBox");
    }

    private void DialyMission() {
        MessageBoxManager.Instance.Open("DialyMissionMessageBox");
    }

    #endregion

    #region Social

    /// <summary>
    /// Success needs no action. On failure, the localized failure template is filled with another
    /// localized string and shown as a toast.
    /// </summary>
    private void OnAuthenticateComplete(bool result)
    {
        if (result == false)
        { //登入失敗

            string log = string.Format(Localization.Instance.Get("SocialAuthenticateFailed"), Localization.Instance.Get(1135));
            InstanceManager.Instance.toast.ShowGeneralText(log);
        }

    }
    #endregion

    #region NativeAd
    /// <summary>
    /// The flag lives on the player singleton, so the native ad request is sent once per player
    /// instance even if this menu object is recreated.
    /// </summary>
    private void StartLoadNativeAd ()
    {
        PlayerCharacter player = PlayerCharacter.Instance;

        if(!player.startLoadNativeAd){

            ClientService.Instance.ServerService.ViewAd(AdCategory.NativeAd);
            player.startLoadNativeAd = true;
        }
    }
    #endregion

    #endregion
}
