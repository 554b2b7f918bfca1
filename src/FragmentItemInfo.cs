/*
 * Bindable model for one fragment item. It combines the static fragment data with a live
 * FragmentItem message. Ownership means the message carries a non-empty ItemID, and its Count is
 * forwarded as a property. The select command opens the item info panel, and the lock command
 * shows the unlock hint as a toast. SetFragmentItemMsg swaps in the player's message and
 * subscribes to its Count changes.
 */
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;

public class FragmentItemInfo : Gravity.DataBinding.BindableObject
{
    Gravity.DOB.FragmentItemData nestPickUpItemData;
    Gravity.DOB.FragmentItem nestFragmentMsg;

    private ICommand selectCommand;
    private ICommand selectLockCommand;

    public FragmentItemInfo(Gravity.DOB.FragmentItemData fragmentData)
    {
        nestPickUpItemData = fragmentData;
        // An empty message is created so that Count and IsOwnItem can be read before
        // SetFragmentItemMsg supplies the player's message.
        nestFragmentMsg = new Gravity.DOB.FragmentItem();

        SelectCommand = new RelayCommand(OnClickFragment);
        SelectLockCommand = new RelayCommand(OnClickLock);
    }
    public Gravity.DOB.FragmentItem NestFragmentMsg
    {
        get
        {
            return nestFragmentMsg;
        }
    }
    public Gravity.DOB.FragmentItemData NestPickUpItemData
    {
        get
        {
            return nestPickUpItemData;
        }
    }

    public string ItemID
    {
        get { return nestPickUpItemData.ItemID; }
    }

    public Gravity.DOB.ItemType ItemType
    {
        get { return nestPickUpItemData.ItemType; }
    }

    public string IconName
    {
        get { return nestPickUpItemData.IconName; }
    }

    public string Name
    {
        get
        {
            string id = nestPickUpItemData.Name;
            string text = Localization.Instance.Get(id);
            return text;
        }
    }

    public string Description
    {
        get
        {
            string id = nestPickUpItemData.Description;
            string text = Localization.Instance.Get(id);
            return text;
        }
    }

    public string UnlockDesc
    {
        get
        {
            string id = nestPickUpItemData.UnlockDesc;
            string text = Localization.Instance.Get(id);
            return text;
        }
    }

    public bool IsOwnItem
    {
        // Ownership is tested by the presence of an item ID on the message, not by a positive
        // count.
        get { return !string.IsNullOrEmpty(nestFragmentMsg.ItemID); }
    }
    public int Count
    {
        get { return nestFragmentMsg.Count; }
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
    private void OnClickFragment()
    {
        PlayConfirmAudio();
        InstanceManager.Instance.itemInfo.OpenItemInfo(this);
    }

    private void OnClickLock()
    {
        PlayConfirmAudio();
        // Unlike the card model, the hint always comes from the fragment's UnlockDesc key.
        InstanceManager.Instance.toast.ShowGeneralText(UnlockDesc);
    }
    public void SetFragmentItemMsg(Gravity.DOB.FragmentItem msg)
    {
        // A null message is ignored, and the current message stays in place.
        if (msg == null)
        {
            return;
        }
        nestFragmentMsg = msg;
        // Both properties are raised before subscribing, so views show the new message's values at
        // once.
        this.NotifyPropertyChanged("IsOwnItem");
        this.NotifyPropertyChanged("Count");
        nestFragmentMsg.PropertyChanged += nestFragmentMsg_PropertyChanged;
    }

    public void OnLocalize()
    {
        // These are the three properties read through Localization, so only these need refreshing
        // after a language change.
        NotifyPropertyChanged("Name");
        NotifyPropertyChanged("Description");
        NotifyPropertyChanged("UnlockDesc");
    }

    void nestFragmentMsg_PropertyChanged(object sender, string propertyName)
    {
        // Only Count is forwarded. IsOwnItem is raised only when a new message is set.
        if (propertyName == "Count")
        {
            NotifyPropertyChanged("Count");
        }
    }
    void PlayConfirmAudio()
    {
        // The sound plays only when Unity's truth test finds an audio manager.
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }
}
