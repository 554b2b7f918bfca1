/*
 * Runs the rewarded-ad flow for the UI. Every advertisement item model gets a claim command. The
 * command asks the server service to show an ad, mutes game audio and starts a timeout that covers
 * the screen with a mask message box. Server replies come back through two ClientService events,
 * which Start subscribes and OnDestroy removes. View-ad replies end the wait and grant or report
 * the result per category, while countdown replies refresh each model's formatted timer text.
 * Commands are built once from the models GameStateManager holds when Start runs, so models added
 * later get none.
 */
using Gravity;
using Gravity.DataBinding;
using Gravity.DOB;
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public class AdvertisementViewModel:BindableMonoBehaviour
{
    /// <summary>
    /// Name passed to BindUtility.AddSource in Start; OnDestroy removes the source by object rather
    /// than by this name.
    /// </summary>
    private const string BindName = "AdvertisementViewModel";

    /// <summary>
    /// Raised after countdown texts are refreshed, and before a Finished reward is granted, so
    /// subscribers read updated model state.
    /// </summary>
    public event Action UpdateAdvertismentState;

	[SerializeField]
    private float waitTime = 10;

    private GameStateManager gsm;
    /// <summary>
    /// Scheduled TimeService task while an ad request is pending; non-null means a timeout is
    /// running, which StartTimeout checks to avoid scheduling a second one.
    /// </summary>
    private IEnumerator timeoutTask;
  
    /// <summary>
    /// Poll timer; each time it ends, Update resets it and asks the server for the ad countdown
    /// again.
    /// </summary>
    private Timer timer;

    private static AdvertisementViewModel instance;

    /// <summary>
    /// Returns the instance set in Awake, falling back to a scene search if read before Awake has
    /// run or after OnDestroy cleared it.
    /// </summary>
    public static AdvertisementViewModel Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType<AdvertisementViewModel>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        timeoutTask = null;

        gsm = GameStateManager.Instance;

        timer = new Timer (1, false);

        // Attaches a claim command to every model currently in the dictionary.
        LoadData();

        AddBindForAdItem();
       
        BindUtility.AddSource(this, BindName);

        // Handlers are subscribed before the countdown request below, so its reply reaches
        // OnReplyGetViewAdCountDownEvent.
        ClientService.Instance.ReplyViewAdEvent += OnReplyViewAdEvent;
        ClientService.Instance.ReplyGetViewAdCountDownEvent += OnReplyGetViewAdCountDownEvent;

        ClientService.Instance.ServerService.GetViewAdCountDown();
    }

    void OnDestroy()
    {
        BindUtility.RemoveSource(this);

        RemoveBindForAdItem();

        // The commands' closures call ViewAd on this object, so clearing them stops the models
        // from reaching a destroyed view model.
        foreach (AdvertisementItemModel item in gsm.AdItemModelDic.Values)
        {
            item.ClaimCommand = null;
        }

        ClientService.Instance.ReplyViewAdEvent -= OnReplyViewAdEvent;
        ClientService.Instance.ReplyGetViewAdCountDownEvent -= OnReplyGetViewAdCountDownEvent;

        // Restores audio in case destruction happens while an ad request has it muted.
        ResumeGameAudio();

        // Cancels a pending timeout so WaitTimeoutShowVideoAd cannot fire after destruction.
        if (timeoutTask != null) {
            TimeService.Instance.StopTask(timeoutTask);
            timeoutTask = null;
        }
        instance = null;
    }

    void Update()
    {
        // While the server service is absent the timer is not advanced, so polling resumes where
        // it stopped.
        if (ClientService.Instance.ServerService == null) {
            return;
        }
        timer.Update ();

        if (timer.IsEnd) {
            timer.Reset ();
            ClientService.Instance.ServerService.GetViewAdCountDown ();
        }
    }

    void RemoveBindForAdItem()
    {
        GameDataSet data = GameDataSet.Instance;

        AdvertisementItem item = data.GetAdvertisementItemData (AdCategory.FreeDiamond);

        // The free-diamond model is keyed by the item id from game data, while the clear-level
        // model comes through GameStateManager's category lookup; AddBindForAdItem uses the same
        // two lookups.
        AdvertisementItemModel model = gsm.AdItemModelDic [item.ItemID];

        BindUtility.RemoveSource (model);

        model = gsm.GetAdvertisementItemModel (AdCategory.ClearLevelSuccess);

        BindUtility.RemoveSource (model);
    }

    void AddBindForAdItem(){
        GameDataSet data = GameDataSet.Instance;
        AdvertisementItem item = data.GetAdvertisementItemData (AdCategory.FreeDiamond);	
        AdvertisementItemModel model = gsm.AdItemModelDic [item.ItemID];
        BindUtility.AddSource(model, "ViewAdFreeDiamond");

        model = gsm.GetAdvertisementItemModel(AdCategory.ClearLevelSuccess);
        BindUtility.AddSource(model, "ClearLevelSuccessReward");
    }
		
    void OnReplyGetViewAdCountDownEvent(){
        AdvertisementItem item = null;
        TimeSpan countDown = TimeSpan.Zero;
        // Only models whose data enables a countdown and that are currently counting down get new
        // text; the rest keep their previous CountDownFormat.
        foreach (AdvertisementItemModel model in gsm.AdItemModelDic.Values) {
            if (!model.NestData.EnableCountDown) {
                continue;
            }
            if (!model.IsCountDown) {
                continue;
            }
            item = GameDataSet.Instance.GetAdvertisementItemData (model.Category);
            // Remaining time is the configured countdown minus the time since the state's start.
            // Example: a 2h countdown started 30m15s ago leaves 1:29:45, formatted "01:29:45".
            // Hours come from TotalHours, so 26h5m shows "26:05:00" rather than wrapping into
            // days.
            countDown = item.CountDown - (TimeUtility.Now () - model.NestState.StartTime);
            StringBuilder sb = new StringBuilder ();
            model.CountDownFormat = sb.AppendFormat ("{0:D2}:{1:D2}:{2:D2}", (int)countDown.TotalHours, countDown.Minutes, countDown.Seconds).ToString();
        }

        // Raised after every countdown reply, even when no model was updated.
        if (UpdateAdvertismentState != null) {
            UpdateAdvertismentState ();
        }
    }

    void LoadData()
    {

        foreach (AdvertisementItemModel model in gsm.AdItemModelDic.Values) {
            AdvertisementItemModel curItem = model;
            // Copying model into a per-iteration local makes each closure capture its own model.
            // Execute views the ad for that model's category, and can-execute reads its CanViewAd.
            model.ClaimCommand = new RelayCommand (() => {
                ViewAd(curItem.NestData.Category);
            }, () => {
                return curItem.CanViewAd;
            });
        }
    }

	void ViewAd(AdCategory category){
		// The request is sent first. Native ads return without muting or starting a timeout,
		// matching OnReplyViewAdEvent, which ignores native-ad replies before StopTimeout.
		ClientService.Instance.ServerService.ViewAd (category);

		if (category == AdCategory.NativeAd){
			return;
		}
			
		Instance.MuteGameAudio ();

        StartTimeout();
	}
    
    /// <summary>
    /// Entry point for other components. It does nothing when no instance is live, and it reads the
    /// field rather than Instance, so it never searches the scene.
    /// </summary>
    public static void PlayAd(AdCategory category)
    {
        if (instance == null)
        {
            return;
        }

        instance.ViewAd(category);
    }

    void OnReplyViewAdEvent(ViewAdResult result, ViewAdReplyMessage replyMsg)
    {
		if(replyMsg.Category == AdCategory.NativeAd){
			return;
		}
		
        // Every non-native reply ends the pending wait whatever the result: the mask closes, audio
        // resumes and the timeout task is cancelled.
        StopTimeout();

        if (result == ViewAdResult.ViewAdOnce) {
			ViewAdMissionSuccessOnce (replyMsg.Category);
        }else if (result == ViewAdResult.NotReady) {
            // Failures for the main-menu entry and failed-level categories stay silent; other
            // categories show a localized toast when an InstanceManager exists.
            if(replyMsg.Category == AdCategory.EnterMainMenu || replyMsg.Category == AdCategory.ClearLevelFailed) {
                return;
            }
            if(InstanceManager.Instance != null) {
                string str = Localization.Instance.Get(1001);
                InstanceManager.Instance.toast.ShowGeneralText(str);
            }
			//Ad not ready
        }else if (result == ViewAdResult.NetworkNotReachable) {
            if(replyMsg.Category == AdCategory.EnterMainMenu || replyMsg.Category == AdCategory.ClearLevelFailed) {
                return;
            }
            if(InstanceManager.Instance != null) {
                string str = Localization.Instance.Get(1002);
                InstanceManager.Instance.toast.ShowGeneralText(str);
            }
			//Ad network not Reachable
		}else if (result == ViewAdResult.Finished){
            //Uodate the view count and time left before next reset
            if (UpdateAdvertismentState != null) {
                // State listeners run before the reward is granted.
                UpdateAdvertismentState();
            }
			ViewAdMissionSuccess (replyMsg.Category);
		}

    }

	/// <summary>
	/// Handles the ViewAdOnce result. The coin sound plays for every category, but only the snowman
	/// avatar categories show a new-character popup, using the fragment description key. Every path
	/// ends by forcing landscape orientation.
	/// </summary>
	void ViewAdMissionSuccessOnce(AdCategory category){
        //Play Sound
        PlayAddCoinAudio();

        NewCollectItemViewModel sysNewItem = NewCollectItemViewModel.Instance;
        AdvertisementItemModel model = gsm.GetAdvertisementItemModel(category);
        RewardItemModel rewardItem = model.RewardItemModel;

        switch (category)
        {
            //广告入口
            case AdCategory.EnterMainMenu:
                break;
            //看广告赚钻石
            case AdCategory.ClearLevelFailed:
                break;

            //获得免费钻石
            case AdCategory.FreeDiamond:
                break;

            //看广告赚钻石
            case AdCategory.ClearLevelSuccess:
                break;

            //沙丁幼儿园小朋友雪人
            case AdCategory.Avater_SnowMan_3:
            case AdCategory.Avater_SnowMan_6:
            case AdCategory.Avater_SnowMan_7:
            case AdCategory.Avater_SnowMan_9:
            case AdCategory.Avater_SnowMan_12:
            case AdCategory.Avater_SnowMan_13:
            case AdCategory.Avater_SnowMan_14: {
                    if (rewardItem != null)
                    {
                        string title = "Avater_Fragment_Desc";
                        sysNewItem.EnableNewCharacterItem(rewardItem.IconName, rewardItem.Name, rewardItem.Count, title);
                    }
                    break;
                }

            //解开固定谜题
            case AdCategory.UnlockLevelNode:
                break;

            case AdCategory.RewardedHint:
                break;

            case AdCategory.RewardedStep:
                break;

            case AdCategory.RewardedStill:
                break;

            default:
                break;
        }

        if (Screen.orientation != ScreenOrientation.Landscape) {
            Screen.orientation = ScreenOrientation.Landscape;
        }

    }
	/// <summary>
	/// Handles the Finished result. The diamond, level-unlock, story-gacha and credits categories
	/// show the bought-item popup with sound when the model has a reward item. Snowman categories
	/// grant the character named by the reward item, and every path then forces landscape.
	/// </summary>
	void ViewAdMissionSuccess(AdCategory category){
        NewCollectItemViewModel sysNewItem = NewCollectItemViewModel.Instance;
        AdvertisementItemModel model = gsm.GetAdvertisementItemModel(category);
        RewardItemModel rewardItem = model.RewardItemModel;

        switch (category)
        {
            //广告入口
            case AdCategory.EnterMainMenu:
                break;
            //看广告赚钻石
            case AdCategory.ClearLevelFailed:
                break;

            //获得免费钻石
            case AdCategory.FreeDiamond:
            //解开固定谜题
            case AdCategory.UnlockLevelNode:
            case AdCategory.StoryGacha:
            case AdCategory.CreditsReward:
                if (rewardItem != null)
                {
                    sysNewItem.EnableNewBoughtItem(rewardItem.IconName, rewardItem.Name, rewardItem.Count, rewardItem.Desc);

                    //Play Sound
                    PlayAddCoinAudio();
                }
                break;

            //看广告赚钻石
            case AdCategory.ClearLevelSuccess:
                break;

            //沙丁幼儿园小朋友雪人
            case AdCategory.Avater_SnowMan_3:                
            case AdCategory.Avater_SnowMan_6:
            case AdCategory.Avater_SnowMan_7:
            case AdCategory.Avater_SnowMan_9:
            case AdCategory.Avater_SnowMan_12:
            case AdCategory.Avater_SnowMan_13:
            case AdCategory.Avater_SnowMan_14:
                    {
                        CharacterGotController.Instance.GotCharacter(rewardItem.Name);
                        break;
                    }
            
            case AdCategory.RewardedHint:
                break;
          
            case AdCategory.RewardedStep:
                break;
           
            case AdCategory.RewardedStill:
                break;

            case AdCategory.RewardShopItem:

                break;

            default:
                break;
        }
        if (Screen.orientation != ScreenOrientation.Landscape) {
            Screen.orientation = ScreenOrientation.Landscape;
        }
    }

    /// <summary>
    /// Does nothing while a timeout is pending. The mask opens only if MessageBoxManager knows an
    /// item named MaskMessageBox, and the task calls WaitTimeoutShowVideoAd after waitTime seconds.
    /// </summary>
    void StartTimeout()
    {
        if (timeoutTask != null) {
            return;
        }

        MessageBoxManager instance = MessageBoxManager.Instance;
        if (instance != null && MessageBoxManager.Instance.GetMessageBoxItem("MaskMessageBox") != null) {
            MessageBoxManager.Instance.Open ("MaskMessageBox", new MessageBoxManager.MessageBoxArgs ());
        }
        timeoutTask = TimeService.Instance.CreateScheduledAction(WaitTimeoutShowVideoAd, TimeSpan.FromSeconds(waitTime));
        TimeService.Instance.StartTask(timeoutTask);
    }

    /// <summary>
    /// Timeout path: closes the mask only if it is the box currently open, and clears the task so a
    /// later StartTimeout can schedule again. Audio is not resumed here, only by StopTimeout or
    /// OnDestroy.
    /// </summary>
    void WaitTimeoutShowVideoAd()
    {
        MessageBoxManager instance = MessageBoxManager.Instance;
        if (instance != null && MessageBoxManager.Instance.CurrentOpenMSG == "MaskMessageBox" && MessageBoxManager.Instance.GetMessageBoxItem("MaskMessageBox") != null) {
            MessageBoxManager.Instance.Close ("MaskMessageBox", true);
        }

        if (timeoutTask != null)
        {
            TimeService.Instance.StopTask(timeoutTask);
            timeoutTask = null;
        }
    }

    /// <summary>
    /// Reply path: does what the timeout does and also resumes audio; with no pending timeout it
    /// only closes an open mask and resumes audio.
    /// </summary>
    void StopTimeout()
    {

        MessageBoxManager instance = MessageBoxManager.Instance;
        if (instance != null && MessageBoxManager.Instance.CurrentOpenMSG == "MaskMessageBox" && MessageBoxManager.Instance.GetMessageBoxItem("MaskMessageBox") != null) {
            MessageBoxManager.Instance.Close ("MaskMessageBox", true);
        }

        ResumeGameAudio ();

        if (timeoutTask != null)
        {
          
            TimeService.Instance.StopTask(timeoutTask);
            timeoutTask = null;
        }
        
    }

    /// <summary>
    /// Public because ViewAd calls it through Instance. The check uses Unity's object truthiness,
    /// so a missing or destroyed audio manager is skipped, as in the two helpers below.
    /// </summary>
    public void MuteGameAudio()
    {
        if(GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().MuteAllAudio();
    }

    void ResumeGameAudio()
    {
        if(GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().ResumeAllAudio();
    }

    void PlayAddCoinAudio()
    {
        if(GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
    }
}
