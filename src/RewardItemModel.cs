/*
 * Bindable view model for one reward entry. It holds an item's type, ID, icon, name, descriptions
 * and count, plus the flags and events a view binds to for glow, scale, spring and fly animations.
 * SetRewardItemBaseInfo fills it by looking the item up in the GameDataSet table that matches its
 * ItemType, while the copy overload of SetRewardItemInfo takes the fields from another model.
 * Setting Count also refreshes IsShowCount and CollectCount. RewardItemIdentify recomputes a
 * currency count that includes any linked extra amount.
 */
using Gravity;
using Gravity.DOB;
using Gravity.DataBinding;
using UnityEngine;

public class RewardItemModel : BaseItemModel
{
	private string itemID;

	private string frameName;

	private string iconName;

	private string iconBGName;

	private string name;

	private string nameFormat;

	private string desc;

	private string levelDesc;

	private string bagDesc;

	private string collectCount;

	private bool canUseDetailCommand;

	private bool canUseGlowBg;

	private bool isGetReward;

	private bool isExtraGive;

	/// <summary>
	/// IsScaleAnimate and FlyEvent start as new BooleanEvent instances rather than null.
	/// </summary>
	private BooleanEvent isScaleAnimate = new BooleanEvent();

	private bool enableSpringAnimation;

	private BooleanEvent flyEvent = new BooleanEvent();

	private bool isShowCount;

	private bool isSGrade;

	private string fxName;

	private ItemType itemType;

	private int count;

	private int preOwnItemCount;

	private ICommand flyFinishCommand;

	private ICommand showRewardDetailCommand;

	public override ItemType ItemType => itemType;

	/// <summary>
	/// Unlike the other setters, ItemID writes the field directly and raises no change
	/// notification.
	/// </summary>
	public override string ItemID
	{
		get
		{
			return itemID;
		}
		set
		{
			itemID = value;
		}
	}

	public string FrameName
	{
		get
		{
			return frameName;
		}
		set
		{
			SetProperty(ref frameName, value, "FrameName");
		}
	}

	public override string IconName
	{
		get
		{
			return iconName;
		}
		set
		{
			SetProperty(ref iconName, value, "IconName");
		}
	}

	public string IconBGName
	{
		get
		{
			return iconBGName;
		}
		set
		{
			SetProperty(ref iconBGName, value, "IconBGName");
		}
	}

	public override string Name
	{
		get
		{
			return name;
		}
		set
		{
			SetProperty(ref name, value, "Name");
		}
	}

	public string NameFormat
	{
		get
		{
			return nameFormat;
		}
		set
		{
			SetProperty(ref nameFormat, value, "NameFormat");
		}
	}

	public string Desc
	{
		get
		{
			return desc;
		}
		set
		{
			SetProperty(ref desc, value, "Desc");
		}
	}

	public string LevelDesc
	{
		get
		{
			return levelDesc;
		}
		set
		{
			SetProperty(ref levelDesc, value, "LevelDesc");
		}
	}

	public string BagDesc
	{
		get
		{
			return bagDesc;
		}
		set
		{
			SetProperty(ref bagDesc, value, "BagDesc");
		}
	}

	public string CollectCount
	{
		get
		{
			return collectCount;
		}
		set
		{
			SetProperty(ref collectCount, value, "CollectCount");
		}
	}

	public bool CanUseDetailCommand
	{
		get
		{
			return canUseDetailCommand;
		}
		set
		{
			SetProperty(ref canUseDetailCommand, value, "CanUseDetailCommand");
		}
	}

	public bool CanUseGlowBg
	{
		get
		{
			return canUseGlowBg;
		}
		set
		{
			SetProperty(ref canUseGlowBg, value, "CanUseGlowBg");
		}
	}

	public bool IsGetReward
	{
		get
		{
			return isGetReward;
		}
		set
		{
			SetProperty(ref isGetReward, value, "IsGetReward");
		}
	}

	public bool IsExtraGive
	{
		get
		{
			return isExtraGive;
		}
		set
		{
			SetProperty(ref isExtraGive, value, "IsExtraGive");
		}
	}

	public BooleanEvent IsScaleAnimate
	{
		get
		{
			return isScaleAnimate;
		}
		set
		{
			SetProperty(ref isScaleAnimate, value, "IsScaleAnimate");
		}
	}

	public bool EnableSpringAnimation
	{
		get
		{
			return enableSpringAnimation;
		}
		set
		{
			SetProperty(ref enableSpringAnimation, value, "EnableSpringAnimation");
		}
	}

	public bool IsShowCount
	{
		get
		{
			return isShowCount;
		}
		set
		{
			SetProperty(ref isShowCount, value, "IsShowCount");
		}
	}

	public bool IsSGrade
	{
		get
		{
			return isSGrade;
		}
		set
		{
			SetProperty(ref isSGrade, value, "IsSGrade");
		}
	}

	public string FxName
	{
		get
		{
			return fxName;
		}
		set
		{
			SetProperty(ref fxName, value, "FxName");
		}
	}

	public BooleanEvent FlyEvent
	{
		get
		{
			return flyEvent;
		}
		set
		{
			SetProperty(ref flyEvent, value, "FlyEvent");
		}
	}

	public int Count
	{
		get
		{
			return count;
		}
		set
		{
			// The dependent fields update only when SetProperty reports a change. Setting 3 makes
			// IsShowCount true and CollectCount "3"; setting 0 hides the count.
			if (SetProperty(ref count, value, "Count"))
			{
				IsShowCount = count != 0;
				CollectCount = count.ToString();
			}
		}
	}

	public int PreOwnItemCount
	{
		get
		{
			return preOwnItemCount;
		}
		set
		{
			SetProperty(ref preOwnItemCount, value, "PreOwnItemCount");
		}
	}

	/// <summary>
	/// Computed by the base ItemCount(), not taken from count.
	/// </summary>
	public int OwnItemCount => ItemCount();

	/// <summary>
	/// Name and count are joined with an "x"; for example, name "Gem" and count 5 give "Gemx5".
	/// </summary>
	public string FormatNameCount => $"{name}x{count}";

	public ICommand FlyFinishCommand
	{
		get
		{
			return flyFinishCommand;
		}
		set
		{
			SetProperty(ref flyFinishCommand, value, "FlyFinishCommand");
		}
	}

	public ICommand ShowRewardDetailCommand
	{
		get
		{
			return showRewardDetailCommand;
		}
		set
		{
			SetProperty(ref showRewardDetailCommand, value, "ShowRewardDetailCommand");
		}
	}

	public RewardItemModel()
	{
	}

	/// <summary>
	/// This constructor and the next set only the given fields without any table lookup, though
	/// Count still drives IsShowCount and CollectCount.
	/// </summary>
	public RewardItemModel(string iconName, int count)
	{
		IconName = iconName;
		Count = count;
		ShowRewardDetailCommand = new RelayCommand(ClickIconAction, null);
	}

	public RewardItemModel(string id, string icoName, int count)
	{
		ItemID = id;
		IconName = icoName;
		Count = count;
		ShowRewardDetailCommand = new RelayCommand(ClickIconAction, null);
	}

	/// <summary>
	/// Fills the model through the table lookup in SetRewardItemInfo.
	/// </summary>
	public RewardItemModel(Reward data)
	{
		SetRewardItemInfo(data.ItemType, data.ItemID, data.Amount);
	}

	private void ClickIconAction()
	{
	}

	/// <summary>
	/// Most values are copied straight into fields and raise no notification; only IconName and
	/// ShowRewardDetailCommand go through their setters. Because count bypasses the Count setter,
	/// IsShowCount keeps its current value. Fields such as nameFormat, bagDesc and the animation
	/// flags are not copied.
	/// </summary>
	public void SetRewardItemInfo(RewardItemModel other)
	{
		itemType = other.itemType;
		itemID = other.itemID;
		IconName = other.IconName;
		iconBGName = other.iconBGName;
		name = other.name;
		desc = other.desc;
		levelDesc = other.levelDesc;
		collectCount = other.collectCount;
		canUseDetailCommand = other.canUseDetailCommand;
		count = other.count;
		frameName = other.frameName;
		ShowRewardDetailCommand = new RelayCommand(ClickIconAction, null);
	}

	/// <summary>
	/// The command is created before the lookup, so it exists even when the item type falls to the
	/// default branch.
	/// </summary>
	public void SetRewardItemInfo(ItemType itemType, string itemID, int amount)
	{
		ShowRewardDetailCommand = new RelayCommand(ClickIconAction, null);
		SetRewardItemBaseInfo(itemType, itemID, amount);
	}

	public void RewardItemIdentify()
	{
		// Only currency items are recomputed. Count becomes the table amount, plus the amount of
		// the currency entry named by Extra when that entry exists; for example, 100 plus an extra
		// entry of 20 gives 120. Other types keep their count.
		if (itemType == ItemType.Currency)
		{
			CurrencyItemData currencyItemData = GameDataSet.Instance.GetCurrencyItemData(itemID);
			Count = currencyItemData.Amount;
			if (!string.IsNullOrEmpty(currencyItemData.Extra))
			{
				CurrencyItemData currencyItemData2 = GameDataSet.Instance.GetCurrencyItemData(currencyItemData.Extra);
				if (currencyItemData2 != null)
				{
					Count += currencyItemData2.Amount;
				}
			}
		}
	}

	public void SetRewardItemBaseInfo(ItemType itemType, string itemID, int amount)
	{
		GameDataSet instance = GameDataSet.Instance;
		this.itemType = itemType;
		this.itemID = itemID;
		// Each branch reads the matching data table. desc and bagDesc stay empty for characters
		// and pets, and special items take a separate bag description. name, desc and bagDesc are
		// written without notification, while IconName and Count use their setters. An unknown
		// type logs a warning and keeps only the new type and ID.
		switch (itemType)
		{
		case ItemType.Currency:
		{
			CurrencyItemData currencyItemData2 = instance.GetCurrencyItemData(itemID);
			IconName = currencyItemData2.IconName;
			iconBGName = string.Empty;
			name = currencyItemData2.Name;
			Count = amount;
			desc = currencyItemData2.Description;
			bagDesc = currencyItemData2.Description;
			break;
		}
		case ItemType.Character:
		{
			CharacterItemData characterItemData = instance.GetCharacterItemData(itemID);
			IconName = characterItemData.IconName;
			iconBGName = string.Empty;
			name = characterItemData.Name;
			Count = amount;
			desc = string.Empty;
			bagDesc = string.Empty;
			break;
		}
		case ItemType.Pet:
		{
			PetItemData petItemData = instance.GetPetItemData(itemID);
			IconName = petItemData.IconName;
			iconBGName = string.Empty;
			name = petItemData.Name;
			Count = amount;
			desc = string.Empty;
			bagDesc = string.Empty;
			break;
		}
		case ItemType.Package:
		{
			PackageItemData packageItemData = instance.GetPackageItemData(itemID);
			IconName = packageItemData.IconName;
			iconBGName = string.Empty;
			name = packageItemData.Name;
			Count = amount;
			desc = packageItemData.Description;
			bagDesc = packageItemData.Description;
			break;
		}
		case ItemType.Hint:
		{
			HintItemData hintItemData = instance.GetHintItemData(itemID);
			IconName = hintItemData.IconName;
			iconBGName = string.Empty;
			name = hintItemData.Name;
			Count = amount;
			desc = hintItemData.Description;
			bagDesc = hintItemData.Description;
			break;
		}
		case ItemType.Fragment:
		{
			FragmentItemData fragmentItemData = instance.GetFragmentItemData(itemID);
			IconName = fragmentItemData.IconName;
			iconBGName = string.Empty;
			name = fragmentItemData.Name;
			Count = amount;
			desc = fragmentItemData.Description;
			bagDesc = fragmentItemData.Description;
			break;
		}
		case ItemType.CardItem:
		{
			CardItemData cardItemData = instance.GetCardItemData(itemID);
			IconName = cardItemData.IconName;
			iconBGName = string.Empty;
			name = cardItemData.Name;
			Count = amount;
			desc = cardItemData.Description;
			bagDesc = cardItemData.Description;
			break;
		}
		case ItemType.SpecialItem:
		{
			SpecialItemData specialItemData = instance.GetSpecialItemData(itemID);
			IconName = specialItemData.IconName;
			iconBGName = string.Empty;
			name = specialItemData.Name;
			desc = specialItemData.Description;
			bagDesc = specialItemData.BagDescription;
			Count = amount;
			break;
		}
		default:
			Debug.LogWarning("Invalid ItemType.");
			break;
		}
	}

	/// <summary>
	/// Raises a notification for every property, which is how values assigned straight to fields
	/// reach bound views.
	/// </summary>
	public void ForceRefreshItemInfo()
	{
		NotifyAllPropertiesChanged();
	}
}
