/*
 * Drives the character selection screen. It copies the bag's character items into a bindable list
 * and tracks the item the player is viewing. From that item it exposes the buy, equip, ad and
 * price state that the view binds to under the name registered in Start. Server replies for
 * selecting, buying, ad views and tutorial flags arrive as events; each handler updates shared
 * state such as tutorialState, adHandActive or the bag's current item, then raises property
 * notifications. Entering the panel may force the ad character into view for the first-time
 * tutorial. Leaving the panel asks the server to clear the new flag of every item queued in
 * pendingItemList.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Linq;

public class AvaterViewModel : BindableMonoBehaviour
{
    private const string bindName = "AvaterViewModel";
	// Ad character ID
	private const string AdCharacterID = "Avater_SnowMan_14";

    /// <summary>
    /// False right after entering or leaving the panel, so the first avatar refresh is silent.
    /// UpdatePlayerAvaterModel sets it true, so later selection changes play the select sound.
    /// </summary>
    private bool canPlaySelectAudio;

    private AvaterItemModel currentAvaterItem;

    /// <summary>
    /// New items the player selected since entering the panel. OnExitPanel asks the server to clear
    /// each one's new flag and then empties the list. The Contains check in the SelectedItemIndex
    /// setter keeps an item from being queued twice.
    /// </summary>
    private List<AvaterItemModel> pendingItemList;

    private BooleanEvent fxEvent = new BooleanEvent();

    private bool enableAdHand;
    /// <summary>
    /// True while the CharacterItemAdHand tutorial bit is unset. It decides whether the ad hand may
    /// show on the ad character.
    /// </summary>
    private bool adHandActive;
    /// <summary>
    /// Found in LoadData by AdCharacterID; stays null if the list has no such item.
    /// </summary>
    private AvaterItemModel adAvatarItem;

    public bool EnableDoublePay
    {
        // True only for an item that is not the ad character, not equipped, not owned, and
        // unlocked by playing ads. The ad-character test comes first, so when both references are
        // null the result is already false before the null check.
        get
        {
            if (currentAvaterItem == adAvatarItem)
                return false;
            if (currentAvaterItem == null)
                return false;
            if (currentAvaterItem.IsEquiped)
                return false;
            if (currentAvaterItem.IsOwn)
                return false;
            if (currentAvaterItem.CharacterUnlockType == Gravity.DOB.CharacterUnlockType.PlayAD)
                return true;
            return false;
        }
    }

    public bool EnableAdHand
    {
        get
        {
            return enableAdHand;
        }
        set
        {
            SetProperty(ref enableAdHand, value, "EnableAdHand");
        }
    }

    public PetViewModel pet;

    public BooleanEvent FxEvent
    {
        get { return fxEvent; }
        set { SetProperty(ref fxEvent, value, "FxEvent"); }
    }

    private ObservableList<AvaterItemModel> characterItemList;

    public ObservableList<AvaterItemModel> CharacterItemList
    {
        get { return characterItemList; }
        set { SetProperty(ref characterItemList, value, "CharacterItemList"); }
    }

    public string CurrentName
    {
        get
        {
            return currentAvaterItem.Name;
        }
    }

    private int selectedItemIndex;

    public int SelectedItemIndex
    {
        get { return selectedItemIndex; }
        // The body runs only when SetProperty reports a change, so assigning the same index again
        // neither refreshes the model nor queues the item.
        set
        {
            if(SetProperty(ref selectedItemIndex, value, "SelectedItemIndex"))
            {
                // The shown item is replaced before NotifyAllPropertiesChanged, so every bound
                // getter reads the new item.
                currentAvaterItem = characterItemList[selectedItemIndex];
				NotifyAllPropertiesChanged();
                UpdatePlayerAvaterModel(false);
                if(currentAvaterItem.IsNew && !pendingItemList.Contains(currentAvaterItem))
                {
                    pendingItemList.Add(currentAvaterItem);
                }
                // The ad hand shows only on the ad character and only while adHandActive is true;
                // selecting any other item hides it.
                if(currentAvaterItem == adAvatarItem)
                {
                    EnableAdHand = adHandActive;
                }
                else
                {
                    EnableAdHand = false;
                }
            }
        }
    }

    public int BuyButtonType
    {
        // Maps the shown item to a button state: 0 for no item or a non-ad unlock, 1 for an
        // unowned PlayAD item, 2 for owned, 3 for equipped. Equipped is tested before owned, so an
        // item that is both reports 3.
        get
        {
            if(currentAvaterItem == null)
            {
                return 0;
            }
            if(currentAvaterItem.IsEquiped)
            {
                return 3;
            }
            if(currentAvaterItem.IsOwn)
            {
                return 2;
            }
            if (currentAvaterItem.CharacterUnlockType == Gravity.DOB.CharacterUnlockType.PlayAD)
            {
                return 1;
            }
            return 0;
        }
    }

    public string CNYBuyText
    {
        // Reads the unlock type from NestChacterData, not from the item's own CharacterUnlockType
        // as BuyButtonType does. Package and daily-reward items get fixed localized text. Any
        // other type fills the template from key 963 with the icon name as argument 0 and the
        // price as argument 1.
        get
        {
            if (currentAvaterItem.NestChacterData.CharacterUnlockType == Gravity.DOB.CharacterUnlockType.BuyPackage)
            {
                return Localization.Instance.Get(1060);
            }
            if (currentAvaterItem.NestChacterData.CharacterUnlockType == Gravity.DOB.CharacterUnlockType.DailyReward)
            {
                return Localization.Instance.Get("Character.Sign");
            }
            string closedString = Localization.Instance.Get(963);
            return string.Format(closedString, currentAvaterItem.BuyCharacterIconName, currentAvaterItem.BuyCostPrice);
        }
    }

    public string AdCountDown
    {
        // Empty while an ad can be watched now, so the countdown text only appears when viewing is
        // blocked.
        get
        {
            if (CanViewAd)
            {
                return string.Empty;
            }
            return currentAvaterItem.AdCountDown;
        }
    }

    public string PlayAdCount
    {
        // Formats watched/required; for example, 2 watched of 5 required gives "2/5". An item
        // without an ad model gives "0/0".
        get
        {
            if(currentAvaterItem.AdItemModel == null)
            {
                return "0/0";
            }
            return string.Format("{0}/{1}", currentAvaterItem.AdItemModel.ViewAdCount, currentAvaterItem.PlayADNumber);
        }
    }

    public bool CanViewAd
    {
        // False for items without an ad model. AdBuyCommand uses this as its can-execute check.
        get
        {
            if(currentAvaterItem.AdItemModel == null)
            {
                return false;
            }
            return currentAvaterItem.AdItemModel.CanViewAd;
        }
    }
     
    public ICommand BackCommand
    {
        get;
        private set;
    }

    public ICommand EquipCommand
    {
        get;
        private set;
    }

    public ICommand BuyCommand
    {
        get;
        private set;
    }

    public ICommand AdBuyCommand
    {
        get;
        private set;
    }

    public ICommand PetCommand
    {
        get;
        private set;
    }

    /// <summary>
    /// Bit set of trigger-tutorial flags mirrored from the server. It stays 0 until the reply to
    /// the request sent at the end of Start arrives, so entering the panel before then treats every
    /// tutorial bit as unset.
    /// </summary>
    private uint tutorialState;

    void Start()
    {
        pendingItemList = new List<AvaterItemModel>();
        characterItemList = new ObservableList<AvaterItemModel>();
        // The list must be filled before LoadData, which reads element 0 and scans for the ad
        // character.
        characterItemList.AddRange(BagManager.Instance.AvaterItemList);

        LoadData();

        RegisterCommand();

        BindUtility.AddSource(this, bindName);

        ScreenStates.RegisterStateEvent("AvaterPanel", OnEnterPanel, OnExitPanel);

        ClientService.Instance.ReplySelectCharacterEvent += OnReplySelectCharacterEvent;
        ClientService.Instance.ReplyBuyItemEvent += OnReplyBuyItemEvent;
        
        AdvertisementViewModel.Instance.UpdateAdvertismentState += OnUpdateAdvertismentState;

        Localization.Instance.LanguageChanged += Instance_LanguageChanged;
        ClientService.Instance.ReplyGetTriggerTutorialStateEvent += Instance_ReplyGetTutorialFlagEvent;
        ClientService.Instance.ReplySetTriggerTutorialStateEvent += Instance_ReplySetTutorialFlagEvent;

		ClientService.Instance.ReplyViewAdEvent += OnReplyViewAdEvent;
        // Sent only after ReplyGetTriggerTutorialStateEvent is subscribed, so the reply reaches
        // Instance_ReplyGetTutorialFlagEvent.
        ClientService.Instance.ServerService.GetTriggerTutorialState();

    }

    /// <summary>
    /// Removes each subscription made in Start and the binding source, so no reply reaches this
    /// object after it is destroyed. Only AdvertisementViewModel.Instance is null-checked.
    /// </summary>
    void OnDestroy()
    {
        if(AdvertisementViewModel.Instance != null)
        {
            AdvertisementViewModel.Instance.UpdateAdvertismentState -= OnUpdateAdvertismentState;
        }

        ClientService.Instance.ReplyBuyItemEvent -= OnReplyBuyItemEvent;

        ClientService.Instance.ReplySelectCharacterEvent -= OnReplySelectCharacterEvent;
        ScreenStates.UnregisterStateEvent("AvaterPanel", OnEnterPanel, OnExitPanel);
        BindUtility.RemoveSource(this);
        Localization.Instance.LanguageChanged -= Instance_LanguageChanged;
        ClientService.Instance.ReplyGetTriggerTutorialStateEvent -= Instance_ReplyGetTutorialFlagEvent;
        ClientService.Instance.ReplySetTriggerTutorialStateEvent -= Instance_ReplySetTutorialFlagEvent;
        ClientService.Instance.ReplyViewAdEvent -= OnReplyViewAdEvent;

    }

    /// <summary>
    /// Native-ad replies are ignored. A finished ad whose category name begins with the snowman
    /// prefix refreshes EnableDoublePay.
    /// </summary>
    private void OnReplyViewAdEvent(ViewAdResult result, ViewAdReplyMessage replyMsg)
    {
        if (replyMsg.Category == AdCategory.NativeAd)
        {
            return;
        }

		const string AdCharacterPrefix = "Avater_SnowMan";

		if (result ==  ViewAdResult.Finished
			&& replyMsg.Category.ToString().StartsWith(AdCharacterPrefix))
        {
			NotifyPropertyChanged ("EnableDoublePay");
        }
    }

    /// <summary>
    /// Handles the server's confirmation of a flag write. Once CharacterItem is set, the red point
    /// registered under this object is removed. Once CharacterItemAdHand is set, the ad hand is
    /// turned off; otherwise the hand stays allowed.
    /// </summary>
    private void Instance_ReplySetTutorialFlagEvent(TutorialResult result, uint flag)
    {
        if (result == TutorialResult.Success)
        {
            tutorialState = flag;
            if ((tutorialState & (uint)TriggerTutorialFlagBits.CharacterItem) != 0)
            {
                RedPointUtility.RemoveItem(BaseNodeType.AvaterItem, this);
            }
            if ((tutorialState & (uint)TriggerTutorialFlagBits.CharacterItemAdHand) == 0)
            {
                adHandActive = true;
            }
            else
            {
                adHandActive = false;
                EnableAdHand = false;
            }
        }
    }

    /// <summary>
    /// Handles the initial tutorial state. An unset CharacterItem bit registers a red point under
    /// this object. The ad-hand bit is read the same way as in the set reply.
    /// </summary>
    private void Instance_ReplyGetTutorialFlagEvent(uint flag)
    {
        tutorialState = flag;
        if ((tutorialState & (uint)TriggerTutorialFlagBits.CharacterItem) == 0)
        {
            RedPointUtility.AddItem(BaseNodeType.AvaterItem, this);            
        }
        if ((tutorialState & (uint)TriggerTutorialFlagBits.CharacterItemAdHand) == 0)
        {
            adHandActive = true;
        }
        else
        {
            adHandActive = false;
            EnableAdHand = false;
        }
    }

    void OnEnterPanel()
    {
        UIModelManager.Instance.ActiveUIModelItem("CharacterModel", true);
        BagManager bgm = BagManager.Instance;
        bool adActive = false;
        // First-visit tutorial: the ad character becomes the shown item, and the CharacterItem bit
        // is set locally and on the server so later entries skip this branch. The ad coroutine
        // below then scrolls to that item.
        if ((tutorialState & (uint)TriggerTutorialFlagBits.CharacterItem) == 0)
        {
            adActive = true;

            currentAvaterItem = adAvatarItem;

            tutorialState |= (uint)TriggerTutorialFlagBits.CharacterItem;
            ClientService.Instance.ServerService.SetTriggerTutorialState(tutorialState);
        }
       
        // Selecting through SelectedItemIndex refreshes bindings, the avatar model and the ad
        // hand. This step is skipped when the bag has no current item.
        if (bgm.CurrentAvaterItem != null)
        {
            SelectedItemIndex = characterItemList.IndexOf(currentAvaterItem);
        }

        // Reset before the refresh so that entering the panel plays no select sound.
        canPlaySelectAudio = false;
        UpdatePlayerAvaterModel(true);
        UpdatePetModel();

        NotifyPropertyChanged("BuyButtonType");

        // Cleared after the selection above, which drops anything that selection queued. Only
        // items picked afterwards get their new flag cleared on exit.
        pendingItemList.Clear();

        if(adActive)
        {
            StartCoroutine(ScrollItemAdItem());
        }
        else
        {
            StartCoroutine(ScrollItemNewItem());
        }
    }

    void OnExitPanel()
    {
        UIModelManager.Instance.ActiveUIModelItem("CharacterModel", false);
        canPlaySelectAudio = false;
        // Sends one RemoveCharacterNewFlag request per queued item. The queue is emptied
        // afterwards so a later exit does not resend them.
        foreach(var item in pendingItemList)
        {
            ClientService.Instance.ServerService.RemoveCharacterNewFlag(item.ItemID);
        }
        pendingItemList.Clear();
       
    }

    IEnumerator ScrollItemNewItem()
    {
        // Waits two frames, then scrolls to the first item flagged new, using its position in
        // characterItemList. No scroll happens when no item is new.
        yield return null;
        yield return null;
        int index = 0;
        foreach(var item in characterItemList)
        {
            if(item.IsNew)
            {
                InstanceManager.Instance.avaterScrollController.ForceUpdateScrollPosition(index);
                break;
            }
            index++;
        }
    }

    IEnumerator ScrollItemAdItem()
    {
        yield return null;
        yield return null;

        // Checked after the two-frame wait, so if a tutorial reply turned the hand off in the
        // meantime, no scroll happens.
        if(!adHandActive)
        {
            yield break;
        }

        int index = 0;
        foreach(var item in characterItemList)
        {
            if(item == adAvatarItem)
            {
                InstanceManager.Instance.avaterScrollController.ForceUpdateScrollPosition(index);
                break;
            }
            index++;
        }
    }

    void OnReplyBuyItemEvent(InventoryResult result, ItemType itemType)
    {
        // Only successful character purchases are handled. The got-character display uses the name
        // of the item currently shown, not one taken from the reply.
        if (itemType != ItemType.Character)
        {
            return;
        }
        if (result != InventoryResult.Success)
        {
            return;
        }
        NotifyAllPropertiesChanged();
        CharacterGotController.Instance.GotCharacter(currentAvaterItem.NestChacterData.Name);
    }

    void OnReplySelectCharacterEvent(SelectionResult result)
    {
        if (result != SelectionResult.Success)
        {
            return;
        }
        // On success, plays the selection effect, then sets the bag's current item from the
        // selected ID held by the player. FirstOrDefault leaves it null when no bag item has that
        // ID.
        FxEvent.Invoke(true);
        BagManager bgm = BagManager.Instance;
        string selectedItemID = PlayerCharacter.Instance.PlayerMsg.SelectedCharacter;
        bgm.CurrentAvaterItem = bgm.AvaterItemList.FirstOrDefault(x => x.ItemID == selectedItemID);
        NotifyAllPropertiesChanged();
    }

    private void LoadData()
    {
        BagManager bgm = BagManager.Instance;
        // Needs at least one character item, because element 0 becomes the initial shown item.
        // Each new item gets its own red point. If several items matched AdCharacterID, the last
        // one would be kept.
        currentAvaterItem = characterItemList[0];

        foreach(var item in characterItemList)
        {
            if(item.IsNew)
            {
                RedPointUtility.AddItem(BaseNodeType.AvaterItem, item);
            }

            if(item.ItemID == AdCharacterID)
            {
                adAvatarItem = item;
            }
        }
        
    }

    private void RegisterCommand()
    {
        BackCommand = new RelayCommand(ExitPanel, null);
        EquipCommand = new RelayCommand(EquipSelectedItem, null);
        BuyCommand = new RelayCommand(BuySelectedItem, null);
        // The ad command is enabled only while CanViewAd is true.
        AdBuyCommand = new RelayCommand(AdBuySelectedItem, () => { return CanViewAd; });
        PetCommand = new RelayCommand(() => { MessageBoxManager.Instance.Open("PetMessagebox", new MessageBoxManager.MessageBoxArgs());
            pet.EnterPanel();
        }, null);
    }

    void ExitPanel()
    {
        PlayChangePanelAudio();
        ScreenManager.Instance.ExitCurrentMenu();
    }

    void EquipSelectedItem()
    {
        PlayConfirmAudio();
        ClientService.Instance.ServerService.SelectCharacter(currentAvaterItem.ItemID);
    }

    void BuySelectedItem()
    {
        // Package items send the player to the shop and daily-reward items open the reward box.
        // Only other unlock types send a buy request, whose result arrives through
        // OnReplyBuyItemEvent.
        if(currentAvaterItem.NestChacterData.CharacterUnlockType == Gravity.DOB.CharacterUnlockType.BuyPackage)
        {
            PlayChangePanelAudio();
            ScreenManager.Instance.EnterMenu("ShopPanel");
            return;
        }
        if (currentAvaterItem.NestChacterData.CharacterUnlockType == Gravity.DOB.CharacterUnlockType.DailyReward)
        {
            MessageBoxManager.Instance.Open("DialyRewardMessageBox", new MessageBoxManager.MessageBoxArgs());
            return;
        }
        PlayConfirmAudio();
        ClientService.Instance.ServerService.BuyItem(ItemType.Character,currentAvaterItem.ItemID, 0);
    }

    void AdBuySelectedItem()
    {
        // The confirm sound plays even when nothing is selected.
        PlayConfirmAudio();

        if (currentAvaterItem == null)
            return;

        // Claiming the ad character ends the ad-hand tutorial. The hand is disabled locally, and
        // the bit is written to the server, whose reply then hides the hand.
        if (currentAvaterItem == adAvatarItem && adHandActive)
        {
            adHandActive = false;
            tutorialState |= (uint)TriggerTutorialFlagBits.CharacterItemAdHand;
            ClientService.Instance.ServerService.SetTriggerTutorialState(tutorialState);
        }

        currentAvaterItem.AdItemModel.ClaimCommand.Execute();

    }

    void UpdatePlayerAvaterModel(bool ignoreFx)
    {
        // The select sound plays only if an earlier call set the flag. The avatar asset is then
        // swapped, with ignoreFx passed through to the controller.
        if(canPlaySelectAudio)
        {
            PlaySelectAvaterAudio();
        }
        InstanceManager.Instance.customizationController.ChangeAvatar(currentAvaterItem.AssetName, ignoreFx);
        canPlaySelectAudio = true;
    }

    void UpdatePetModel()
    {
        BagManager bgm = BagManager.Instance;

        // The pet model is left unchanged when the bag has no current pet.
        if (bgm.CurrentPetItem == null) return;

        CustomizationController cc = InstanceManager.Instance.customizationController;
        cc.ChangePet(bgm.CurrentPetItem.AssetName);
    }

    void Instance_LanguageChanged()
    {
        // Relocalizes every item, but among this view model's properties only CurrentName is
        // notified.
        foreach(var item in CharacterItemList)
        {
            item.OnLocalize();
        }
        NotifyPropertyChanged("CurrentName");
    }

    void OnUpdateAdvertismentState()
    {
        // Raises the four properties that depend on ad availability.
        NotifyPropertyChanged("CanViewAd");
        NotifyPropertyChanged("PlayAdCount");
        NotifyPropertyChanged("AdCountDown");
        NotifyPropertyChanged("BuyButtonType");
    }

    private void PlayChangePanelAudio()
    {
        // Each audio helper does nothing when no audio manager instance exists.
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.ChangePanel);
        }
    }

    private void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }

    private void PlaySelectAvaterAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.SelectAvater, this);
        }
    }

    private void PlayUnlockCharacterAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CollectCard);
        }
    }
}
