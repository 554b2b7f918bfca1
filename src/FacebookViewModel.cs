/*
 * Drives the Facebook invite and share panel. It exposes reward icons, amounts and availability
 * flags for binding, sends invite and share requests through the local server service, and turns
 * the client service's replies into toasts or reward pop-ups. Availability comes from the player's
 * Facebook state message, and its InviteState and ShareState changes are passed on as CanInvite
 * and CanRewardShare notifications. While inviting is unavailable, Update polls for the remaining
 * cooldown, and the reply is formatted into InviteCountDown. Start must run before any getter is
 * read, because it creates the reward models and fetches the state message.
 */
using System;
using Gravity.DataBinding;
using Gravity.DOB;
using Gravity;
using System.Text;

public class FacebookViewModel : BindableMonoBehaviour
{
    private const string BindName = "FacebookViewModel";

    /// <summary>
    /// Shared player state. CanInvite and CanRewardShare read it, and it is watched for changes
    /// from Start until OnDestroy.
    /// </summary>
    private FacebookStateMessage facebookStateMsg;
    /// <summary>
    /// Paces the cooldown polling in Update. It is created with a duration of 1 and reset after
    /// each request.
    /// </summary>
    private Timer timer;
    private RewardItemModel shareRewardItem;
    private RewardItemModel inviteRewardItem;
    private string inviteCountDown;


    /// <summary>
    /// True only while InviteState is Normal. Any other state counts as a cooldown and turns on the
    /// polling in Update.
    /// </summary>
    public bool CanInvite
    {
        get { return this.facebookStateMsg.InviteState == FacebookInviteState.Normal; }
    }

    public string InviteRewardIcon
    {
        get { return this.inviteRewardItem.IconName; }
    }

    public int InviteRewardAmount
    {
        get { return this.inviteRewardItem.Count; }
    }

    public bool EnableFacebookShare
    {
        get { return true; }
    }

    public int ShareRewardAmount
    {
        get { return this.shareRewardItem.Count; }
    }

    public string ShareRewardIcon
    {
        get
        {
            return this.shareRewardItem.IconName;
        }
    }

    /// <summary>
    /// Localized text 1018 is used as a format string with the share reward count as {0}. The text
    /// is fetched on every read, so a language change only needs to re-announce this property.
    /// </summary>
    public string ShareRewardFormat
    {
        get
        {
            var msg = Localization.Instance.Get(1018);
            return string.Format(msg, this.shareRewardItem.Count);
        }
    }

    public bool CanRewardShare
    {
        get { return this.facebookStateMsg.ShareState == FacebookInviteState.Normal; }
    }

    public string InviteCountDown
    {
        get { return inviteCountDown; }
        set { this.SetProperty(ref this.inviteCountDown, value, "InviteCountDown"); }
    }


    public ICommand InviteCommand
    {
        get;
        private set;
    }

    public ICommand ShareCommand
    {
        get;
        private set;
    }

    /// <summary>
    /// The reward models and the state message are set before AddSource, so bound getters find them
    /// on first read. The countdown request is sent only after its reply handler is subscribed.
    /// </summary>
    void Start()
    {
        var friendData = GameDataSet.Instance.FacebookFriendItem;
        this.facebookStateMsg = PlayerCharacter.Instance.PlayerMsg.FacebookState;
        this.shareRewardItem = new RewardItemModel(friendData.ShareRewardItem);
        this.inviteRewardItem = new RewardItemModel(friendData.RewardItem);

        this.timer = new Timer(1, false);

        this.InviteCommand = new RelayCommand(() => FacebookInviteFriend());
        this.ShareCommand = new RelayCommand(() => FacebookShare());

        BindUtility.AddSource(this, FacebookViewModel.BindName);

        this.facebookStateMsg.PropertyChanged += OnFacebookStateMsgPropertyChanged;
        Localization.Instance.LanguageChanged += OnLanguageChanged;

        var clientService = ClientService.Instance;
        clientService.ReplyFacebookShareEvent += OnReplyFacebookShareEvent;
        clientService.ReplyInviteFacebookFriendEvent += OnInviteFacebookFriendEvent;
        clientService.ReplyGetInviteFacebookFriendCountDownEvent += OnGetInviteFacebookFriendCountDownEvent;

        LocalServerService.Instance.GetInviteFacebookFriendCountDown();
    }

    /// <summary>
    /// Each singleton and the state message is checked before unsubscribing, so teardown does not
    /// fail when one is already gone.
    /// </summary>
    void OnDestroy()
    {
        if (Localization.Instance != null)
        {
            Localization.Instance.LanguageChanged -= OnLanguageChanged;
        }

        if (this.facebookStateMsg != null)
        {
            this.facebookStateMsg.PropertyChanged -= OnFacebookStateMsgPropertyChanged;
        }

        var instance = ClientService.Instance;
        if (instance != null)
        {
            instance.ReplyFacebookShareEvent -= OnReplyFacebookShareEvent;
            instance.ReplyInviteFacebookFriendEvent -= OnInviteFacebookFriendEvent;
            instance.ReplyGetInviteFacebookFriendCountDownEvent -= OnGetInviteFacebookFriendCountDownEvent;
        }

        BindUtility.RemoveSource(this);
    }


    /// <summary>
    /// Polling runs only while inviting is unavailable. Each time the timer ends, it is reset and
    /// one countdown request is sent, so requests go out once per timer period rather than every
    /// frame.
    /// </summary>
    void Update()
    {
        if (this.CanInvite)
        {
            return;
        }

        this.timer.Update();
        if (this.timer.IsEnd)
        {
            this.timer.Reset();
            LocalServerService.Instance.GetInviteFacebookFriendCountDown();
        }
    }


    private void OnFacebookStateMsgPropertyChanged(object sender, string propertyName)
    {
        if (propertyName == "InviteState")
        {
            this.NotifyPropertyChanged("CanInvite");
        }
        else if (propertyName == "ShareState")
        {
            this.NotifyPropertyChanged("CanRewardShare");
        }
    }

    private void FacebookInviteFriend()
    {
        LocalServerService.Instance.InviteFacebookFriend();
    }

    private void FacebookShare()
    {
        LocalServerService.Instance.FacebookShare();
    }

    /// <summary>
    /// Failed and Cancel each show their own localized toast (1013 and 1011). Success shows the
    /// share reward pop-up, taking the amount straight from the game data rather than from the
    /// model's Count.
    /// </summary>
    private void OnReplyFacebookShareEvent(FacebookResult result, string error)
    {
        if (result == FacebookResult.Failed)
        {
            var msg = Localization.Instance.Get(1013);
            InstanceManager.Instance.toast.ShowGeneralText(msg);
        }
        else if (result == FacebookResult.Cancel)
        {
            var msg = Localization.Instance.Get(1011);
            InstanceManager.Instance.toast.ShowGeneralText(msg);
        }
        else if (result == FacebookResult.Success)
        {
            var shareReward = GameDataSet.Instance.FacebookFriendItem.ShareRewardItem;
            NewCollectItemViewModel.Instance.EnableNewBoughtItem(
                this.shareRewardItem.IconName,
                this.shareRewardItem.Name,
                shareReward.Amount,
                this.shareRewardItem.Desc);
        }
    }

    /// <summary>
    /// On success, a fresh currency reward model is built from the configured item ID with count 1
    /// and supplies only the icon, name and description. The shown amount comes from the game data.
    /// The countdown is then requested again so the display picks up the new cooldown.
    /// </summary>
    private void OnInviteFacebookFriendEvent(FacebookResult result, string error)
    {
        if (result == FacebookResult.Success)
        {
            var rewardData = GameDataSet.Instance.FacebookFriendItem.RewardItem;
            var rewardItem = new RewardItemModel();
            rewardItem.SetRewardItemInfo(ItemType.Currency, rewardData.ItemID, 1);
            rewardItem.RewardItemIdentify();
            NewCollectItemViewModel.Instance.EnableNewBoughtItem(
                rewardItem.IconName,
                rewardItem.Name,
                rewardData.Amount,
                rewardItem.Desc);

            LocalServerService.Instance.GetInviteFacebookFriendCountDown();
        }
        else if (result == FacebookResult.Failed)
        {
            var failedMsg = Localization.Instance.Get(1015);
            InstanceManager.Instance.toast.ShowGeneralText(failedMsg);
        }
        else if (result == FacebookResult.Cancel)
        {
            var cancelMsg = Localization.Instance.Get(1014);
            InstanceManager.Instance.toast.ShowGeneralText(cancelMsg);
        }
    }

    /// <summary>
    /// When isCountDown is false nothing changes, so InviteCountDown keeps its last text. Hours
    /// come from TotalHours cast to int and do not wrap at 24, so 1 day, 2 hours, 5 minutes and 9
    /// seconds becomes 26:05:09.
    /// </summary>
    private void OnGetInviteFacebookFriendCountDownEvent(TimeSpan timeSpan, bool isCountDown)
    {
        if (!isCountDown)
        {
            return;
        }
        var builder = new StringBuilder();
        this.InviteCountDown = builder.AppendFormat("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds).ToString();
    }

    /// <summary>
    /// ShareRewardFormat is the only property here that reads localized text, so it is the only one
    /// re-announced.
    /// </summary>
    private void OnLanguageChanged()
    {
        this.NotifyPropertyChanged("ShareRewardFormat");
    }
}
