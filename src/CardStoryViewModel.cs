/*
 * Shows the stories attached to a level or endless page. UpdateStoryContext fills currentStoryList
 * from the bag's story dictionary, marks each item's finished and first-play state, collects
 * first-play items in pendingStoryList and opens the matching message box. For normal levels it
 * also disables the event system and submits the stage script to the director. The director's
 * finish callbacks re-enable input, and one of them scrolls to the first pending story. Closing
 * either box restores the hidden node panels and empties both lists, so the next call starts
 * fresh. The story-gacha ad model is bound separately under its own name.
 */
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;

public class CardStoryViewModel : BindableMonoBehaviour
{
    private const string BindName = "CardStoryViewModel";
    private const string GachaBindName = "CardStoryGacha"; 

    /// <summary>
    /// The page passed to UpdateStoryContext; ExitStoryPanel uses its type to pick which box to
    /// close.
    /// </summary>
    private IStoryPage curPageItem;
    private BagManager bgm;

    /// <summary>
    /// First-play stories of the current page, in page order. They are revealed one frame after
    /// opening, and the first one is the scroll target.
    /// </summary>
    private List<StoryItemModel> pendingStoryList;

    private InstanceManager instanceManager;

    private StoryItemModel currentItem;

    private AdvertisementItemModel gachaBoxModel;

    public  bool EnableAdGacha
    {
        get
        {
            return false;
        }
    }

    private BoolUnityEvent eventee = new BoolUnityEvent();
    public  AdvertisementItemModel GachaBoxModel
    {
        get { return gachaBoxModel; }
        set { SetProperty(ref gachaBoxModel, value, "GachaBoxModel"); }
    }

    private ObservableList<StoryItemModel> currentStoryList;

    public ObservableList<StoryItemModel> CurrentStoryList
    {
        get { return currentStoryList; }
        set { SetProperty(ref currentStoryList, value, "CurrentStoryList"); }
    }

    public ICommand IgnoreStoryCourseCommand
    {
        get;
        private set;
    }

    public ICommand ExitStoryCommand
    {
        get;
        private set;
    }

    void Start()
    {
        bgm = BagManager.Instance;
        pendingStoryList = new List<StoryItemModel>();
        currentStoryList = new ObservableList<StoryItemModel>();

        IgnoreStoryCourseCommand = new RelayCommand(() => { }, null);
        ExitStoryCommand = new RelayCommand(ExitStoryPanel, null);
        // The gacha model is looked up by the StoryGacha category name. When it is missing, only
        // an error is logged and gachaBoxModel stays null, which BindUtility.AddSource then
        // ignores.
        Dictionary<string, AdvertisementItemModel> items = GameStateManager.Instance.AdItemModelDic;
        if(items.ContainsKey(AdCategory.StoryGacha.ToString()))
        {
            GachaBoxModel = items[AdCategory.StoryGacha.ToString()];
        }
        else
        {
            Debug.LogError("Data not set to ad story gacha");
        }
        BindUtility.AddSource(this,BindName);
        BindUtility.AddSource(gachaBoxModel, GachaBindName);
        instanceManager = InstanceManager.Instance;
        // PreorderActorEnterFinish leads to BuildStageFinish, and NewActorEnterFinish leads to
        // OnPreorderActorEnterFinish; both re-enable the event system.
        DirectorController.Instance.PreorderActorEnterFinish += BuildStageFinish;
        DirectorController.Instance.NewActorEnterFinish += OnPreorderActorEnterFinish;
        MessageBoxManager.Instance.RegisterStateEvent("CardStoryMessagebox", null, OnCloseCardStoryMessagebox);
        MessageBoxManager.Instance.RegisterStateEvent("EndlessStoryPanel", null, OnCloseEndlessStoryMenu);
    }

    void OnDestroy()
    {
        // Each singleton is null-checked before its handlers are removed.
        MessageBoxManager msgBox = MessageBoxManager.Instance;
        if (msgBox != null)
        {
            msgBox.UnregisterStateEvent("CardStoryMessagebox", null, OnCloseCardStoryMessagebox);
            msgBox.UnregisterStateEvent("EndlessStoryPanel", null, OnCloseEndlessStoryMenu);
        }
        if (DirectorController.Instance != null)
        {
            DirectorController.Instance.PreorderActorEnterFinish -= BuildStageFinish;

            DirectorController.Instance.NewActorEnterFinish -= OnPreorderActorEnterFinish;
        }
        
        BindUtility.RemoveSource(this);
        BindUtility.RemoveSource(gachaBoxModel);
    }

    void ExitStoryPanel()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.ChangePanel, this);
        }


        // An endless page opened EndlessStoryPanel; any other page opened CardStoryMessagebox.
        if (curPageItem is EndlessLevelModel)
        {
            MessageBoxManager.Instance.Close("EndlessStoryPanel", true);
        }
        else
        {
            MessageBoxManager.Instance.Close("CardStoryMessagebox", true);
        }
    }
    void OnCloseCardStoryMessagebox()
    {
        // Reverses the normal-level path of UpdateStoryContext. It re-shows the level node panels
        // in their open animator state, ends the director script and clears both story lists.
        if (MainMenuCardController.Instance)
        {
            MainMenuCardController.Instance.ignoreDiableIcons = true;
            MainMenuCardController.Instance.CheckUnlockFxPlay();
        }
        foreach (var panel in InstanceManager.Instance.levelNodePanels)
        {
            panel.SetActive(true);
            Animator animator = panel.GetComponent<Animator>();
            animator.Play("MainMenuKeepOpen");
            animator.SetBool("Open",true);
        }
        DirectorController.Instance.TheEnd();
        currentStoryList.Clear();
        pendingStoryList.Clear();
    }

    void OnCloseEndlessStoryMenu()
    {
        foreach (var panel in InstanceManager.Instance.endlessNodePanels)
        {
            panel.SetActive(true);
            Animator animator = panel.GetComponent<Animator>();
            animator.Play("MainMenuKeepOpen");
            animator.SetBool("Open", true);
        }

        EndlessLevelModel item = GameStateManager.Instance.SelectedStoryPage as EndlessLevelModel;
        if (EndlessCardGotController.Instance && item != null)
        {
            // A story counts as pending when the card slot flag is nonzero and differs from the
            // play flag. For example, 3 and 1 gives true; 3 and 3 gives false; 0 and any value
            // gives false.
            bool isStoryPending = item.CardSlotFlag != 0 && item.CardSlotFlag != item.PlayFlag;
            EndlessCardGotController.Instance.UpdateFxState(isStoryPending);
        }
        currentStoryList.Clear();
        pendingStoryList.Clear();
    }

    void BuildStageFinish()
    {
        instanceManager.eventSystem.SetActive(true);
        // With no pending story, only input is re-enabled. Otherwise the scroll index is the first
        // pending story's position in currentStoryList, which would end at the list count if that
        // story were absent.
        if(pendingStoryList.Count < 1)
        {
            return;
        }

        int index = 0;
        foreach (var item in currentStoryList)
        {
            if(pendingStoryList[0] == item)
            {
                break;
            }
            ++index;
        }
        instanceManager.storyScrollController.ForceUpdateScrollPosition(index);
    }

    void OnPreorderActorEnterFinish()
    {
        instanceManager.eventSystem.SetActive(true);
    }

    void OnScrollChangeEnd()
    {
        currentItem.BeginFadeEvent.Invoke(true);
        currentItem.IsEmpty = false;
        instanceManager.eventSystem.SetActive(true);
    }

    public void UpdateStoryContext(IStoryPage pageItem)
    {
        curPageItem = pageItem;
        // Story IDs missing from the bag's dictionary are skipped. Items are appended, so the
        // lists keep the previous page's stories until a close handler clears them.
        foreach(string storyID in pageItem.StoryList)
        {
            StoryItemModel itemModel = null;
            if (!bgm.StoryItemDic.TryGetValue(storyID, out itemModel))
            {
                continue;
            }

            // IsEmpty is true for unfinished stories, and IsPlay is false on first play. Only
            // first-play stories go to pendingStoryList.
            itemModel.IsEmpty = !CheckStoryFinishState(curPageItem, itemModel);
            itemModel.IsPlay = !CheckIsStoryFirstPlay(curPageItem, itemModel);

            currentStoryList.Add(itemModel);
            if (!itemModel.IsPlay)
            {
                pendingStoryList.Add(itemModel);
            }
        }

        if (pageItem is EndlessLevelModel)
        {
            foreach (var panel in InstanceManager.Instance.endlessNodePanels)
            {
                panel.SetActive(false);
            }
            MessageBoxManager.Instance.Open("EndlessStoryPanel", new MessageBoxManager.MessageBoxArgs());
        }
        else
        {
            foreach (var panel in InstanceManager.Instance.levelNodePanels)
            {
                panel.SetActive(false);
            }
            // Input stays off until a director finish callback turns it back on.
            instanceManager.eventSystem.SetActive(false);
            DirectorController.Instance.SubmitScript(curPageItem.StageID);
            MessageBoxManager.Instance.Open("CardStoryMessagebox", new MessageBoxManager.MessageBoxArgs());
        }

        StartCoroutine(WaitOneFrameExecute());
    }

    IEnumerator WaitOneFrameExecute()
    {
        yield return null;
        // Plays each pending story's fade-in and clears IsEmpty, so first-play stories appear even
        // when they are unfinished.
        foreach(var item in pendingStoryList)
        {
            item.BeginFadeEvent.Invoke(true);
            item.IsEmpty = false;
        }
    }

    bool CheckStoryFinishState(IStoryPage pageItem, StoryItemModel itemModel)
    {
        return pageItem.CheckStoryFinishState(itemModel);
    }

    bool CheckIsStoryFirstPlay(IStoryPage pageItem, StoryItemModel itemModel)
    {
        return pageItem.CheckIsStoryFirstPlay(itemModel);
    }
}
