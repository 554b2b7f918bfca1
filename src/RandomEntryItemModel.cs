/*
 * Bindable model for one entry of a random gacha box, wrapping the RandomGachaboxEntry and a
 * RewardItemModel built from its RewardItem in the constructor. ItemID reads the entry while the
 * reward properties read the wrapped reward model; IsSelected, IsFlipItem and SelectCommand are
 * view state set from outside.
 */
using Gravity.DataBinding;
using Gravity.DOB;

public class RandomEntryItemModel : BindableObject
{
    private RandomGachaboxEntry                   nestEntry                     = null;
    private RewardItemModel                       rewardItem                    = null;


    public bool                                   IsSelected
    {
        get
        {
            return isSelected;
        }

        set
        {
            SetProperty(ref isSelected, value, "IsSelected");
        }
    }

    public bool                                   IsFlipItem
    {
        get
        {
            return isFlipItem;
        }

        set
        {
            SetProperty(ref isFlipItem, value, "IsFlipItem");
        }
    }
    private bool                                  isSelected                    = false;
    private bool                                  isFlipItem                    = false;

    public ICommand SelectCommand
    {
        get
        {
            return selectCommand;
        }

        set
        {
            this.SetProperty(ref selectCommand, value, "SelectCommand");
        }
    }
    private ICommand selectCommand;

    public string ItemID
    {
        get
        {
            return nestEntry.EntryItemID;
        }
    }

    public string RewardIcon
    {
        get
        {
            return rewardItem.IconName;
        }
    }

    public string RewardName
    {
        get
        {
            string key = Localization.Instance.Get(rewardItem.Name);

            // The localized reward name serves as a format string, so a {0} placeholder in it
            // receives the reward count.
            return string.Format(key, rewardItem.Count);
        }
    }

    public RandomEntryItemModel(RandomGachaboxEntry entry)
    {
        nestEntry = entry;
        // Built once here, so RewardIcon and RewardName always reflect the entry's RewardItem as
        // it was at construction.
        rewardItem = new RewardItemModel(entry.RewardItem);
    }
}
