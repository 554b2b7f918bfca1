/*
 * Holds the data shown for an item's details. Each Open method copies the item's icon, name and
 * description into bindable properties and sets InfoType. It then raises ItemInfoCategory by hand,
 * because that property is computed and the InfoType setter does not raise it. Card items and
 * fragments open a preview through NewCollectItemViewModel with a count of 0. Insets open the
 * ItemInfoMessageBox, which BackCommand closes.
 */
using Gravity.DataBinding;

public class ItemInfoViewModel : BindableMonoBehaviour
{
    const string bindName = "ItemInfoViewModel";

    public enum InfoItemType
    {
        CardItem,
        Fragment,
        Inset,
    }

    string iconName;
    string name;
    string description;
    InfoItemType infoType;

    public InfoItemType InfoType
    {
        get
        {
            return infoType;
        }
        set
        {
            SetProperty(ref infoType, value);
        }
    }

    public string IconName
    {
        get
        {
            return iconName;
        }
        set
        {
            SetProperty(ref iconName, value);
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            SetProperty(ref name, value);
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
        set
        {
            SetProperty(ref description, value);
        }
    }

    /// <summary>
    /// The enum's position as an integer: CardItem is 0, Fragment is 1 and Inset is 2. It has no
    /// setter, so it has to be raised by hand after InfoType changes.
    /// </summary>
    public int ItemInfoCategory
    {
        get
        {
            return (int)InfoType;
        }
    }

    public ICommand BackCommand { get; private set; }

    private void Start()
	{
        BackCommand = new RelayCommand(ExitCurrentPanel);
        BindUtility.AddSource(this, bindName);
    }

	private void OnDestroy()
	{
        BindUtility.RemoveSource(this);
    }

    void ExitCurrentPanel()
    {
        MessageBoxManager.Instance.Close("ItemInfoMessageBox", true);
    }

    public void OpenItemInfo(CardItemModel cardItem)
    {
        IconName = cardItem.IconName;
        Name = cardItem.Name;
        Description = cardItem.Description;

        InfoType = InfoItemType.CardItem;
        NotifyPropertyChanged("ItemInfoCategory");

        // The card's data decides between the scrolling preview and the plain one.
        if (cardItem.NestCardItemData.ContentScroll == true)
        {
            NewCollectItemViewModel.Instance.EnableScrollCardItemPreview(IconName, Name, 0, Description);
        }
        else
        {
            NewCollectItemViewModel.Instance.EnableCardItemPreview(IconName, Name, 0, Description);
        }
    }

    public void OpenItemInfo(FragmentItemInfo fragmentItem)
    {
        IconName = fragmentItem.IconName;
        Name = fragmentItem.Name;
        Description = fragmentItem.Description;

        InfoType = InfoItemType.Fragment;
        NotifyPropertyChanged("ItemInfoCategory");
        NewCollectItemViewModel.Instance.EnableCollectItemPreview(IconName, Name, 0, Description);
    }

    /// <summary>
    /// Only the icon is replaced, so Name and Description keep the values from the last item that
    /// was opened.
    /// </summary>
    public void OpenInset(string insetIconName)
    {
        IconName = insetIconName;

        InfoType = InfoItemType.Inset;
        NotifyPropertyChanged("ItemInfoCategory");
        MessageBoxManager.Instance.Open("ItemInfoMessageBox", new MessageBoxManager.MessageBoxArgs());
    }
}
