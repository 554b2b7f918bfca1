/*
 * Builds view models for avatars, pets, shop packages, ad power-ups, fragments, cards and stories
 * from GameDataSet's tables, then keeps them in step with the server inventory. CreateInstance
 * must run before anything else: it allocates every collection, fills it from the data tables, and
 * then subscribes to the InventoryMessage collections. When the server adds an item, the handler
 * finds the prebuilt model by ItemID and updates it or marks it owned. Pushed inventory buffers
 * are written into that shared InventoryMessage. Purchases go out through BuyShopItem, which masks
 * the main menu until OnReplyBuyShopItemEvent removes the mask.
 */
using Gravity.DataBinding;
using Gravity.DOB;
using Lidgren.Network;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton reached through Instance. The private constructor does nothing, so every collection
/// stays null until CreateInstance is called.
/// </summary>
public class BagManager : BindableObject
{
	/// <summary>
	/// Key under which CreateInstance registers this object with BindUtility as a binding source.
	/// </summary>
	public const string GameBagManagerString = "GameBagManager";
	#region Member Field

	/// <summary>
	/// Package
	/// </summary>
	private ObservableList<GamePackageItemModel> packageItemList;
	/// <summary>
	/// Keyed by each package's ItemCategory. Dictionary.Add throws on a repeated key, so two
	/// package shop items with the same category make InitShopPackageData throw.
	/// </summary>
	public Dictionary<PackageCategoryFlag, GamePackageItemModel> packageItemDic;

	/// <summary>
	/// Set by UpdateEquipedCharacterItem to the avatar that matches the selected character. It
	/// keeps its previous value when the selection is empty or nothing matches.
	/// </summary>
	private AvaterItemModel currentAvaterItem;
	private PetItemModel currentPetItem;
	/// <summary>
	/// Shared inventory snapshot that pushed server buffers are deserialized into. Its keyed
	/// collections raise the events that the handlers below turn into owned-list and model updates.
	/// </summary>
	private InventoryMessage inventoryMsg;

	/// <summary>
	/// Keyed by the character table's key, which the CharacterItems handler matches against each
	/// CharacterItem's ItemID.
	/// </summary>
	private Dictionary<string, AvaterItemModel> avaterItemDic;
	private List<AvaterItemModel> avaterItemList;
	/// <summary>
	/// Grows only through Add events in CharacterItems_CollectionChanged. Nothing here removes
	/// entries, so a repeated Add for the same character appends it again.
	/// </summary>
	private List<AvaterItemModel> ownAvaterItemList;
	private Dictionary<string, PetItemModel> petItemDic;
	private List<PetItemModel> petItemList;
	private List<PetItemModel> ownPetItemList;

	/// <summary>
	/// Fragment
	/// </summary>
	private Dictionary<string, FragmentItemInfo> fragmentDic;
	/// <summary>
	/// Holds the same FragmentItemInfo objects as fragmentDic, in the order that dictionary
	/// enumerates them.
	/// </summary>
	private ObservableList<FragmentItemInfo> fragmentList;

	/// <summary>
	/// Card
	/// </summary>
	private Dictionary<string, CardItemModel> allCardItemDic;
	/// <summary>
	/// Holds only the first card seen for each IconName. For example, if cards A and B share icon
	/// X, only A is stored, and filterCardItemDic then holds A but not B under its ItemID.
	/// </summary>
	private Dictionary<string, CardItemModel> cardIconItemDic;
	private Dictionary<string, CardItemModel> filterCardItemDic;
	/// <summary>
	/// Keyed by the shop item's AdsPowerUpID, while the ad handler looks entries up by the pushed
	/// item's ItemID, so the two values must agree for a match.
	/// </summary>
	private Dictionary<string, ShopItemModel> adsPowerUpItemDic;
	private ObservableList<CardItemModel> cardItemList;

	/// <summary>
	/// Story
	/// </summary>
	private Dictionary<string, StoryDescItemModel> storyDescItemDic;
	private ObservableList<StoryDescItemModel> storyDescItemList;
	private Dictionary<string, StoryItemModel> storyItemDic;
	private ObservableList<StoryItemModel> storyItemList;

	#endregion

	#region Properties

	public ObservableList<GamePackageItemModel> PackageItemList
	{
		get { return packageItemList; }
	}

	/// <summary>
	/// Callers may replace the value, but the next UpdateEquipedCharacterItem overwrites it
	/// whenever a selected character matches.
	/// </summary>
	public AvaterItemModel CurrentAvaterItem {
		get {
			return currentAvaterItem;
		}
		set {
			currentAvaterItem = value;
		}
	}

	public PetItemModel CurrentPetItem
	{
		get { return currentPetItem; }
	}

	public InventoryMessage InventoryMsg
	{
		get { return inventoryMsg; }
	}

	public Dictionary<string, PetItemModel> PetItemDic
	{
		get { return petItemDic; }
	}

	public List<PetItemModel> PetItemList
	{
		get { return petItemList; }
	}

	public List<PetItemModel> OwnPetItemList
	{
		get { return ownPetItemList; }
	}

	public Dictionary<string, AvaterItemModel> AvaterItemDic {
		get {
			return avaterItemDic;
		}
	}

	public List<AvaterItemModel> AvaterItemList {
		get {
			return avaterItemList;
		}
	}

	public Dictionary<string, ShopItemModel> AdsPowerUpItemDic {
		get {
			return adsPowerUpItemDic;
		}
	}

	public List<AvaterItemModel> OwnAvaterItemList{
		get { 
			return ownAvaterItemList;
		}
	}

	public Dictionary<string, FragmentItemInfo> FragmentDic
	{
		get { return fragmentDic; }
	}

	public ObservableList<FragmentItemInfo> FragmentList
	{
		get { return fragmentList; }
	}

	public Dictionary<string, CardItemModel> AllCardItemDic
	{
		get { return allCardItemDic; }
	}

	public Dictionary<string, CardItemModel> CardIconItemDic
	{
		get { return cardIconItemDic; }
	}

	public Dictionary<string, CardItemModel> FilterCardItemDic
	{
		get { return filterCardItemDic; }
	}

	public ObservableList<CardItemModel> CardItemList
	{
		get { return cardItemList; }
	}

	public Dictionary<string, StoryDescItemModel> StoryDescItemDic
	{
		get { return storyDescItemDic; }
	}

	public ObservableList<StoryDescItemModel> StoryDescItemList
	{
		get { return storyDescItemList; }
	}

	public Dictionary<string, StoryItemModel> StoryItemDic
	{
		get { return storyItemDic; }
	}

	public ObservableList<StoryItemModel> StoryItemList
	{
		get { return storyItemList; }
	}

	/// <summary>
	/// The single instance lives in Nested's static readonly field, and the CLR's type initializer
	/// creates it exactly once.
	/// </summary>
	public static BagManager Instance
	{
		get { return Nested.instance; }
	}

	#endregion

	private BagManager()
	{
	}

	#region Public Method

	/// <summary>
	/// Order matters. inventoryMsg is created first because InitCardData reads its CardItems. The
	/// handlers are attached only after every model dictionary is filled, so no lookup can run
	/// against an empty table.
	/// </summary>
	public void CreateInstance()
	{
		inventoryMsg = new InventoryMessage();	
		avaterItemDic = new Dictionary<string, AvaterItemModel> ();
		avaterItemList = new List<AvaterItemModel> ();	
		ownAvaterItemList = new List<AvaterItemModel>();
		petItemDic = new Dictionary<string, PetItemModel>();
		petItemList = new List<PetItemModel>();
		ownPetItemList = new List<PetItemModel>();

		packageItemList = new ObservableList<GamePackageItemModel>();
        packageItemDic = new Dictionary<PackageCategoryFlag, GamePackageItemModel>();

		fragmentDic = new Dictionary<string, FragmentItemInfo>();
		fragmentList = new ObservableList<FragmentItemInfo>();

		allCardItemDic = new Dictionary<string, CardItemModel>();
		filterCardItemDic = new Dictionary<string, CardItemModel>();
		cardIconItemDic = new Dictionary<string, CardItemModel>();
		cardItemList = new ObservableList<CardItemModel>();
		adsPowerUpItemDic = new Dictionary<string, ShopItemModel> ();

		storyDescItemDic = new Dictionary<string, StoryDescItemModel>();
		storyDescItemList = new ObservableList<StoryDescItemModel>();
		storyItemDic = new Dictionary<string, StoryItemModel>();
		storyItemList = new ObservableList <StoryItemModel>();

        // Avatars and pets are filled before packages, cards, fragments, stories and ad power-ups.
        // None of these fill steps reads another's output, but each needs its collections
        // allocated above.
        SetAvaterItemListData();
		SetPetItemListData();
		InitShopPackageData();
		InitCardData();
		InitFragmentData();
		InitStoryDescData();
		InitStoryData();
        InitAdsPowerUpData();

		// Each handler reacts only to Add actions. Replace, Remove and Reset changes leave the
		// models untouched.
		inventoryMsg.CharacterItems.CollectionChanged += CharacterItems_CollectionChanged;	
		inventoryMsg.FragmentItems.CollectionChanged += FragmentItems_CollectionChanged;
		inventoryMsg.CardItems.CollectionChanged += CardItems_CollectionChanged;
		inventoryMsg.AdPowerUpItemItems.CollectionChanged += AdPowerUpItemItems_CollectionChanged;
		inventoryMsg.PetItems.CollectionChanged += OnPetItemsCollectionChanged;

		// When ClientService.Instance is null, no inventory pushes or purchase replies are
		// subscribed, so the owned lists only change through later subscriptions elsewhere.
		if (ClientService.Instance != null)
		{
			var clientService = ClientService.Instance;
			clientService.PushInventoryDataEvent += clientService_PushInventoryInfoEvent;
			clientService.ReplyBuyShopItemEvent += OnReplyBuyShopItemEvent;
		}

		BindUtility.AddSource(this, GameBagManagerString);
	}

    /// <summary>
    /// Detaches the same handlers that CreateInstance attached, using the current inventoryMsg.
    /// After this, avaterItemList is null, so UpdateEquipedCharacterItem must not run until
    /// CreateInstance is called again.
    /// </summary>
    public void ClearInstance()
    {
		if (inventoryMsg != null)
		{
			inventoryMsg.CharacterItems.CollectionChanged -= CharacterItems_CollectionChanged;	
			inventoryMsg.FragmentItems.CollectionChanged -= FragmentItems_CollectionChanged;
			inventoryMsg.CardItems.CollectionChanged -= CardItems_CollectionChanged;
			inventoryMsg.AdPowerUpItemItems.CollectionChanged -= AdPowerUpItemItems_CollectionChanged;
			inventoryMsg.PetItems.CollectionChanged -= OnPetItemsCollectionChanged;
		}

		if (ClientService.Instance != null)
		{
			var clientService = ClientService.Instance;
			clientService.PushInventoryDataEvent -= clientService_PushInventoryInfoEvent;
			clientService.ReplyBuyShopItemEvent -= OnReplyBuyShopItemEvent;
		}

		avaterItemList = null;
		BindUtility.RemoveSource(this);
    }
	/// <summary>
	/// Writes the pushed buffer into the shared inventoryMsg whose collections this class watches.
	/// </summary>
	private void clientService_PushInventoryInfoEvent(NetBuffer buffer) {
		inventoryMsg.Deserialize (buffer);
	}

	/// <summary>
	/// Marks only the avatar whose NestAvaterItemMsg.ItemID equals the selected character, and
	/// clears the flag on every other avatar. For example, with avatars c1, c2, c3 and selection
	/// c2, only c2 is equipped and becomes currentAvaterItem. An empty selection clears every flag.
	/// </summary>
	public void UpdateEquipedCharacterItem(){
		var characterID = PlayerCharacter.Instance.PlayerMsg.SelectedCharacter;
		foreach (var item in avaterItemList) {
			if (characterID != string.Empty && item.NestAvaterItemMsg.ItemID == characterID) {
				item.IsEquiped = true;
				currentAvaterItem = item;
			} else {
				item.IsEquiped = false;
			}
		}
	}

	/// <summary>
	/// 更新宠物的选中状态
	/// </summary>
	public void UpdateSelectedPetItem()
	{
		// Unlike the avatar version, this compares the model's own ItemID and treats both null and
		// empty as no selection.
		var petID = PlayerCharacter.Instance.PlayerMsg.SelectedPet;
		foreach (var item in petItemList)
		{
			if (!string.IsNullOrEmpty(petID) && item.ItemID == petID)
			{
				item.IsEquiped = true;
				currentPetItem = item;
			}
			else
			{
				item.IsEquiped = false;
			}
		}

		// An empty or missing selection also clears currentPetItem, so no stale pet stays current.
		if (string.IsNullOrEmpty(petID))
		{
			currentPetItem = null;
		}
	}

	#region Private Method
	/// <summary>
	/// Each NewItems entry must be a KeyValuePair&lt;string, CharacterItem&gt;, or the cast throws.
	/// Characters whose ItemID has no model in avaterItemDic are skipped silently.
	/// </summary>
	private void CharacterItems_CollectionChanged(object obj, NotifyCollectionChangedEventArgs args) {
		if (args.Action == NotifyCollectionChangedAction.Add) {
			AvaterItemModel item = null;
			foreach (object nchar in args.NewItems) {
                // The new message is copied into the prebuilt model before the model joins the
                // owned list, so bindings on the owned list see filled data.
                var charItem = (KeyValuePair<string, CharacterItem>)nchar;
                if(avaterItemDic.TryGetValue(charItem.Value.ItemID, out item))
                {
					item.SetAvaterItemMsg(charItem.Value);
					ownAvaterItemList.Add (item);
                }
			}
		}
	}
	
	/// <summary>
	/// Same flow as the character handler. Pets are matched through petItemDic and appended to
	/// ownPetItemList.
	/// </summary>
	private void OnPetItemsCollectionChanged(object obj, NotifyCollectionChangedEventArgs args) {
		if (args.Action == NotifyCollectionChangedAction.Add) {
			PetItemModel item = null;
			foreach (object nchar in args.NewItems) {
				var charItem = (KeyValuePair<string, PetItem>)nchar;
				if(petItemDic.TryGetValue(charItem.Value.ItemID, out item))
				{
					item.SetPetItemMsg(charItem.Value);
					ownPetItemList.Add (item);
				}
			}
		}
	}

	/// <summary>
	/// The pushed ItemID is checked against two separate tables. It updates the ad shop model when
	/// it matches an AdsPowerUpID key, and it independently triggers OnViewAd on a story with the
	/// same ID.
	/// </summary>
	private void AdPowerUpItemItems_CollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
	{
		if (args.Action == NotifyCollectionChangedAction.Add)
		{
			ShopItemModel item = null;
			foreach (object nchar in args.NewItems)
			{
				var adPowerUpItem = (KeyValuePair<string, AdsPowerUpItem>)nchar;
				if (adsPowerUpItemDic.TryGetValue(adPowerUpItem.Value.ItemID, out item))
				{ 
					(item as IAdShopItemModel).SetAdsMessage(adPowerUpItem.Value);
				}
                if(storyItemDic.ContainsKey(adPowerUpItem.Value.ItemID))
                {
                    storyItemDic[adPowerUpItem.Value.ItemID].OnViewAd();
                }
			}
		}
	}
	/// <summary>
	/// Updates existing fragment models in place. fragmentList already holds them, so no list
	/// changes are needed.
	/// </summary>
	private void FragmentItems_CollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
	{
		if (args.Action == NotifyCollectionChangedAction.Add)
		{
			FragmentItemInfo item = null;
			foreach (object nchar in args.NewItems)
			{
				var charItem = (KeyValuePair<string, FragmentItem>)nchar;
				if (fragmentDic.TryGetValue(charItem.Value.ItemID, out item))
				{
					item.SetFragmentItemMsg(charItem.Value);
				}
			}
		}
	}

	/// <summary>
	/// Updates card models in place through allCardItemDic, so cards that are hidden from the
	/// icon-filtered dictionaries are still refreshed.
	/// </summary>
	private void CardItems_CollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
	{
		if (args.Action == NotifyCollectionChangedAction.Add)
		{
			CardItemModel item = null;
			foreach (object nchar in args.NewItems)
			{
				var dataItem = (KeyValuePair<string, CardItem>)nchar;
				if (allCardItemDic.TryGetValue(dataItem.Value.ItemID, out item))
				{
					item.SetCardItemMsg(dataItem.Value);
				}
			}
		}
	}

	/// <summary>
	/// Reply to BuyShopItem. Whatever the result, the main-menu mask is stopped first, pairing with
	/// the StartMask in BuyShopItem.
	/// </summary>
	private void OnReplyBuyShopItemEvent(InventoryResult result, int id, string reason)
	{
		var insManager = InstanceManager.Instance;
		if (insManager != null && insManager.mainMenu != null)
		{
			insManager.mainMenu.StopMaskTask();
		}
		if (result == InventoryResult.Success)
		{
			var gameData = GameDataSet.Instance;
			var oldDiamond = PlayerCharacter.Instance.Diamond;
			var shopItemData = gameData.GetShopItemData(id);

			if (shopItemData.Category == ItemType.Package)
			{
				var packData = gameData.GetPackageItemData(shopItemData.ItemRef.ItemID);
				if (packData == null)
				{
					return;
				}

				foreach (var data in packData.Data)
				{
					if (data.ItemType == ItemType.Currency)
					{
						var currencyData = gameData.GetCurrencyItemData(data.ItemID);
					}
				}
			}
		}
		else if (result == InventoryResult.PurchaseFailed)
		{
			// The reason is used as a localization key. When the lookup returns null or empty, the
			// raw reason is shown instead, so a reason "k" with no entry shows the toast "k".
			if(!string.IsNullOrEmpty(reason) && insManager != null && insManager.toast != null)
			{
				var multiLangStr = Localization.Instance.Get(reason);
				multiLangStr = string.IsNullOrEmpty(multiLangStr) ? reason : multiLangStr;
				insManager.toast.ShowGeneralText(multiLangStr);
			}
		}
	}

	/// <summary>
	/// 向服务器发送购买请求
	/// </summary>
	public void BuyShopItem(ShopItemModel shopItemModel)
	{
		if (shopItemModel == null)
		{
			return;
		}

		BuyShopItem (shopItemModel.ShopItemID);
	}	
	/// <summary>
	/// 向服务器发送购买请求
	/// </summary>
	public void BuyShopItem(int id)
	{
		var gameData = GameDataSet.Instance;
		var shopItemData = gameData.GetShopItemData(id);
		if (shopItemData == null)
		{
			return;
		}
		ClientService.Instance.ServerService.BuyShopItem(id);

		var insManager = InstanceManager.Instance;
		if (insManager != null && insManager.mainMenu != null)
		{
			// The mask is started after the request is sent and is removed in
			// OnReplyBuyShopItemEvent.
			insManager.mainMenu.StartMask();
		}
	}

	/// <summary>
	/// Only shop items in the Package category become models. Each model keeps the shop key, the
	/// shop data and the package data that its ItemRef points to.
	/// </summary>
	private void InitShopPackageData()
    {
        var dataSet = GameDataSet.Instance;
        var shopItemDic = dataSet.shopItemDataDictionary;
        PackageItemData packData = null;
        GamePackageItemModel model = null;
        foreach (var keyValue in shopItemDic)
        {
            if(keyValue.Value.Category != ItemType.Package)
            {
                continue;
            }
			packData = dataSet.GetPackageItemData(keyValue.Value.ItemRef.ItemID);
            model = new GamePackageItemModel(keyValue.Key, keyValue.Value, packData);
            packageItemList.Add(model);
            packageItemDic.Add(model.ItemCategory, model);
        }

        //设置指令
		foreach (var item in packageItemList)
		{
			// Copying into a local gives each RelayCommand its own item to buy, whatever the
			// compiler's capture rules for foreach variables.
			var currentItem = item;
			item.BuyCommand = new RelayCommand(() => {
				BuyShopItem(currentItem);
			});
		}
	}

	/// <summary>
	/// Only AdHint shop items are used, and only when their ItemRef is a Hint or a Currency. Other
	/// reference types are skipped, and a repeated AdsPowerUpID makes Add throw.
	/// </summary>
	private void InitAdsPowerUpData()
	{
		var shopItemDic = GameDataSet.Instance.shopItemDataDictionary;
		foreach (var keyValue in shopItemDic)
        {
			if (keyValue.Value.Category != ItemType.AdHint)
			{
				continue;
			}

			if (keyValue.Value.ItemRef.ItemType == ItemType.Hint)
			{
				var data = GameDataSet.Instance.GetHintItemData(keyValue.Value.ItemRef.ItemID);
				var model = new AdShopHintItemModel(keyValue.Key, keyValue.Value, data);
				adsPowerUpItemDic.Add(keyValue.Value.AdsPowerUpID, model);
			}
			else if (keyValue.Value.ItemRef.ItemType == ItemType.Currency)
			{
				var data = GameDataSet.Instance.GetCurrencyItemData(keyValue.Value.ItemRef.ItemID);
				var model = new AdShopCurrencyItemModel(keyValue.Key, keyValue.Value, data);
				adsPowerUpItemDic.Add(keyValue.Value.AdsPowerUpID, model);
			}
        }
	}

    /// <summary>
    /// 初载游戏时，读取碎片数据
    /// </summary>
    private void InitFragmentData()
    {
        FragmentItemInfo item = null;

        var dataSet = GameDataSet.Instance;
        foreach (var data in dataSet.fragmentItemDataDictionary.Values)
        {
            item = new FragmentItemInfo(data);
            fragmentDic.Add(data.ItemID, item);
        }

		// Built after the dictionary is complete, so the observable list receives every fragment
		// in one AddRange call.
		fragmentList.AddRange(fragmentDic.Values);
    }

	/// <summary>
	/// 读卡片数据
	/// </summary>
	private void InitCardData()
	{
		CardItemModel item = null;
		CardItem itemInfo = null;
		var dataSet = GameDataSet.Instance;
		foreach (var cardData in dataSet.cardItemDataDictionary.Values)
		{
			item = new CardItemModel(cardData);
			allCardItemDic.Add(cardData.ItemID, item);
			// The first card with a new IconName wins a place in both filtered dictionaries. Later
			// cards that share that icon exist only in allCardItemDic.
			if(!cardIconItemDic.ContainsKey(cardData.IconName))
			{
				cardIconItemDic.Add(cardData.IconName, item);
				filterCardItemDic.Add(cardData.ItemID, item);
			}
			// Copies card data already present in the inventory, so cards that arrived before the
			// CardItems handler was attached are still reflected.
			if (inventoryMsg.CardItems.TryGetValue(cardData.ItemID, out itemInfo))
			{
				item.SetCardItemMsg(itemInfo);
			}
		}

        // The observable list holds every card, including those left out of the icon-filtered
        // dictionaries.
        cardItemList.AddRange(allCardItemDic.Values);
	}	
	
	private void InitStoryDescData()
	{
		StoryDescItemModel item = null;
		var dataSet = GameDataSet.Instance;
		foreach (var data in dataSet.storyDescItemDataDictionary.Values)
		{
			item = new StoryDescItemModel(data);
			storyDescItemDic.Add(data.ItemID, item);
        }

		// Filled only once the dictionary is complete, so the list follows the dictionary's
		// enumeration order.
		storyDescItemList.AddRange(storyDescItemDic.Values);
	}
	private void InitStoryData()
	{
		StoryItemModel item = null;
		var dataSet = GameDataSet.Instance;
		foreach (var data in dataSet.storyItemDataDictionary.Values)
		{
			item = new StoryItemModel(data);
			storyItemDic.Add(data.ItemID, item);
		}

        // The same stories are reachable by ItemID through storyItemDic, which the ad handler uses
        // to call OnViewAd.
        storyItemList.AddRange(storyItemDic.Values);
	}
	/// <summary>
	/// Each avatar is stored both in the ordered list, which UpdateEquipedCharacterItem walks, and
	/// in the keyed dictionary, which the inventory handler uses for lookup.
	/// </summary>
	private void SetAvaterItemListData(){
		var charDataDic = GameDataSet.Instance.characterItemDataDictionary;
		AvaterItemModel item = null;
		foreach (var chardata in charDataDic) {
			item = new AvaterItemModel(chardata.Value);
			avaterItemList.Add(item);
			avaterItemDic.Add (chardata.Key, item);
		}		
	}
	private void SetPetItemListData(){
		var petDataDic = GameDataSet.Instance.petItemDataDic;
		PetItemModel item = null;
		foreach (var petData in petDataDic) {
			item = new PetItemModel(petData.Value);
			petItemList.Add(item);
			petItemDic.Add (petData.Key, item);
		}
	}

	private void PlayConfirmAudio()
	{
		// The audio manager may be absent, so the sound is played only when GetInstance yields
		// one.
		if (GameAudioManager.GetInstance())
		{
			GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
		}
	}
	#endregion

	#endregion
	#region Inner Class

	private class Nested
	{
		static internal readonly BagManager instance = new BagManager();
	}

	#endregion
}
