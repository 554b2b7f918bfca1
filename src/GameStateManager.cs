/*
 * Keeps the client's game-progress models in step with a server-pushed StateMessage.
 * CreateInstance must run once before anything else is read. It creates the StateMessage and
 * attaches change handlers to it, then builds level, page, chapter, endless, advertisement,
 * daily-reward and mission models from the static GameDataSet and lays any state already in the
 * message over them. Later, each buffer pushed by ClientService is deserialized into that same
 * StateMessage. Its collection and property events drive the handlers here, which find models by
 * key and apply the new state or refresh the unlock and star bookkeeping. The one shared instance
 * is reached through Instance.
 */
using Gravity.DataBinding;
using Gravity.DOB;
using Gravity.PluginAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A singleton whose collections stay null until CreateInstance builds them, so reading the model
/// properties before that call returns null.
/// </summary>
public class GameStateManager
{
    internal bool fatherGiftPop;

    /// <summary>
    /// Filled by InitAdvertisementData with one model per configured ad item, keyed by that item's
    /// ItemID.
    /// </summary>
    private Dictionary<string, AdvertisementItemModel> adItemModelDic;

    public Dictionary<string, AdvertisementItemModel> AdItemModelDic
    {
        get { return adItemModelDic; }
    }

    //初始化广告数据
    private void InitAdvertisementData()
    {
        var gameData = GameDataSet.Instance;

        // Replaces any earlier dictionary. ItemIDs must be distinct, because Dictionary.Add throws
        // on a repeated key.
        adItemModelDic = new Dictionary<string, AdvertisementItemModel>();
        foreach (var itemData in gameData.advertisementItemCategoryDictionary.Values)
        {
            var model = new AdvertisementItemModel(itemData.ItemID);
            adItemModelDic.Add(itemData.ItemID, model);
        }
    }


    //更新广告数据
    private void OnAdItemStatesCollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
    {
        // Only Add is handled. Each new entry's key is looked up among the existing models and its
        // state is applied. Keys with no model are ignored, and the other actions do nothing.
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                AdvertisementItemModel item = null;
                foreach (KeyValuePair<string, AdvertisementItemState> kvp in args.NewItems)
                {                    
                    if (adItemModelDic.TryGetValue(kvp.Key, out item))
                    {                     
                        item.SetItemState(kvp.Value);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }

    /// <summary>
    /// Maps the category to its configured ad item through GameDataSet, then returns that item's
    /// model. It returns null when adItemModelDic has no entry for the ItemID, because TryGetValue
    /// leaves ret at its default.
    /// </summary>
    public AdvertisementItemModel GetAdvertisementItemModel(AdCategory catetory)
    {
        AdvertisementItemModel ret = null;
        
        var adData = GameDataSet.Instance.GetAdvertisementItemData(catetory);
        if (!adItemModelDic.TryGetValue(adData.ItemID, out ret))
        {
        }

        return ret;
    }

    public const string GameStateManagerString = "GameStateManager";

    internal int lastCachedLevelID;
    internal string chacedEndlessLevel;

    LevelChapterModel selectedChapterItem;
    /// <summary>
    /// Setting a chapter also stores it as BookChapter, so both read the same object until
    /// BookChapter is assigned on its own.
    /// </summary>
    public LevelChapterModel SelectedChapterItem
    {
        get
        {
            return selectedChapterItem;
        }
        set
        {
            selectedChapterItem = value;
            this.bookChapter = value;
        }
    }

    LevelPageModel selectedPageItem;
    /// <summary>
    /// Setting a page also stores it as SelectedStoryPage, so both read the same object until
    /// SelectedStoryPage is assigned directly.
    /// </summary>
    public LevelPageModel SelectedPageItem
    {
        get
        {
            return selectedPageItem;
        }
        set
        {
            selectedPageItem = value;
            selectedStoryPage = value;
        }
    }

    internal string cachedEndlessLevel;

    IBookChapter bookChapter;
    public IBookChapter BookChapter
    {
        get
        {
            return bookChapter;
        }
        set
        {
            bookChapter = value;
        }
    }

    IStoryPage selectedStoryPage;
    public IStoryPage SelectedStoryPage
    {
        get
        {
            return this.selectedStoryPage;
        }
        set
        {
            this.selectedStoryPage = value;
        }
    }
    /// <summary>
    /// Created in CreateInstance and refilled by clientService_PushStateDataEvent. Every Init
    /// method and handler reads its dictionaries.
    /// </summary>
    StateMessage stateMsg;
    /// <summary>
    /// Seeded from stateMsg.UnlockedLevels in InitLevelNodeData and overwritten once more on the
    /// first UnlockedLevels change.
    /// </summary>
    int currentUnlockLevelID;
    int currentUnlockPageID;
    int currentUnlockChapterID;

    /// <summary>
    /// Each list and dictionary pair holds the same model instances. The dictionary is keyed by the
    /// data's ID so a handler can find a model in one lookup, while the list serves enumeration and
    /// binding.
    /// </summary>
    ObservableList<LevelChapterModel> levelChapterList;
    Dictionary<int, LevelChapterModel> levelChapterDic;
    ObservableList<LevelPageModel> pageNodeList;
    Dictionary<int, LevelPageModel> pageNodeDic;
    Dictionary<int, LevelNodeInfo> levelNodeDic;
    ObservableList<LevelNodeInfo> levelNodeList;

    LevelNodeInfo currentUnlockedLevelNode;
    LevelNodeInfo selectedLevelNode;
    /// <summary>
    /// Set by UpdateUnlockPages to the page whose level range contains the unlocked-level count.
    /// </summary>
    LevelPageModel newUnlockPageNode;
    /// <summary>
    /// Set by UpdateUnlockChapters to the chapter whose ID equals UnlockedLevelChapters.
    /// </summary>
    LevelChapterModel newLevelChapter;

    List<DailyRewardItemModel> dailyItems;

    EndlessChapterModel endlessChapter;
    Dictionary<string, EndlessLevelModel> endlessLevelDic;
    Dictionary<int, EndlessMissionModel> endlessMissionDic;

    /// <summary>
    /// The public setter can replace the dictionary that OnEndlessMissionsCollectionChanged
    /// searches, so later mission updates go to the replacement.
    /// </summary>
    public Dictionary<int, EndlessMissionModel> EndlessMissionDic
    {
        get { return endlessMissionDic; }
        set { endlessMissionDic = value; }
    }

    ObservableList<DailyLevelItemModel> dailyLevelItems;
    Dictionary<int, DailyLevelItemModel> dailyLevelItemDic;

    public ObservableList<DailyLevelItemModel> DailyLevelItems
    {
        get { return dailyLevelItems; }
    }
    public Dictionary<int, DailyLevelItemModel> DailyLevelItemDic
    {
        get { return dailyLevelItemDic; }
    }
#region LevelState
    private void InitLevelData()
    {
        // Runs from CreateInstance after stateMsg and the level collections exist, because each
        // step adds to those collections and reads saved state from stateMsg.
        InitLevelNodeData();
        InitLevelPageData();
        InitLevelChapterData();
        InitEndlessData();
    }

    private void InitEndlessData()
    {
        EndlessChapterData endlessChapterData = GameDataSet.Instance.endlessChapterData;
        endlessChapter = new EndlessChapterModel(endlessChapterData);
        
        endlessLevelDic = new Dictionary<string, EndlessLevelModel>();
        foreach (KeyValuePair<string, EndlessLevelData> kvp in GameDataSet.Instance.endlessLevelDataDictionary)
        {
            // Each endless level model goes into endlessLevelDic and into the chapter's
            // EndlessModelList as the same instance. State applied through the dictionary
            // therefore shows in the chapter list as well.
            EndlessLevelModel model = new EndlessLevelModel(kvp.Value);
            endlessLevelDic.Add(kvp.Key, model);
            endlessChapter.EndlessModelList.Add(model);
        }
        // Mission models are keyed by the data dictionary's int key, and
        // OnEndlessMissionsCollectionChanged matches incoming keys against it.
        endlessMissionDic = new Dictionary<int, EndlessMissionModel>();
        foreach (KeyValuePair<int,EndlessMissionData> kvp in GameDataSet.Instance.endlessMissionDataDictionary)
        {
            endlessMissionDic.Add(kvp.Key, new EndlessMissionModel(kvp.Value));
        }
    }

    private void InitLevelChapterData()
    {
        GameDataSet gameData = GameDataSet.Instance;
        LevelChapterModel chapterModel = null;
        LevelChapterState levelChapterState = null;

        // A chapter with no saved state entry keeps whatever state its constructor gives it.
        // levelChapterDic must be fresh, as CreateInstance makes it, because Add throws on a
        // repeated key.
        foreach (KeyValuePair<int, LevelChapterData> kvp in gameData.levelChapterDataDictionary)
        {
            chapterModel = new LevelChapterModel(kvp.Value);
            levelChapterList.Add(chapterModel);
            levelChapterDic.Add(kvp.Key, chapterModel);
            if (stateMsg.LevelChapterStates.TryGetValue(kvp.Key, out levelChapterState))
            {
                chapterModel.SetStateMsg(levelChapterState);
            }
        }
        
    }

    private void InitLevelPageData()
    {
        GameDataSet gameData = GameDataSet.Instance;
        LevelPageModel nodeModel = null;
        LevelPageState state = null;
        // Same build as chapters: each page model goes into both pageNodeList and pageNodeDic, and
        // a saved state is applied when stateMsg has one under the same key.
        foreach (KeyValuePair<int, LevelPageData> kvp in gameData.levelPageDataDictionary)
        {
            nodeModel = new LevelPageModel(kvp.Value);
            pageNodeList.Add(nodeModel);
            pageNodeDic.Add(kvp.Key, nodeModel);
            if (stateMsg.LevelPageStates.TryGetValue(kvp.Key, out state))
            {
                nodeModel.SetStateMsg(state);
            }
        }


    }

    private void InitLevelNodeData()
    {
        LevelNodeInfo levelNodeModel = null;
        RewardItemModel itemModel = null;
        LevelState levelState = null;
        // Levels are keyed by LevelData.LevelID rather than by the data dictionary's key.
        // OnLevelStatesCollectionChanged uses that same ID when it matches incoming states.
        foreach (var levelData in GameDataSet.Instance.levelDataDictionary.Values)
        {
            levelNodeModel = new LevelNodeInfo(levelData);
            levelNodeList.Add(levelNodeModel);
            levelNodeDic.Add(levelData.LevelID, levelNodeModel);

            if (stateMsg.LevelStates.TryGetValue(levelData.LevelID, out levelState))
            {
                levelNodeModel.SetStateMsg(levelState);
            }
  
        }
        if (stateMsg == null)
        {
            return;
        }
        // Starts the current unlock marker at the server's count. For example, UnlockedLevels 12
        // gives currentUnlockLevelID 12.
        currentUnlockLevelID = stateMsg.UnlockedLevels;
    }

    private void OnEndlessLevelStatesCollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
    {
        // Same Add-only pattern as the ad handler, but keyed by the endless level's string ID.
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                EndlessLevelModel endless = null;
                foreach (KeyValuePair<string, EndlessLevelState> kvp in args.NewItems)
                {
                    if (endlessLevelDic.TryGetValue(kvp.Key, out endless))
                    {
                        endless.SetStateMessage(kvp.Value);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }

    private void OnEndlessMissionsCollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
    {
        // Add entries update the existing mission model with the same int key. Unknown keys and
        // all other actions are ignored.
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                EndlessMissionModel endless = null;
                foreach (KeyValuePair<int, MissionMessage>  kvp in args.NewItems)
                {
                    if (endlessMissionDic.TryGetValue(kvp.Key,out endless))
                    {                        
                        endless.SetStateMessage(kvp.Value);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }

    private void OnLevelChapterStatesCollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                LevelChapterModel changer = null;
                foreach (KeyValuePair<int, LevelChapterState> kvp in args.NewItems)
                {
                    // Key 9999 is sent to the single endless chapter model instead of
                    // levelChapterDic. Any other key goes to its chapter if one exists.
                    if (kvp.Key == 9999)
                    {
                        endlessChapter.SetStateMsg(kvp.Value);
                    }
                    else if (LevelChapterDic.TryGetValue(kvp.Key, out changer))
                    {
                        changer.SetStateMsg(kvp.Value);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }

    private void OnLevelPageStatesCollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
    {
        // Add entries update the page model with the same key. Nothing else changes the page set
        // after InitLevelPageData.
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                LevelPageModel nodeModel = null;
                foreach (KeyValuePair<int, LevelPageState> kvp in args.NewItems)
                {
                    if (pageNodeDic.TryGetValue(kvp.Key, out nodeModel))
                    {
                        nodeModel.SetStateMsg(kvp.Value);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }

    private void OnLevelStatesCollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                LevelNodeInfo item = null;
                foreach (KeyValuePair<int, LevelState> kvp in args.NewItems)
                {
                    // Finds the node by the state's own LevelID, not by the entry key. After the
                    // new state is applied, it adds that node's star number to starCount.
                    // UpdateUnlockLevelsStarCount instead rebuilds the total from every node.
                    if (levelNodeDic.TryGetValue(kvp.Value.LevelID, out item))
                    {
                        item.SetStateMsg(kvp.Value);
                        starCount += item.NodeStarNumber;
                    }
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }
#endregion



#region ClientMission
    Dictionary<int, DailyMissionsItemModel> dailyMissionsItemModelDic;
    ObservableList<DailyMissionsItemModel> dailyMissionsItemModelList;

    public ObservableList<DailyMissionsItemModel> DailyMissionsItemModelList
    {
        get { return dailyMissionsItemModelList; }
    }

    Dictionary<int, ActivityMissionItemModel> activityMissionItemModelDic;
    public Dictionary<int, ActivityMissionItemModel> ActivityMissionItemModelDic
    {
        get { return activityMissionItemModelDic; }
    }
    int haveItem;


    internal event Action NotifyHaveItemChange;

    public int HaveItem
    {
        get { return haveItem; }
        set
        {
            // The event fires only on an actual change. Setting the same value twice in a row
            // raises it once.
            if (haveItem != value)
            {
                haveItem = value;
                if (NotifyHaveItemChange != null)
                {
                    NotifyHaveItemChange();
                }
            }
        }
    }
    private void InitClientMissionData()
    {
        dailyMissionsItemModelList = new ObservableList<DailyMissionsItemModel>();
        dailyMissionsItemModelDic = new Dictionary<int, DailyMissionsItemModel>();
        activityMissionItemModelDic = new Dictionary<int, ActivityMissionItemModel>();
        
        DailyMissionsItemModel dailyMissionModel = null;
        // Daily mission models are built from the server's current DailyMissions entries. Activity
        // missions, built below, come from static data with the server state laid over them.
        foreach (KeyValuePair<int, MissionMessage> kvp in stateMsg.DailyMissions)
        {
            dailyMissionModel = new DailyMissionsItemModel(kvp.Value);
            dailyMissionsItemModelDic.Add(kvp.Key, dailyMissionModel);
            dailyMissionsItemModelList.Add(dailyMissionModel);
        }
        InitActivityMissionData();

        // The handlers are attached only after the first build, so entries already present are not
        // added a second time through the Add branch.
        stateMsg.DailyMissions.CollectionChanged += OnDailyMissionsCollectionChanged;
        stateMsg.ActivityMissions.CollectionChanged += ActivityMissions_CollectionChanged;
    }

    private void InitActivityMissionData()
    {
        ActivityMissionItemModel activityMissionModel = null;
        MissionMessage msg = null;
        // Every configured activity mission gets a model even before any server message exists for
        // it. A message that arrives later is applied by ActivityMissions_CollectionChanged.
        foreach (var data in GameDataSet.Instance.activityMissionDataDictionary)
        {
            activityMissionModel = new ActivityMissionItemModel(data.Value);
            if (stateMsg.ActivityMissions.TryGetValue(data.Key, out msg))
            {
                activityMissionModel.SetMissionMessage(msg);
            }
            activityMissionItemModelDic.Add(data.Key, activityMissionModel);
        }
    }

    private void OnDailyMissionsCollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                DailyMissionsItemModel newModel = null;
                foreach (KeyValuePair<int, MissionMessage> kvp in args.NewItems)
                {
                    // Unlike the level handlers, Add here creates models instead of updating
                    // existing ones. The daily mission set therefore grows and shrinks with the
                    // server's.
                    newModel = new DailyMissionsItemModel(kvp.Value);
                    dailyMissionsItemModelList.Add(newModel);
                    dailyMissionsItemModelDic.Add(kvp.Key, newModel);
                }
                // The list is re-sorted once per batch, after all new models are in.
                DailyMissionsItemModelList.Sort();
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Remove:
                DailyMissionsItemModel itemModel = null;
                // Each removed key drops its model from both collections. Keys with no model are
                // skipped.
                foreach (KeyValuePair<int, MissionMessage> kvp in args.OldItems)
                {
                    if (dailyMissionsItemModelDic.TryGetValue(kvp.Key, out itemModel))
                    {
                        dailyMissionsItemModelList.Remove(itemModel);
                        dailyMissionsItemModelDic.Remove(kvp.Key);
                        // HaveItem is decremented for done missions so the count of claimable
                        // items stays in step.
                        if (itemModel.IsDone)
                        {
                            HaveItem -= 1;
                        }
                    }
                }
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset empties both collections and leaves HaveItem unchanged.
                dailyMissionsItemModelList.Clear();
                dailyMissionsItemModelDic.Clear();
                break;
        }
    }

    private void ActivityMissions_CollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                ActivityMissionItemModel item = null;
                foreach (KeyValuePair<int, MissionMessage> kvp in args.NewItems)
                {
                    // Only activity missions configured in GameDataSet can receive state. A key
                    // missing from activityMissionItemModelDic is ignored.
                    if (activityMissionItemModelDic.TryGetValue(kvp.Key, out item))
                    {
                        item.SetMissionMessage(kvp.Value);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }
    #endregion

    #region singleton
    /// <summary>
    /// The constructor does no setup. All state is built by CreateInstance.
    /// </summary>
    GameStateManager()
    {
    }

    /// <summary>
    /// Holds the instance in a static readonly field of a nested class, so it is created no later
    /// than the first read of Instance.
    /// </summary>
    class Nested
    {
        internal static readonly GameStateManager instance = new GameStateManager();

    }

    public int CurrentUnlockLevelID
    {
        get { return currentUnlockLevelID; }
        set { currentUnlockLevelID = value; }
    }

    public LevelNodeInfo SelectedLevelNode
    {
        get { return selectedLevelNode; }
        set { selectedLevelNode = value; }
    }

    public LevelPageModel NewUnlockPageNode
    {
        get { return newUnlockPageNode; }
        set { newUnlockPageNode = value; }
    }

    public LevelNodeInfo CurrentUnlockedLevelNode
    {
        get { return currentUnlockedLevelNode; }
    }

    public ObservableList<LevelNodeInfo> LevelNodeList
    {
        get { return levelNodeList; }
    }

    public Dictionary<int, LevelNodeInfo> LevelNodeDic
    {
        get { return levelNodeDic; }
    }

    public ObservableList<LevelPageModel> PageNodeList
    {
        get { return pageNodeList; }
    }

    public Dictionary<int, LevelPageModel> PageNodeDic
    {
        get { return pageNodeDic; }
    }

    public ObservableList<LevelChapterModel> LevelChapterList
    {
        get { return levelChapterList; }
    }

    public Dictionary<int, LevelChapterModel> LevelChapterDic
    {
        get { return levelChapterDic; }
    }

    public EndlessChapterModel EndlessChapter
    {
        get { return endlessChapter; }
    }

    public Dictionary<string, EndlessLevelModel> EndlessLevelDic
    {
        get { return endlessLevelDic; }
    }

    public List<DailyRewardItemModel> DailyItems
    {
        get { return dailyItems; }
    }


    public static GameStateManager Instance
    {
        get
        {
            return Nested.instance;
        }
    }
    /// <summary>
    /// The steps run in order: stateMsg and its handlers first, then the empty collections, then
    /// the Init calls that fill them. The Init methods dereference stateMsg and those collections,
    /// so they cannot run any earlier.
    /// </summary>
    public void CreateInstance()
    {
        stateMsg = new StateMessage();
        stateMsg.PropertyChanged += StateMsg_PropertyChanged;
        stateMsg.LevelChapterStates.CollectionChanged += OnLevelChapterStatesCollectionChanged;
        stateMsg.LevelPageStates.CollectionChanged += OnLevelPageStatesCollectionChanged;
        stateMsg.LevelStates.CollectionChanged += OnLevelStatesCollectionChanged;
        stateMsg.AdItemStates.CollectionChanged += OnAdItemStatesCollectionChanged;
        stateMsg.EndlessLevelStates.CollectionChanged += OnEndlessLevelStatesCollectionChanged;
        stateMsg.EndlessMissions.CollectionChanged += OnEndlessMissionsCollectionChanged;
        stateMsg.DailyLevelStates.CollectionChanged += OnDailyLevelStatesCollectionChanged;
        levelChapterDic = new Dictionary<int, LevelChapterModel>();
        levelChapterList = new ObservableList<LevelChapterModel>();
        pageNodeList = new ObservableList<LevelPageModel>();
        pageNodeDic = new Dictionary<int, LevelPageModel>();
        levelNodeDic = new Dictionary<int, LevelNodeInfo>();
        levelNodeList = new ObservableList<LevelNodeInfo>();
        dailyItems = new List<DailyRewardItemModel>();
        dailyLevelItems = new ObservableList<DailyLevelItemModel>();
        dailyLevelItemDic = new Dictionary<int, DailyLevelItemModel>();
        ClientService clientService = ClientService.Instance;
        // Without a ClientService instance no pushes are received, and the models keep the state
        // read during setup.
        if (clientService != null)
        {
            clientService.PushStateDataEvent += clientService_PushStateDataEvent;
        }
        // Builds one daily reward model per configured reward, in the dictionary's enumeration
        // order.
        foreach (var itemData in GameDataSet.Instance.DailyRewardItemDic)
        {
            DailyRewardItemModel model = new DailyRewardItemModel(itemData.Value);
            dailyItems.Add(model);
        }
        InitLevelData();
        InitAdvertisementData();
        InitClientMissionData();
        Localization.Instance.LanguageChanged += OnLocalize;
    }
    public StateMessage StateMsg { get { return stateMsg; } }

    /// <summary>
    /// Detaches only the push handler. The models, stateMsg, its other subscriptions and the
    /// language handler are left as they are.
    /// </summary>
    public void CleanInstance()
    {
        ClientService clientService = ClientService.Instance;
        if (clientService != null)
        {
            clientService.PushStateDataEvent -= clientService_PushStateDataEvent;
        }
    }

    /// <summary>
    /// Deserializes into the existing stateMsg, so every subscription made in CreateInstance stays
    /// attached and sees the changes.
    /// </summary>
    private void clientService_PushStateDataEvent(Lidgren.Network.NetBuffer buffer)
    {
        stateMsg.Deserialize(buffer);
    }

    private void StateMsg_PropertyChanged(object obj, string propertyName)
    {
        // Property names are matched as literal strings. Pages are refreshed after either unlock
        // change because a page's unlock is judged against UnlockedLevels.
        if (propertyName == "UnlockedLevels")
        {
            UpdateUnlockLevels();
            UpdateUnlockPages();
        }
        else if(propertyName == "UnlockedLevelChapters")
        {
            UpdateUnlockChapters();
            UpdateUnlockPages();
        }
    }

    private void UpdateUnlockLevels()
    {
        // Clears both effect flags on every node whose LevelID is at or below UnlockedLevels. For
        // example, with UnlockedLevels 5, nodes 1 to 5 are cleared and nodes 6 and up keep their
        // flags.
        foreach (var node in levelNodeList)
        {
            if (node.NestLevelData.LevelID > stateMsg.UnlockedLevels)
            {
                continue;
            }

            node.PlayUnlockFx = false;
            node.PlayLatestLevelFx = false;
        }
        // Only the first call copies UnlockedLevels into CurrentUnlockLevelID. Later calls leave
        // it to whoever set it last.
        if (!isInitLevelUnlock)
        {
            CurrentUnlockLevelID = stateMsg.UnlockedLevels;
            isInitLevelUnlock = true;
        }
    }

    bool isInitLevelUnlock = false;
    private void UpdateUnlockChapters()
    {
        // With UnlockedLevelChapters 3, chapters 1 and 2 lose IsPlayUnlockFx, and chapter 3
        // becomes newLevelChapter with its flag left as it was. Chapters above 3 are skipped.
        foreach (var chapter in levelChapterList)
        {
            if (chapter.NestLevelChapterData.ChapterID > stateMsg.UnlockedLevelChapters)
            {
                continue;
            }
            if (chapter.NestLevelChapterData.ChapterID == stateMsg.UnlockedLevelChapters)
            {
                newLevelChapter = chapter;
            }
            else
            {
                chapter.IsPlayUnlockFx = false;
            }
            
        }
    }
    private void UpdateUnlockPages()
    {
        foreach (var page in pageNodeList)
        {
            // A page counts as newly unlocked when UnlockedLevels lies within its inclusive
            // LevelRange. For example, a range of 11 to 20 with UnlockedLevels 15 selects that
            // page, while every page outside its range clears IsPlayUnlockFx. If ranges overlap,
            // the last matching page in list order wins.
            if (page.LevelRange.MaxValue >= stateMsg.UnlockedLevels && page.LevelRange.MinValue <= stateMsg.UnlockedLevels)
            {
                newUnlockPageNode = page;
            }
            else
            {
                page.IsPlayUnlockFx = false;
            }
        }
    }
    #endregion

    int starCount;
    public int StarCount
    {
        get
        {
            return starCount;
        }
    }
    public void UpdateUnlockLevelsStarCount()
    {
        // Resets the total and sums NodeStarNumber over every level node, replacing whatever the
        // level handler had accumulated.
        starCount = 0;
        foreach (var levelItem in levelNodeList)
        {
            starCount += levelItem.NodeStarNumber;
        }
    }

    bool isGetNoticeboard = false;
    public bool IsGetNoticeboard
    {
        get
        {
            return isGetNoticeboard;
        }
        set
        {
            isGetNoticeboard = value;
        }
    }

    bool isPopVIPBundle;
    public bool IsPopVIPBundle
    {
        get { return isPopVIPBundle; }
        set { isPopVIPBundle = value; }
    }


    private BeginGamePopItem gamePopItemStates;

    public void AddPopItemState(BeginGamePopItem itemState)
    {
        // Flags build up with bitwise OR and are never cleared by this class.
        gamePopItemStates |= itemState;
    }

    public bool CheckHasPoped(BeginGamePopItem itemState)
    {
        // True if any bit of itemState has been recorded. With A and B recorded, checking A|C
        // returns true.
        return (gamePopItemStates & itemState) != 0;
    }

    void PlayConfirmAudio()
    {
        // Plays the confirm sound only when GameAudioManager.GetInstance() tests true.
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }
    private void OnDailyLevelStatesCollectionChanged(object obj, NotifyCollectionChangedEventArgs args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                DailyLevelItemModel item = null;
                foreach (KeyValuePair<int, MissionMessage> kvp in args.NewItems)
                {
                    item = new DailyLevelItemModel(kvp.Value);
                    // An entry whose key is already present is skipped, so a repeated key keeps
                    // its first model.
                    if (!dailyLevelItemDic.ContainsKey(kvp.Key))
                    {
                        dailyLevelItems.Add(item);
                        dailyLevelItemDic.Add(kvp.Key, item);
                    }

                }
                break;

            case NotifyCollectionChangedAction.Remove:
                {
                    // Each removed key's model leaves both the dictionary and the observable list.
                    foreach (KeyValuePair<int, MissionMessage> kvp in args.OldItems)
                    {
                        DailyLevelItemModel itemModel = dailyLevelItemDic[kvp.Key];
                        if (itemModel != null)
                        {
                            dailyLevelItemDic.Remove(kvp.Key);
                            dailyLevelItems.Remove(itemModel);
                        }
                    }
                }
                break;
            case NotifyCollectionChangedAction.Reset:
                dailyLevelItems.Clear();
                dailyLevelItemDic.Clear();
                break;
        }
    }

    private void OnLocalize()
    {
        // Passes a language change to every daily mission model. Activity missions and the other
        // models are not touched here.
        foreach (var pair in dailyMissionsItemModelDic)
        {
            DailyMissionsItemModel model = pair.Value;
            model.OnLocalize();
        }
    }
}
/// <summary>
/// A concrete, non-generic subclass of UnityEvent&lt;int&gt;, so Unity can serialize it as a field
/// where the generic type could not be.
/// </summary>
public class IntUnityEvent : UnityEngine.Events.UnityEvent<int>
{
    
}
