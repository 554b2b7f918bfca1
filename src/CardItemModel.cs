/*
 * Wraps one card's static data and its live count message as a bindable view model. The locked,
 * collecting and owned states and the progress values all come from the message's Count compared
 * with the Amount in the card's unlock requirement. SetCardItemMsg swaps in a live message, raises
 * every count-derived notification, and subscribes so that later Count changes raise them again.
 * The three relay commands send clicks to the item info panel, to an unlock-hint toast or to the
 * fragment being collected, and each plays the confirm sound first. Call OnLocalize after a
 * language change so the localized texts are read again.
 */
using System;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;

public class CardItemModel:BindableObject
{
    Gravity.DOB.CardItemData nestCardItemData;
    Gravity.DOB.CardItem nestCardMsg;

    private ICommand selectCommand;
    private ICommand selectLockCommand;
    private ICommand selectCollectCommand;

    public CardItemModel(Gravity.DOB.CardItemData cardItemData)
    {
        nestCardItemData = cardItemData;
        // An empty CardItem is created so that every count-based property can be read before
        // SetCardItemMsg supplies the real message.
        nestCardMsg = new Gravity.DOB.CardItem();

        // The commands go through the property setters, so SetProperty raises a change for each
        // one as it is assigned.
        SelectCommand = new RelayCommand(OnClickCard);
        SelectLockCommand = new RelayCommand(OnClickLock);
        SelectCollectCommand = new RelayCommand(OnClickCollecting);
    }
    public Gravity.DOB.CardItem NestCardMsg
    {
        get
        {
            return nestCardMsg;
        }
    }
    public Gravity.DOB.CardItemData NestCardItemData
    {
        get
        {
            return nestCardItemData;
        }
    }

    public string ItemID
    {
        get { return nestCardItemData.ItemID; }
    }

    public Gravity.DOB.ItemType ItemType
    {
        get { return nestCardItemData.ItemType; }
    }

    public string IconName
    {
        get { return nestCardItemData.IconName; }
    }

    public string Name
    {
        get
        {
            string id = nestCardItemData.Name;
            string text = Localization.Instance.Get(id);
            return text;
        }
    }

    public string Description
    {
        get
        {
            string id = nestCardItemData.Description;
            string text = Localization.Instance.Get(id);
            return text;
        }
    }

    public string UnlockDesc
    {
        get
        {
            string id = nestCardItemData.UnlockDesc;
            string text = Localization.Instance.Get(id);
            return text;
        }
    }

    public int NeedCollectItemCount
    {
        // The requirement is 0 when the card has no UnlockCardInfo. In that case a count of 0
        // makes IsOwnItem and IsLocked both true.
        get { return nestCardItemData.UnlockCardInfo != null ? nestCardItemData.UnlockCardInfo.Amount : 0; }
    }
    public string CollectItemID
    {
        // This is null when the card has no unlock requirement. Both CollectIconName and
        // OnClickCollecting use it as a lookup key.
        get { return nestCardItemData.UnlockCardInfo != null ? nestCardItemData.UnlockCardInfo.ItemID : null; }
    }
    public ICommand SelectCommand
    {
        get { return this.selectCommand; }
        set { this.SetProperty(ref this.selectCommand, value, "SelectCommand"); }
    }
    public ICommand SelectLockCommand
    {
        get { return this.selectLockCommand; }
        set { this.SetProperty(ref this.selectLockCommand, value, "SelectLockCommand"); }
    }
    public ICommand SelectCollectCommand
    {
        get { return this.selectCollectCommand; }
        set { this.SetProperty(ref this.selectCollectCommand, value, "SelectCollectCommand"); }
    }
    public bool IsOwnItem
    {
        get
        {
            // For example, a count of 3 against a requirement of 5 gives false, and a count of 5
            // gives true.
            return CurrentCollectItemCount >= NeedCollectItemCount;
        }
    }
    public bool IsLocked
    {
        get
        {
            // Only the count is checked here, so a card with any count above 0 is never locked,
            // whatever the requirement.
            return CurrentCollectItemCount <= 0;
        }
    }
    public bool IsCollecting
    {
        get
        {
            // The count must lie strictly between 0 and the requirement. With a requirement of 5,
            // counts 1 to 4 are collecting and counts 0 and 5 are not.
            return CurrentCollectItemCount > 0 && CurrentCollectItemCount < NeedCollectItemCount;
        }
    }
    public int CurrentCollectItemCount
    {
        get
        {
            return nestCardMsg.Count;
        }
    }
    public string ProgressDesc
    {
        get
        {
            return string.Format("{0}/{1}", CurrentCollectItemCount, NeedCollectItemCount);
        }
    }
    public float Progress
    {
        get
        {
            // Both operands are cast to float, so a count of 2 against 5 gives 0.4 instead of
            // integer division's 0.
            return (float)CurrentCollectItemCount/(float)NeedCollectItemCount;
        }
    }
    public string CollectIconName
    {
        get
        {
            GameDataSet gameDataSet = GameDataSet.Instance;
            // The fragment data is looked up by the requirement's item ID each time this property
            // is read.
            FragmentItemData data = gameDataSet.GetFragmentItemData(this.CollectItemID);
            return data.IconName;
        }
    }

    #region Function
    public void OnLocalize()
    {
        NotifyPropertyChanged("Name");
        NotifyPropertyChanged("Description");
        NotifyPropertyChanged("UnlockDesc");
    }
    void OnClickCard()
    {
        PlayConfirmAudio();
        InstanceManager.Instance.itemInfo.OpenItemInfo(this);
        // The guide's wait timer is reset only while the guide component is active and enabled.
        if (InstanceManager.Instance.flipBookGuide.isActiveAndEnabled)
        {
            FlipBookGuide.Instance.ResetWaitDuration();
        }
    }
    void OnClickLock()
    {
        PlayConfirmAudio();

        // When ContentScroll is set, the hint comes from the separate EndlessUnlockDesc key.
        // Otherwise the regular localized UnlockDesc is shown.
        if (nestCardItemData.ContentScroll == true)
        {
            string id = nestCardItemData.EndlessUnlockDesc;
            string text = Localization.Instance.Get(id);
            InstanceManager.Instance.toast.ShowGeneralText(text);
        }
        else
        {
            InstanceManager.Instance.toast.ShowGeneralText(UnlockDesc);
        }
        if (InstanceManager.Instance.flipBookGuide.isActiveAndEnabled)
        {
            FlipBookGuide.Instance.ResetWaitDuration();
        }
    }

    void OnClickCollecting()
    {
        PlayConfirmAudio();
        BagManager bag = BagManager.Instance;
        FragmentItemInfo info = null;
        // The info panel opens only if the bag already holds the required fragment. The guide
        // timer below is reset in either case, without the enabled check the other handlers use.
        if (bag.FragmentDic.TryGetValue(this.CollectItemID,out info))
        {
            InstanceManager.Instance.itemInfo.OpenItemInfo(info);
        }
        FlipBookGuide.Instance.ResetWaitDuration();
    }

    public void SetCardItemMsg(Gravity.DOB.CardItem msg)
    {
        // A null message is ignored, and the current message stays in place.
        if (msg == null)
        {
            return;
        }
        nestCardMsg = msg;
        // The notifications are raised before subscribing, so bound views pick up the new
        // message's count at once.
        NotifyCountChange();
        nestCardMsg.PropertyChanged += nestFragmentMsg_PropertyChanged;
    }

    void nestFragmentMsg_PropertyChanged(object sender, string propertyName)
    {
        // Only Count is forwarded, because every derived state on this model reads only that field
        // of the message.
        if (propertyName == "Count")
        {
            NotifyCountChange();
        }
    }
    /// <summary>
    /// Raises each property that is computed from CurrentCollectItemCount, so the progress bar and
    /// the state flags stay in step.
    /// </summary>
    public void NotifyCountChange()
    {
        NotifyPropertyChanged("CurrentCollectItemCount");
        NotifyPropertyChanged("IsOwnItem");
        NotifyPropertyChanged("IsLocked");
        NotifyPropertyChanged("ProgressDesc");
        NotifyPropertyChanged("Progress");
        NotifyPropertyChanged("IsCollecting");
    }
    void PlayConfirmAudio()
    {
        // The manager is checked through Unity's object truth test, so no sound plays when no
        // audio manager exists.
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }
    #endregion
}
