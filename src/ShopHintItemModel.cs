/*
 * Shop item view model for a power-up pack, wrapping a HintItemData entry. The name is a localised
 * format filled with the pack amount. Owner shows how many of the matching power-up the player
 * holds. LanguageChanged re-notifies all the localised texts.
 */
using Gravity;
using Gravity.DOB;

public class ShopHintItemModel : ShopItemModel
{
	private HintItemData nestItemData;

	public string IconName => nestItemData.IconName;

	public PowerUpType PropType => nestItemData.PropType;

	public string Name
	{
		get
		{
			string text = nestItemData.Name;
			// The localised name is a format string whose placeholder is filled with the pack
			// amount; for example, an amount of 3 renders as 3 in that slot.
			string text2 = string.Format(Localization.Instance.Get(text), nestItemData.Amount);
			return text2;
		}
	}

	public string Owner
	{
		get
		{
			// Hint, Step and Still each read their own counter from the player message through the
			// same ShopOwner_Desc format; any other power-up type shows an empty string.
			if (nestItemData.PropType == PowerUpType.Hint)
			{
				string text = "ShopOwner_Desc";
				string text2 = Localization.Instance.Get(text);
				return string.Format(text2, PlayerCharacter.Instance.PlayerMsg.Hint);
			}
			if (nestItemData.PropType == PowerUpType.Step)
			{
				string text3 = "ShopOwner_Desc";
				string text4 = Localization.Instance.Get(text3);
				return string.Format(text4, PlayerCharacter.Instance.PlayerMsg.Step);
			}
			if (nestItemData.PropType == PowerUpType.Still)
			{
				string text5 = "ShopOwner_Desc";
				string text6 = Localization.Instance.Get(text5);
				return string.Format(text6, PlayerCharacter.Instance.PlayerMsg.Still);
			}
			return string.Empty;
		}
	}

	public string Description
	{
		get
		{
			string text = nestItemData.Description;
			string text2 = Localization.Instance.Get(text);
			return text2;
		}
	}

	public ShopHintItemModel(int shopItemID, ShopItemData shopItemData, HintItemData itemData)
		: base(shopItemID, shopItemData)
	{
		nestItemData = itemData;
	}

	public override void LanguageChanged()
	{
		base.LanguageChanged();
		NotifyPropertyChanged("Name");
		NotifyPropertyChanged("Description");
		NotifyOwnerChanged();
	}

	public override void NotifyOwnerChanged()
	{
		NotifyPropertyChanged("Owner");
	}
}
