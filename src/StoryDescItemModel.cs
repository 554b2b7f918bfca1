/*
 * Exposes one story description record by its ID and description text. OnLocalize re-raises
 * Description for views bound to it.
 */
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;

public class StoryDescItemModel
    : Gravity.DataBinding.BindableObject
{
    Gravity.DOB.StoryDescItemData nestStoryDescItemData;

    public StoryDescItemModel(Gravity.DOB.StoryDescItemData storyDescItemData)
    {
        nestStoryDescItemData = storyDescItemData;
    }

    public Gravity.DOB.StoryDescItemData NesStoryDescItemData
    {
        get
        {
            return nestStoryDescItemData;
        }
    }

    public string ItemID
    {
        get { return nestStoryDescItemData.ItemID; }
    }

    public string Description
    {
        // This returns the stored Description value as is, with no Localization lookup.
        get { return nestStoryDescItemData.Description; }
    }
    public void OnLocalize()
    {
        NotifyPropertyChanged("Description");
    }
}
