/*
 * Fills and opens a reward preview popup. PreviewItem copies a reward item's localized name and
 * icon into bound properties and opens "RewardPreviewMessagebox", and CloseCommand closes that
 * same box. The object is a binding source from Start until OnDestroy.
 */
using UnityEngine;
using Gravity.DataBinding;

public class PageRewardPreviewViewModel : BindableMonoBehaviour
{

    #region field

    private const string BindName = "PageRewardPreviewViewModel";

    private bool isCharacter;

    private string title;

    private string iconName;

    private string itemName;

    #endregion

    #region property

    public bool IsCharacter
    {
        get { return isCharacter; }
        set { this.SetProperty(ref isCharacter, value, "IsCharacter"); }
    }

    public string Title
    {
        get { return title; }
        set { this.SetProperty(ref title, value, "Title"); }
    }

    public string IconName
    {
        get { return iconName; }
        set { this.SetProperty(ref iconName, value, "IconName"); }
    }

    public string ItemName
    {
        get { return itemName; }
        set { this.SetProperty(ref itemName, value, "ItemName"); }
    }

    #endregion

    #region command property

    public ICommand CloseCommand { get; private set; }

    #endregion

    #region private method

    // Use this for initialization
    void Start()
    {
        CloseCommand = new RelayCommand(() =>
        {
            MessageBoxManager.Instance.Close("RewardPreviewMessagebox");
        });

        BindUtility.AddSource(this, BindName);
    }

    void OnDestroy()
    {
        BindUtility.RemoveSource(this);
    }

    #endregion

    #region external call

    /// <summary>
    /// A null item is ignored and the box stays closed. For characters, the localized name is shown
    /// as is. For other items, it is used as a format template with Count filled in, so a template
    /// "{0} gems" with Count 30 becomes "30 gems". Title is not set here.
    /// </summary>
    public void PreviewItem(RewardItemModel item, bool isCharacter)
    {
        if (item == null) return;

        IsCharacter = isCharacter;

        if (isCharacter){
            ItemName = Localization.Instance.Get(item.Name);
        } else {
            ItemName = string.Format(Localization.Instance.Get(item.Name), item.Count);
        }
            
        IconName = item.IconName;
        MessageBoxManager.Instance.Open("RewardPreviewMessagebox");
    }

    #endregion
}
