/*
 * Presents one character item to the view by joining its static CharacterItemData with the
 * player's owned-item message. When the data names an ad item, it also joins the matching
 * AdvertisementItemModel from GameStateManager. SetAvaterItemMsg swaps in the server message,
 * subscribes to it and refreshes all bindings; IsNew changes then keep the item registered with
 * RedPointUtility. IsSelected and IsEquiped are plain view flags set from outside, and OnLocalize
 * refreshes the localized name.
 */
using Gravity.DataBinding;
using Gravity.DOB;

// 角色或者橙光：视图上获取数据
public class AvaterItemModel : BindableObject
{
    CharacterItemData nestCharacterData;
    CharacterItem nestAvaterItemMsg;

    AdvertisementItemModel adItemModel;

    bool isSelected;
    bool isEquiped;
    public AvaterItemModel(CharacterItemData characterData)
    {
        nestCharacterData = characterData;
        // An empty message stands in until SetAvaterItemMsg supplies the player's own one.
        nestAvaterItemMsg = new CharacterItem();
	}

    public CharacterItem NestAvaterItemMsg
    {
        get { return nestAvaterItemMsg; }
    }

    public CharacterItemData NestChacterData
    {
        get { return nestCharacterData; }
    }

    /// <summary>
    /// Looked up lazily and cached once found. While AdItemID is empty or not yet in AdItemModelDic
    /// it returns null, and the lookup is retried on the next read.
    /// </summary>
    public AdvertisementItemModel AdItemModel
    { 
        get
        {
            if (adItemModel != null)
            {
                return adItemModel;
            }
            GameStateManager manager = GameStateManager.Instance;
            if (!string.IsNullOrEmpty(nestCharacterData.AdItemID) && manager.AdItemModelDic.ContainsKey(nestCharacterData.AdItemID))
            {
                adItemModel = manager.AdItemModelDic[nestCharacterData.AdItemID];
            }

            return adItemModel;
        }
    }

    public bool IsNew
    {
        get { return nestAvaterItemMsg.IsNew; }
    }

    /// <summary>
    /// Ownership is inferred from the message carrying a non-empty ItemID.
    /// </summary>
    public bool IsOwn
    {
        get { return !string.IsNullOrEmpty(nestAvaterItemMsg.ItemID) ;}
    }

    // 设置角色的时候，会会受到其他角色的影响
    // 这个选中状态是独立的
    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            SetProperty(ref isSelected, value, "IsSelected");
        }
    }

    // 服务器端已经在使用
    public bool IsEquiped
    {
        get { return isEquiped; }
        set
        {
            SetProperty(ref isEquiped, value, "IsEquiped");
        }
    }

    public string ItemID
    {
        get { return nestCharacterData.ItemID; }
    }

    public ItemType ItemType
    {
        get { return nestCharacterData.ItemType; }
    }
    public CharacterEnum Character
    {
        get { return nestCharacterData.Character; }
    }
    public string IconName
    {
        get { return nestCharacterData.IconName; }
    }

    public string AssetName
    {
        get { return nestCharacterData.AssetName; }
    }

    /// <summary>
    /// Data holds a localization key; the text is fetched on each read, so OnLocalize only has to
    /// raise the change.
    /// </summary>
    public string Name
    {
        get
        {
            string nameKey = nestCharacterData.Name;
            string localizedName = Localization.Instance.Get(nameKey);
            return localizedName;
        }
    }

    public CharacterUnlockType CharacterUnlockType
    {
        get { return nestCharacterData.CharacterUnlockType; }
    }

    /// <summary>
    /// Empty text when no ad model is linked; otherwise the linked model's current countdown
    /// string.
    /// </summary>
    public string AdCountDown
    {
        get { return AdItemModel == null ? string.Empty : AdItemModel.CountDownFormat; }
    }

    /// <summary>
    /// Zero when no ad model is linked.
    /// </summary>
    public int PlayADNumber
    {
        get { return AdItemModel == null ? 0 : AdItemModel.NestData.PlayAdCount; }
    }

    public Payment Paymeny
    {
        get { return nestCharacterData.Payment; }
    }

    public string BuyCharacterIconName
    {
        get { return PlayerCharacter.ConvertMoneyTypeToIconName(Paymeny.Currency); }
    }

    public int BuyCostPrice
    {
        get { return Paymeny.Price; }
    }

    /// <summary>
    /// A null message is ignored and the current one kept. The red point registration follows IsNew
    /// at once, so items already flagged new show the marker without waiting for a change event.
    /// </summary>
    public void SetAvaterItemMsg(CharacterItem msg)
    {
        if (msg == null)
        {
            return;
        }
        nestAvaterItemMsg = msg;
        nestAvaterItemMsg.PropertyChanged += nestAvaterItemMsg_PropertyChanged;
        NotifyAllPropertiesChanged();
        if (IsNew == true)
            RedPointUtility.AddItem(BaseNodeType.AvaterItem, this);
        else
            RedPointUtility.RemoveItem(BaseNodeType.AvaterItem, this);
    }

    /// <summary>
    /// Only IsNew is relayed; each change adds this item under BaseNodeType.AvaterItem or removes
    /// it.
    /// </summary>
    void nestAvaterItemMsg_PropertyChanged(object sender, string propertyName)
    {
        if (propertyName == "IsNew")
        {
            NotifyPropertyChanged("IsNew");
            if (IsNew == true)
                RedPointUtility.AddItem(BaseNodeType.AvaterItem, this);
            else
                RedPointUtility.RemoveItem(BaseNodeType.AvaterItem, this);
        }
    }

    public void OnLocalize()
    {
        NotifyPropertyChanged("Name");
    }
}
