/*
 * Runs a pick-one card draw. LoadData deals six random entries from the random entry table, and
 * tapping one raises the mask and asks the server to claim it. A successful reply moves a small
 * state machine from IdleState to SelectState, which flips the chosen card and waits
 * selectedDuration. It then moves to FlipOverOtherState, which flips the rest and waits showTime
 * before Confirm closes the box, OnFlipDone fires and the machine returns to idle. A failed reply
 * instead drops the selection and clears the mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gravity;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;

public class RnadomGachaboxViewModel : BindableMonoBehaviour
{
    #region Nest Class

    /// <summary>
    /// Adds nothing to the base state; the machine rests here between draws.
    /// </summary>
    private class IdleState : State<RnadomGachaboxViewModel>
    {
        public IdleState(RnadomGachaboxViewModel owner, HierarchicalStateMachine hsm)
            : base (owner, hsm)
        {
        }


    }



    private class SelectState : State<RnadomGachaboxViewModel>
    {
        private Timer timer;

        public SelectState(RnadomGachaboxViewModel owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            // selectedDuration is read once here, when Start builds the states, so later changes
            // do not affect the wait.
            this.timer = new Timer(owner.selectedDuration, false);
        }

        public override void OnEnter()
        {
            this.owner.selectedItem.IsSelected = true;
            this.owner.selectedItem.IsFlipItem = true;
            this.timer.Reset();
        }

        public override void Update()
        {
            this.timer.Update();
            if(this.timer.IsEnd)
            {
                this.hsm.ChangeState("FlipOverOtherState", true);
            }
        }
    }



    private class FlipOverOtherState : State<RnadomGachaboxViewModel>
    {
        private Timer timer;
        public FlipOverOtherState(RnadomGachaboxViewModel owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            // showTime is likewise read only once, when Start builds the states.
            this.timer = new Timer(owner.showTime, false);
        }

        public override void OnEnter()
        {
            // The card that SelectState marked as selected is skipped, so only the other cards
            // flip here.
            foreach (RandomEntryItemModel item in this.owner.entryItems)
            {
                if (item.IsSelected)
                {
                    continue;
                }
                item.IsFlipItem = true;
            }

            this.timer.Reset();
        }

        public override void Update()
        {
            this.timer.Update();
            if (this.timer.IsEnd)
            {
                this.owner.Confirm();
                this.hsm.ChangeState("IdleState", true);
            }
        }
    }

    #endregion


    private const string BindingName = "RnadomGachaboxViewModel";

    public float showTime = 0;
    public float selectedDuration = 1f;


    private GameDataSet gds;
    private RandomEntryItemModel selectedItem;
    private ObservableList<RandomEntryItemModel> entryItems;
    private HierarchicalStateMachine hsm;
    private bool enableMask;
    

    /// <summary>
    /// Invoked by Confirm after the box closes. It may be null.
    /// </summary>
    internal Action OnFlipDone;



    public bool EnableMask
    {
        get { return enableMask; }
        set { this.SetProperty(ref enableMask, value, "EnableMask"); }
    }


    public ObservableList<RandomEntryItemModel> EntryItems
    {
        get { return entryItems; }
        set { this.SetProperty(ref entryItems, value, "EntryItems"); }
    }

    /// <summary>
    /// Can execute only while the machine is in FlipOverOtherState.
    /// </summary>
    ICommand ConfirmCommand
    {
        get;
        set;
    }


    #region MonoBehaviour method


    /// <summary>
    /// Each state is created with this view model and the machine, and IdleState is the starting
    /// state. The strings given to Init and ChangeState match the nested class names.
    /// </summary>
    void Start()
    {
        this.hsm = new HierarchicalStateMachine(false, this.gameObject);
        var stateList = new List<IState>
        {
            new IdleState(this, hsm),
            new SelectState (this, hsm),
            new FlipOverOtherState (this, hsm)
        };

        this.hsm.Init (stateList, "IdleState");


        this.gds = GameDataSet.Instance;
        this.entryItems = new ObservableList<RandomEntryItemModel>();
        this.ConfirmCommand = new RelayCommand(() => { this.Confirm(); }, () => { return this.EnableConfirm(); });

        this.LoadData();

        BindUtility.AddSource(this, RnadomGachaboxViewModel.BindingName);

        ClientService.Instance.ReplyClaimRandomEntryEvent += OnReplyClaimRandomEntryEvent;
    }

    void OnDestroy()
    {
        ClientService.Instance.ReplyClaimRandomEntryEvent -= OnReplyClaimRandomEntryEvent;
        BindUtility.RemoveSource(this);
    }


    void Update()
    {
        this.hsm.Update();
    }

    #endregion


    #region method

    /// <summary>
    /// Keeps the tapped card, raises EnableMask and sends the claim for the card's ItemID.
    /// SelectState reads selectedItem once the reply succeeds.
    /// </summary>
    private void SelectedItemModel(RandomEntryItemModel itemModel)
    {
        if (itemModel == null)
        {
            return;
        }


        this.selectedItem = itemModel;
        this.EnableMask = true;
        ClientService.Instance.ServerService.ClaimRandomEntry(this.selectedItem.ItemID);
    }

    private void OnReplyClaimRandomEntryEvent(GachaboxResult result)
    {
        if (result != GachaboxResult.Success)
        {
            // On failure the selection is dropped and the mask is cleared so another card can be tapped.
            this.selectedItem = null;
            this.EnableMask = false;
            return;
        }

        // Entering SelectState marks selectedItem as selected and flipped, so it must still be set
        // at this point.
        this.hsm.ChangeState("SelectState", true);

    }

    
    private void LoadData()
    {
        // Draws six entries without repeats: each pick is removed from a local copy of the table's
        // values, so the table itself is unchanged. The table must hold at least six entries.
        var itemList = this.gds.randomEntryDic.Values.ToList();

        int maxShopItem = 6;
        int idx = itemList.Count;

        for (; maxShopItem > 0; maxShopItem--)
        {
            idx = UnityEngine.Random.Range(0, itemList.Count);
            var item = itemList[idx];
            itemList.Remove(item);
            var model = new RandomEntryItemModel(item);
            this.entryItems.Add(model);
        }


        foreach (var item in this.entryItems)
        {
            // Each command captures its own copy of the loop item, so every card's command selects
            // that card.
            RandomEntryItemModel curItem = item;
            item.SelectCommand = new RelayCommand(() => { SelectedItemModel(curItem); });
        }
    }

    private bool EnableConfirm()
    {
        return this.hsm.In("FlipOverOtherState");
    }

    /// <summary>
    /// Only closes the box and notifies. Moving back to IdleState is done by the caller,
    /// FlipOverOtherState.
    /// </summary>
    private void Confirm()
    {
        MessageBoxManager.Instance.Close("RandomGachaboxMessagebox", true);
        if (this.OnFlipDone != null)
        {
            this.OnFlipDone();
        }
    }

    #endregion
}
