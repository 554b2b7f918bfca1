/*
 * Presents a purchasable package in the shop: a localised name and description, a reward list
 * built once from the package's Reward data, and an ownership flag derived from the player's
 * payment state. The constructor subscribes to that payment message so that a change to
 * PackageFlag re-notifies IsOwnPackage. OpenCommand only plays the confirm sound.
 */
using Gravity;
using Gravity.DOB;
using Gravity.DataBinding;
using UnityEngine;

public class GamePackageItemModel : ShopItemModel
{
	private PackageItemData nestPackageItemData;

	private PaymentStateMessage paymentMsg;

	private ObservableList<RewardItemModel> rewardList;

	public PackageItemData NestPackageItemData => nestPackageItemData;

	public PackageCategoryFlag ItemCategory => nestPackageItemData.ItemCategory;

	public string PackageID => nestPackageItemData.ItemID;

	public string Name
	{
		get
		{
			string text = nestPackageItemData.Name;
			string text2 = Localization.Instance.Get(text);
			return text2;
		}
	}

	public string IconName => nestPackageItemData.IconName;

	public string Description
	{
		get
		{
			string text = nestPackageItemData.Description;
			string text2 = Localization.Instance.Get(text);
			return text2;
		}
	}

	public string Owner => string.Empty;

	/// <summary>
	/// Owned when the player's package flag bitmask shares any bit with this package's category
	/// flag.
	/// </summary>
	public bool IsOwnPackage => (paymentMsg.PackageFlag & nestPackageItemData.ItemCategory) != 0;

	public ObservableList<RewardItemModel> RewardList
	{
		get
		{
			return rewardList;
		}
		set
		{
			SetProperty(ref rewardList, value, "RewardList");
		}
	}

	public ICommand OpenCommand
	{
		get;
		private set;
	}

	public GamePackageItemModel(int shopItemID, ShopItemData shopItemData, PackageItemData packageItemData)
		: base(shopItemID, shopItemData)
	{
		nestPackageItemData = packageItemData;
		rewardList = new ObservableList<RewardItemModel>();
		// Null Data leaves the reward list empty. Otherwise there is one RewardItemModel per
		// Reward, in order, each filled from the item data tables.
		if (nestPackageItemData.Data != null)
		{
			Reward[] data = nestPackageItemData.Data.ToArray();
			foreach (Reward reward in data)
			{
				RewardItemModel rewardItemModel = new RewardItemModel();
				rewardItemModel.SetRewardItemInfo(reward.ItemType, reward.ItemID, reward.Amount);
				rewardList.Add(rewardItemModel);
			}
		}
		paymentMsg = PlayerCharacter.Instance.PlayerMsg.PaymentState;
		paymentMsg.PropertyChanged += OnPaymentMsgPropertyChanged;
		OpenCommand = new RelayCommand(OpenMessagebox, null);
	}

	private void OnPaymentMsgPropertyChanged(object obj, string propertyName)
	{
		if (propertyName == "PackageFlag")
		{
			NotifyPropertyChanged("IsOwnPackage");
		}
	}

	private void OpenMessagebox()
	{
		PlayConfirmAudio();
	}

	private void PlayConfirmAudio()
	{
		// The audio manager instance is checked before use, so no sound plays when it does not
		// exist.
		if (GameAudioManager.GetInstance())
		{
			GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
		}
	}

	public override void LanguageChanged()
	{
		base.LanguageChanged();
		NotifyPropertyChanged("Name");
		NotifyPropertyChanged("Description");
		// Owner is always empty for packages, but it is re-notified along with the localised
		// texts.
		NotifyOwnerChanged();
	}

	public override void NotifyOwnerChanged()
	{
		NotifyPropertyChanged("Owner");
	}
}
