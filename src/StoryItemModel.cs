/*
 * View model for one story entry. It provides the card icon, the localized story text reached
 * through a description record, and an optional inset picture with text. It also holds UI state
 * flags for playing, finished typing, scrolling and emptiness, along with two fade events that the
 * view uses. InsetCommand opens the inset message box, and ClickCommand runs the matching card's
 * own SelectCommand from the bag's card map. StoryTypeDone is a one-shot callback fired when
 * IsStoryWriteDone turns true.
 */
using System;
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Collections.Generic;

public class StoryItemModel :BindableObject
{
    private StoryItemData nestStoryItemData;
    /// <summary>
    /// This callback is cleared after it fires, so each assignment runs at most once.
    /// </summary>
    internal Action StoryTypeDone;

    private bool isPlay;
    private bool isStoryWriteDone;
    private bool enableScroll;
    private bool isEmpty;
    private BoolUnityEvent beginFadeEvent = new BoolUnityEvent();
    private BoolUnityEvent ignoreFadeEvent = new BoolUnityEvent();

    private ICommand insetCommand;

    public StoryItemModel(StoryItemData storyItemData)
    {
        this.nestStoryItemData = storyItemData;

        this.InsetCommand = new RelayCommand(this.OpenInset);
        this.ClickCommand = new RelayCommand(this.OpenCardItemInfo);
    }

    public StoryItemData NestStoryItemData
    {
        get
        {
            return this.nestStoryItemData;
        }
    }

    public bool EnableAdIcon
    {
        get
        {
            // Constant false, so OnViewAd re-raises a value that does not change.
            return false;
        }
    }
    public BoolUnityEvent BeginFadeEvent
    {
        get { return this.beginFadeEvent; }
        set { this.SetProperty(ref this.beginFadeEvent, value, "BeginFadeEvent"); }
    }
    public BoolUnityEvent IgnoreFadeEvent
    {
        get { return this.ignoreFadeEvent; }
        set { this.SetProperty(ref this.ignoreFadeEvent, value, "IgnoreFadeEvent"); }
    }
    public bool IsEmpty
    {
        get { return this.isEmpty; }
        set { this.SetProperty(ref this.isEmpty, value, "IsEmpty"); }
    }
    public bool EnableScroll
    {
        get { return this.enableScroll; }
        set { this.SetProperty(ref this.enableScroll, value, "EnableScroll"); }
    }
    public bool IsStoryWriteDone
    {
        get
        {
            return this.isStoryWriteDone;
        }
        set
        {
            // Unlike the other flags, this setter raises no change for itself. Each real change,
            // to true or to false, also switches scrolling off through EnableScroll, which does
            // notify.
            if(this.isStoryWriteDone == value)
            {
                return;
            }
            this.isStoryWriteDone = value;
            if (this.isStoryWriteDone && this.StoryTypeDone != null)
            {
                // The callback is invoked and then cleared, so a later false-then-true change does
                // not repeat it.
                this.StoryTypeDone();
                this.StoryTypeDone = null;
            }

            this.EnableScroll = false;
        }
    }
    public bool IsPlay
    {
        get { return this.isPlay; }
        set { this.SetProperty(ref this.isPlay, value, "IsPlay"); }
    }
    public ICommand InsetCommand
    {
        get { return this.insetCommand; }
        set { this.SetProperty(ref this.insetCommand, value, "InsetCommand"); }
    }

    public string ItemID
    {
        get { return this.nestStoryItemData.ItemID; }
    }
    public string CardID
    {
        get { return this.nestStoryItemData.CardID; }
    }
    public string DescID
    {
        get { return this.nestStoryItemData.DescriptionID; }
    }
    public bool UseInset
    {
        get { return this.nestStoryItemData.UseInset; }
    }
    public string IconName
    {
        // The card data is looked up by CardID each time this property is read.
        get { return GameDataSet.Instance.GetCardItemData(this.CardID).IconName; }
    }
    public string InsetIconName
    {
        get { return this.nestStoryItemData.InsetIconName; }
    }
    public string InsetDesc
    {
        get
        {
            string id = this.nestStoryItemData.InsetDesc;
            string str = Localization.Instance.Get(id);
            return str;
        }
    }
    public string StoryInfo
    {
        get
        {
            // This is a two-step lookup: the description record by DescID, then the record's
            // Description used as a localization key.
            string id = GameDataSet.Instance.GetStoryDescItemData(this.DescID).Description;
            string str = Localization.Instance.Get(id);
            return str;
        }
    }
    public bool IsLeftCompose
    {
        get
        {
            return this.nestStoryItemData.StoryCategory == StoryCategory.Left;
        }
    }
    public CardSlotItem SlotItem
    {
        get { return this.nestStoryItemData.CardSlot; }
    }

    public ICommand ClickCommand
    {
        get;
        private set;
    }

    #region Function
    public void OnLocalize()
    {
        this.NotifyPropertyChanged("StoryInfo");
        this.NotifyPropertyChanged("InsetDesc");
    }

    public void OnViewAd()
    {
        this.NotifyPropertyChanged("EnableAdIcon");
    } 

    void OpenInset()
    {
        // Nothing opens when the inset is disabled or has no icon name.
        if (!this.UseInset || string.IsNullOrEmpty(this.InsetIconName))
        {
            return;
        }
        MessageBoxManager.MessageBoxArgs arg = new MessageBoxManager.MessageBoxArgs();
        arg.iconName = InsetIconName;
        arg.messageText = this.InsetDesc;
        // CloseInset becomes the box's result callback and closes the box only on Yes.
        arg.resultCallback = this.CloseInset;
        MessageBoxManager.Instance.Open("StoryPlotMessagebox", arg);

        if (this.EnableAdIcon)
        {
            ClientService.Instance.ServerService.ViewCreditsAd(this.nestStoryItemData.ItemID);
        }
    }

    void CloseInset(MessageBoxResult result)
    {
        if (result == MessageBoxResult.Yes)
        {
            MessageBoxManager.Instance.Close("StoryPlotMessagebox",true);
        }
    }

    void OpenCardItemInfo()
    {
        Dictionary<string, CardItemModel> allCardMap = BagManager.Instance.AllCardItemDic;
        CardItemModel cardItem = null;
        // A card missing from the bag's map makes the click do nothing.
        if (!allCardMap.TryGetValue(nestStoryItemData.CardID,out cardItem))
        {
            return;
        }
        // Runs the card's own select handler, so the click behaves exactly like tapping that card,
        // sound and info panel included.
        cardItem.SelectCommand.Execute();
        return;
    }

    #endregion
}
