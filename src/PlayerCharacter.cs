/*
 * Singleton that holds the player's PlayerMessage, fills it from server pushes and reacts to its
 * property changes. InitInstance creates the message and hooks its events, builds BagManager, and
 * then subscribes to ClientService. ClearInstance tears down BagManager and the service
 * subscription. A Diamond change is raised again as this object's own notification, while
 * SelectedCharacter and SelectedPet changes make BagManager re-mark the equipped avatar or pet.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

using Lidgren.Network;

using Gravity.DataBinding;
using Gravity.DOB;

/// <summary>
/// A concrete [Serializable] subclass is what lets Unity serialize and show a
/// UnityEvent&lt;bool&gt; field.
/// </summary>
[System.Serializable]
public class BoolUnityEvent: UnityEvent<bool>
{
}

public class PlayerCharacter : BindableObject
{
	#region Fields

	public const string BindingName = "PlayerInfo";

    internal bool disableEndlessgachaboxTipPop;
    internal bool checkedGamePermissions;
    internal bool checkDailyReward;
    internal bool startLoadNativeAd;
    internal bool checkChildPackagePop;

    ClientService clientService;
	PlayerMessage playerMsg;

	#endregion Fields
	
	#region Properties

	/// <summary>
	/// Reads straight from playerMsg, so it throws until InitInstance has created the message.
	/// </summary>
	public long Diamond
	{
		get { return playerMsg.Diamond; }
	}

	public PlayerMessage PlayerMsg
	{
		get { return playerMsg; }
	}

	public static PlayerCharacter Instance
	{
		get { return Nested.instance; }
	}

    #endregion Properties

    private PlayerCharacter()
	{ }

	#region Public Methods

	/// <summary>
	/// The push subscription is made last, so no player push can ask BagManager to update its
	/// avatar or pet lists before CreateInstance has built them.
	/// </summary>
	public void InitInstance()
	{
		this.clientService = ClientService.Instance;

		playerMsg = new PlayerMessage();
        playerMsg.PropertyChanged += OnPlayerMsgPropertyChanged;
        playerMsg.PaymentState.PropertyChanged += OnPaymentStatePropertyChanged;

		BagManager.Instance.CreateInstance ();

		RegisterClientService();
	}
	public void ClearInstance()
	{
		BagManager.Instance.ClearInstance ();

		UnregisterClientService();

		// Cleared only after UnregisterClientService, which needs the reference to remove the
		// handler.
		clientService = null;
	}

	private void RegisterClientService()
	{
		// A null service is logged and skipped, so the player data is never pushed in that case.
		if (clientService == null)
		{
			Debug.LogError("ClientService is null.");
			return;
		}

		clientService.PushPlayerDataEvent += OnPushPlayerDataEvent;
	}

	private void UnregisterClientService()
	{
		if (clientService == null)
		{
			Debug.LogError("ClientService is null.");
			return;
		}

		clientService.PushPlayerDataEvent -= OnPushPlayerDataEvent;
	}

	#endregion Public Methods

	#region Private Methods

	private void OnPushPlayerDataEvent(NetBuffer buffer)
	{
		playerMsg.Deserialize(buffer);
	}

	/// <summary>
	/// Handles only three property names; any other change is ignored. Diamond is raised again on
	/// this bindable object under the same name, so bindings to Diamond refresh.
	/// </summary>
	private void OnPlayerMsgPropertyChanged(object obj, string property)
	{
        switch(property)
        {
            case "Diamond":
                NotifyPropertyChanged("Diamond");
                break;

            case "SelectedCharacter":
                BagManager.Instance.UpdateEquipedCharacterItem();
                break;

            case "SelectedPet":
                BagManager.Instance.UpdateSelectedPetItem();
                break;

            default:
                break;
        }
	}

    private void OnPaymentStatePropertyChanged(object obj, string property)
    {
        if (property == "PackageFlag")
        {
            PackageCategoryFlag packageType = playerMsg.PaymentState.PackageFlag;
        }
    }

	#endregion Private Methods
	
	#region Static Methods

	public static string GetLocalizedCurrencySymbol()
	{
		var language = Localization.Instance.Language;
		// Only CHS gets the yuan sign; every other language shows the dollar sign.
		if (language == Language.CHS)
		{
			return "￥";
		}
		
		return "$";
	}

	/// <summary>
	/// Any code other than USD, such as EUR, falls back to the same icon as CNY.
	/// </summary>
	public static string GetLocalizedCurrencyMoneyIconName(string currencyCode)
	{
		switch (currencyCode)
		{
		case "USD":
			return "ICON_meiyuan";
		case "CNY":
			return "ICON_renmingbi";
		default:
			return "ICON_renmingbi";
		}
	}

	/// <summary>
	/// Any CurrencyType other than Diamond falls back to the CNY icon.
	/// </summary>
	public static string ConvertMoneyTypeToIconName(CurrencyType type)
	{
		switch (type)
		{
		case CurrencyType.Diamond:
			return "ICON_mengsuipian";
		case CurrencyType.CNY:
			return "ICON_renmingbi";
		default:
			return "ICON_renmingbi";
		}
	}

    /// <summary>
    /// True when at least one bit of tag is also set in flag. For example, with flag A|B, tag B
    /// gives true and tag C gives false.
    /// </summary>
    public static bool CheckPackageFlag(PackageCategoryFlag flag, PackageCategoryFlag tag)
    {
        return (flag & tag) != 0;
    }

	/// <summary>
	/// Returns 1 when the player's package flags include the GoldCharacter bit, and 0 otherwise. It
	/// uses the same bit test as CheckPackageFlag.
	/// </summary>
	public int GetAvatarReward()
	{
		if ((PlayerMsg.PaymentState.PackageFlag & PackageCategoryFlag.GoldCharacter) != 0)
		{
			return 1;
		}
		return 0;
	}
	#endregion Static Methods
	
	#region Inner Class
	
	/// <summary>
	/// Holds the single PlayerCharacter, created once by the CLR's type initializer.
	/// </summary>
	private class Nested
	{
		static internal readonly PlayerCharacter instance = new PlayerCharacter();
	}
	
	#endregion Inner Class
}
