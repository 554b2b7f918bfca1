/*
 * Bindable model for one pet entry, pairing static PetItemData with the player's PetItem message.
 * The constructor starts with an empty PetItem, and SetPetItemMsg swaps in a received message,
 * subscribes to it and raises change notifications for every property so IsNew and IsOwn refresh.
 * IsSelected and IsEquiped are local view flags held only here.
 */
using Gravity.DataBinding;
using Gravity.DOB;

public class PetItemModel : BindableObject
{
    //NestInstances
    PetItemData                                 nestPetData;
    /// <summary>
    /// Replaced by SetPetItemMsg; the constructor's empty PetItem keeps IsNew and IsOwn readable
    /// before that.
    /// </summary>
    PetItem                                     nestPetItem;

    //Private fields
    bool                                        isSelected                      = false;
    bool                                        isEquiped                       = false;


    //Publish Properties
    public PetItemData                          NestPetData
    {
        get
        {
            return nestPetData;
        }
    }

    public PetItem                              NestPetItem
    {
        get
        {
            return nestPetItem;
        }
    }

    public PetEnum                              Pet
    {
        get
        {
            return nestPetData.Pet;
        }
    }

    public string                               IconName
    {
        get
        {
            return nestPetData.IconName;
        }
    }

    public string                               AssetName
    {
        get
        {
            return nestPetData.AssetName;
        }
    }

    public string                               Name
    {
        get
        {
            string key = nestPetData.Name;
            string result = Localization.Instance.Get(key);
            return result;
        }
    }

    public bool                                 IsNew
    {
        get
        {
            return nestPetItem.IsNew;
        }
    }


    public bool                                 IsOwn
    {
        get
        {
            // Ownership is judged only by the message's ItemID being non-empty, not by matching it
            // against the data's ItemID.
            return !string.IsNullOrEmpty(nestPetItem.ItemID);
        }
    }

    public bool                                 IsSelected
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

    public bool                                 IsEquiped
    {
        get
        {
            return isEquiped;
        }

        set
        {
            SetProperty(ref isEquiped, value, "IsEquiped");
        }
    }

    public string                               ItemID
    {
        get
        {
            return nestPetData.ItemID;
        }
    }

    public ItemType                             ItemType
    {
        get
        {
            return nestPetData.ItemType;
        }
    }

    public ICommand                             SelectCommond
    {
        get
        {
            return selectCommond;
        }

        set
        {
            SetProperty(ref selectCommond, value, "SelectCommond");
        }
    }
    private ICommand selectCommond;

    //Constructor
    public PetItemModel(PetItemData nestPetData)
    {
        this.nestPetData = nestPetData;
        nestPetItem = new PetItem();
    }

    //Methods
    public void SetPetItemMsg(PetItem msg)
    {
        // A null message is ignored, keeping the previous message and its subscription.
        if(msg == null)
        {
            return;
        }
        nestPetItem = msg;
        nestPetItem.PropertyChanged += OnPetItemMsgPropertyChanged;
        // OnPetItemMsgPropertyChanged has an empty body, so later changes to the message raise
        // nothing, and this call is the refresh bound views get.
        NotifyAllPropertiesChanged();
    }

    void OnPetItemMsgPropertyChanged(object obj, string propertyName)
    { 
    }

    public void OnLocalize()
    {
        // Name is looked up on every read, so raising it here makes views fetch the text in the
        // new language.
        NotifyPropertyChanged("Name");
    }
}
