/*
 * Drives the pet selection panel. Start copies the bag's pet list into a bindable list, gives each
 * item a select command and picks the initial selection: the equipped pet, otherwise the first.
 * The single action button sends a select, unselect or buy request to the server. The reply events
 * then refresh the bindings and update the character's pet. selectedPetItem is the state shared by
 * the properties, the button and the 3D preview.
 */
using UnityEngine;
using System.Collections.Generic;
using Gravity.DataBinding;
using Gravity.DOB;

public class PetViewModel : BindableMonoBehaviour
{
    #region Field

    private const string BindingName = "PetViewModel";

    /// <summary>
    /// Snapshot of BagManager.Instance.PetItemList taken in Start. Items added to the bag later do
    /// not appear here.
    /// </summary>
    private ObservableList<PetItemModel> petItems;

    private PetItemModel selectedPetItem;

    #endregion

    #region Property

    public ObservableList<PetItemModel> PetItems{
        get {return petItems;}
        set {this.SetProperty(ref petItems, value, "PetItems");}
    }

    /// <summary>
    /// Reads selectedPetItem without a null check, so it relies on LoadData having chosen an item.
    /// </summary>
    public string CurrentName {
        get {
            return selectedPetItem.Name;
        }
    }

    /// <summary>
    /// The equipped text wins over the owned text. Only an unowned pet gets the price template,
    /// filled with the currency's icon name and the price.
    /// </summary>
    public string PaymentFormat
    {
        get {

            if (selectedPetItem.IsEquiped){
                return Localization.Instance.Get(1154);

            } else if (selectedPetItem.IsOwn) {
                return Localization.Instance.Get(1155);
            }

            string format = Localization.Instance.Get(963);
            Payment payment = selectedPetItem.NestPetData.Payment;
            string currency = PlayerCharacter.ConvertMoneyTypeToIconName(payment.Currency);

            return string.Format(format, currency, payment.Price);
        }
    }

    #endregion

    #region Command Property

    public ICommand ClickCommand {get; private set;}

    public ICommand CloseCommand {get; private set;}

    #endregion

    #region Private Method

    private void Start()
    {
        petItems = new ObservableList<PetItemModel>();
        petItems.AddRange(BagManager.Instance.PetItemList);

        ClickCommand = new RelayCommand(ClickSelectBtn);
        CloseCommand = new RelayCommand(ClosePanel);

        LoadData();

        BindUtility.AddSource(this, BindingName);


        ClientService.Instance.ReplySelectPetEvent += OnReplySelectPetEvent;
        ClientService.Instance.ReplyBuyItemEvent += OnReplyBuyItemEvent;
    }

    private void OnDestroy()
    {
        ClientService.Instance.ReplySelectPetEvent -= OnReplySelectPetEvent;
        ClientService.Instance.ReplyBuyItemEvent -= OnReplyBuyItemEvent;

        UnloadData();

        BindUtility.RemoveSource(this);
    }

    /// <summary>
    /// On success, an empty current pet means the pet was unequipped, so it is removed from the
    /// character. Otherwise bindings refresh and the new pet's asset is applied. Failures change
    /// nothing.
    /// </summary>
    private void OnReplySelectPetEvent(SelectionResult result){

        if (result != SelectionResult.Success){
            return;
        }

        BagManager bagManager = BagManager.Instance;

        if (bagManager.CurrentPetItem == null){
            CustomizationController controller = InstanceManager.Instance.customizationController;
            controller.UnchangePet();
            NotifyAllPropertiesChanged();

        } else {
            NotifyAllPropertiesChanged();
            UpdatePetModel();
        }
    }

    /// <summary>
    /// Only successful pet purchases refresh bindings, which moves the button text from the price
    /// to the owned text.
    /// </summary>
    private void OnReplyBuyItemEvent(InventoryResult result, ItemType itemType){

        if (itemType != ItemType.Pet){
            return;
        }

        if (result != InventoryResult.Success){
            return;
        }

        NotifyAllPropertiesChanged();
    }

    /// <summary>
    /// Keeps an existing selection. Otherwise it prefers the equipped pet, then the first list
    /// item, and petItems[0] throws on an empty list.
    /// </summary>
    public void EnterPanel(){
        BagManager bagManager = BagManager.Instance;

        if (selectedPetItem != null){
            // Keep the current selection

        } else if (bagManager.CurrentPetItem != null){
            selectedPetItem = bagManager.CurrentPetItem;
            selectedPetItem.IsSelected = true;

        } else {
            selectedPetItem = petItems[0];
            selectedPetItem.IsSelected = true;
        }

        LoadPetModel(selectedPetItem.AssetName);
    }

    public void ClosePanel(){
        UIModelManager.Instance.ActiveUIModelItem("PetModel", false);
        MessageBoxManager.Instance.Close("PetMessagebox");
    }

    /// <summary>
    /// One button, three outcomes: equipped sends an empty id to unequip, unowned sends a buy
    /// request, and owned selects it. The results arrive later through the reply events.
    /// </summary>
    private void ClickSelectBtn(){

        if (selectedPetItem == null) return;

        if (selectedPetItem.IsEquiped){
            //Unselect
            ClientService.Instance.ServerService.SelectPet(string.Empty);

        } else if (!selectedPetItem.IsOwn){
            //Not Purchase
            ClientService.Instance.ServerService.BuyItem(ItemType.Pet, selectedPetItem.ItemID, 0);

        } else {
            //Select
            ClientService.Instance.ServerService.SelectPet(selectedPetItem.ItemID);
        }
    }

    /// <summary>
    /// Clears the old item's flag first so only one item is IsSelected at a time, then reloads the
    /// preview and refreshes the bindings.
    /// </summary>
    private void SelectedPetItem(PetItemModel petItem)
    {
        if (petItem == null) return;

        if (selectedPetItem != null)
        {
            selectedPetItem.IsSelected = false;
        }

        selectedPetItem = petItem;
        selectedPetItem.IsSelected = true;

        LoadPetModel(selectedPetItem.AssetName);
        NotifyAllPropertiesChanged();
    }

    /// <summary>
    /// Applies the pet currently equipped in the bag, not the previewed one, to the character.
    /// </summary>
    private void UpdatePetModel(){
        BagManager bagManager = BagManager.Instance;

        if (bagManager.CurrentPetItem == null){
            return;
        }

        CustomizationController controller = InstanceManager.Instance.customizationController;
        controller.ChangePet(bagManager.CurrentPetItem.AssetName);
    }

    /// <summary>
    /// Callers pass selectedPetItem.AssetName, which is the value loaded under the "Pet/" prefix.
    /// An empty name leaves the preview model untouched.
    /// </summary>
    private void LoadPetModel(string avatarName)
    {
        if (string.IsNullOrEmpty(avatarName)) return;

        UIModelManager.Instance.ActiveUIModelItem("PetModel", true);
        UIModelManager.Instance.LoadPetModel("Pet/" + selectedPetItem.AssetName);
    }

    /// <summary>
    /// currentItem is a per-iteration copy so each lambda captures its own item. If several items
    /// are equipped, the last one wins. An empty list throws at petItems[0].
    /// </summary>
    private void LoadData()
    {
        foreach (PetItemModel item in petItems)
        {
            item.IsSelected = item.IsEquiped;
            PetItemModel currentItem = item;

            item.SelectCommond = new RelayCommand(() => SelectedPetItem(currentItem));

            if (item.IsSelected)
            {
                selectedPetItem = item;
            }
        }

        if (selectedPetItem == null)
        {
            selectedPetItem = petItems[0];
            selectedPetItem.IsSelected = true;
        }
    }

    /// <summary>
    /// The item objects come from BagManager, so the selection flags and commands set on them are
    /// cleared here.
    /// </summary>
    private void UnloadData()
    {
        foreach (PetItemModel item in petItems)
        {
            item.IsSelected = false;
            item.SelectCommond = null;
        }
    }

    #endregion
}
