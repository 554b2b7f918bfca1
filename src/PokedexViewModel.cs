/*
 * Builds the data for the collection screen. At start it walks the level nodes and the endless
 * models, looks up each referenced card or fragment in the bag's dictionaries, and sorts the hits
 * into observable lists per chapter and per difficulty, which views bind to under
 * "PokedexViewModel". Three commands switch tabs by setting ItemType, and entering the
 * "PokedexPanel" screen state always resets it to the Item tab. Chapter and endless names are
 * computed from game data and localization on each read, so a language change only needs to
 * re-raise their notifications. OnDestroy removes the binding, screen-state and language
 * subscriptions that Start makes.
 */
using UnityEngine;
using UnityEngine.UI;
using Gravity.DataBinding;
using System;
using Gravity.DOB;

public class PokedexViewModel : BindableMonoBehaviour
{
    /// <summary>
    /// Selects which tab is shown: Item is 0, Card is 1 and EndlessCard is 2.
    /// </summary>
    public enum TableType
    {
        Item = 0,
        Card,
        EndlessCard
    }

    const string bindName = "PokedexViewModel";

    /// <summary>
    /// Backing field for ItemType; it starts as Item, the enum's zero value.
    /// </summary>
    private TableType itemType;
    private ObservableList<CardItemModel> chapterACardList;
    private ObservableList<CardItemModel> chapterBCardList;
    private ObservableList<CardItemModel> chapterCCardList;
    private ObservableList<FragmentItemInfo> chapterAFragmentList;
    private ObservableList<FragmentItemInfo> chapterBFragmentList;
    private ObservableList<FragmentItemInfo> chapterCFragmentList;

    private ObservableList<CardItemModel> easyEndlessCardList;
    private ObservableList<CardItemModel> normalEndlessCardList;
    private ObservableList<CardItemModel> hardEndlessCardList;

    // Use this for initialization
    void Start()
    {
        // LoadData runs before AddSource, so the commands and lists already exist when the object
        // becomes a binding source.
        LoadData();
        BindUtility.AddSource(this, bindName);

        ScreenStates.RegisterStateEvent("PokedexPanel", EnterPanel, ExitPanel);
        // Chapter and endless names have no stored value, so language changes go to
        // OnLanguageChanged to re-raise them.
        Localization.Instance.LanguageChanged += OnLanguageChanged;
    }

    private void OnDestroy()
    {
        // Each subscription made in Start is removed here, so the Localization event no longer
        // calls into a destroyed object.
        Localization.Instance.LanguageChanged -= OnLanguageChanged;

        BindUtility.RemoveSource(this);

        ScreenStates.UnregisterStateEvent("PokedexPanel", EnterPanel, ExitPanel);
    }

    /// <summary>
    /// Only the computed name properties are raised; the lists hold model objects and are left as
    /// they are.
    /// </summary>
    private void OnLanguageChanged()
    {
        NotifyPropertyChanged("ChapterAName");
        NotifyPropertyChanged("ChapterBName");
        NotifyPropertyChanged("ChapterCName");
        NotifyPropertyChanged("EasyEndlessName");
        NotifyPropertyChanged("NormalEndlessName");
        NotifyPropertyChanged("HardEndlessName");
    }

    /// <summary>
    /// Creates the commands and fills all nine lists in one pass over LevelNodeList. The lists are
    /// created new here, so a second call would replace them rather than add to them.
    /// </summary>
    private void LoadData()
    {
        //Command
        this.BackCommand = new RelayCommand(ExitCurrentPanel);
        this.ChangeTabCommand = new RelayCommand(ChangeToItemTab);
        this.ChangeCardCommand = new RelayCommand(ChangeToCardTab);
        this.ChangeEndlessCommad = new RelayCommand(ChangeToEndlessCardTab);

        //初始化收集列表
        this.ChapterACardList = new ObservableList<CardItemModel>();
        this.ChapterBCardList = new ObservableList<CardItemModel>();
        this.ChapterCCardList = new ObservableList<CardItemModel>();

        this.ChapterAFragmentList = new ObservableList<FragmentItemInfo>();
        this.ChapterBFragmentList = new ObservableList<FragmentItemInfo>();
        this.ChapterCFragmentList = new ObservableList<FragmentItemInfo>();

        this.easyEndlessCardList = new ObservableList<CardItemModel>();
        this.normalEndlessCardList = new ObservableList<CardItemModel>();
        this.hardEndlessCardList = new ObservableList<CardItemModel>();
        var bagManager = BagManager.Instance;
        var stageManager = GameStateManager.Instance;

        foreach (var item in stageManager.LevelNodeList)
        {
            CardItemModel cardItemModel = null;

            // A node adds a card only if it names a card ID that FilterCardItemDic holds; every
            // node still goes on to the endless scan and the fragment check below.
            if (!string.IsNullOrEmpty(item.CardID) && bagManager.FilterCardItemDic.TryGetValue(item.CardID, out cardItemModel))
            {
                // Chapter IDs 1, 2 and 3 map to lists A, B and C, and any other ID is ignored.
                // Each list skips a model it already holds, but a card found in both chapter 1 and
                // chapter 2 appears in both A and B.
                switch (item.ChapterID)
                {
                    case 1:
                        if (!ChapterACardList.Contains(cardItemModel))
                        {
                            ChapterACardList.Add(cardItemModel);
                        }
                        break;
                    case 2:
                        if (!ChapterBCardList.Contains(cardItemModel))
                        {
                            ChapterBCardList.Add(cardItemModel);
                        }
                        break;
                    case 3:
                        if (!ChapterCCardList.Contains(cardItemModel))
                        {
                            ChapterCCardList.Add(cardItemModel);
                        }
                        break;
                    default:
                        break;
                }
            }


            // This scan sits inside the level-node loop, so all endless data is walked once per
            // level node. The Contains checks keep each difficulty list free of repeats, so the
            // result is the same as one pass. If LevelNodeList is empty, no endless cards are
            // collected.
            foreach (var endLessItem in GameStateManager.Instance.EndlessChapter.EndlessModelList)
            {
                foreach (var card in endLessItem.CardList)
                {
                    // Empty entries and IDs missing from the filtered dictionary are skipped, so
                    // the indexer below always finds its key.
                    if (string.IsNullOrEmpty(card)) continue;
                    if (!bagManager.FilterCardItemDic.ContainsKey(card)) continue;

                    var cardModel = bagManager.FilterCardItemDic[card];

                    switch (endLessItem.LevelData.Difficulty)
                    {
                        case EndlessDifficulty.Easy:
                            // Inside a switch, continue moves on to the next card in the enclosing
                            // loop, so a repeat skips the Add.
                            if (EasyEndlessCardList.Contains(cardModel))
                                continue;
                            EasyEndlessCardList.Add(cardModel);
                            break;
                        case EndlessDifficulty.Normal:
                            if (NormalEndlessCardList.Contains(cardModel))
                                continue;
                            NormalEndlessCardList.Add(cardModel);
                            break;
                        case EndlessDifficulty.Hard:
                            if (HardEndlessCardList.Contains(cardModel))
                                continue;
                            HardEndlessCardList.Add(cardModel);
                            break;
                        default:
                            break;
                    }
                }
            }




            FragmentItemInfo fragmentInfo = null;
            // Fragments use the same chapter mapping, looked up in FragmentDic.
            if (!string.IsNullOrEmpty(item.FragmentID) && bagManager.FragmentDic.TryGetValue(item.FragmentID, out fragmentInfo))
            {
                switch (item.ChapterID)
                {
                    case 1:
                        if (!ChapterAFragmentList.Contains(fragmentInfo))
                        {
                            ChapterAFragmentList.Add(fragmentInfo);
                        }
                        break;
                    case 2:
                        // Later chapters also skip fragments already listed for earlier ones:
                        // chapter 2 excludes those in A, and chapter 3 those in A or B. The check
                        // only sees what earlier nodes, in LevelNodeList order, have added. For
                        // example, if a chapter 3 node with fragment X comes before a chapter 1
                        // node with X, then X ends up in both C and A.
                        if (!ChapterBFragmentList.Contains(fragmentInfo) && !ChapterAFragmentList.Contains(fragmentInfo))
                        {
                            ChapterBFragmentList.Add(fragmentInfo);
                        }
                        break;
                    case 3:
                        if (!ChapterCFragmentList.Contains(fragmentInfo) && !ChapterAFragmentList.Contains(fragmentInfo) && !ChapterBFragmentList.Contains(fragmentInfo))
                        {
                            ChapterCFragmentList.Add(fragmentInfo);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    #region /********************************************Bind*********************************************/


    /// <summary>
    /// The commands are created in LoadData, and the private setters mean only this class can
    /// replace them.
    /// </summary>
    public ICommand BackCommand { get; private set; }
    public ICommand ChangeTabCommand { get; private set; }
    public ICommand ChangeCardCommand { get; private set; }
    public ICommand ChangeEndlessCommad { get; private set; }
    /// <summary>
    /// Each list setter passes its property name to SetProperty as a string literal. The compiler
    /// does not check that string, so renaming a property means editing it too.
    /// </summary>
    public ObservableList<CardItemModel> ChapterACardList
    {
        get
        {
            return this.chapterACardList;
        }

        set
        {
            this.SetProperty(ref this.chapterACardList, value, "ChapterACardList");
        }
    }
    public ObservableList<CardItemModel> ChapterBCardList
    {
        get
        {
            return this.chapterBCardList;
        }

        set
        {
            this.SetProperty(ref this.chapterBCardList, value, "ChapterBCardList");
        }
    }
    public ObservableList<CardItemModel> ChapterCCardList
    {
        get
        {
            return this.chapterCCardList;
        }

        set
        {
            this.SetProperty(ref this.chapterCCardList, value, "ChapterCCardList");
        }
    }
    public ObservableList<FragmentItemInfo> ChapterAFragmentList
    {
        get
        {
            return this.chapterAFragmentList;
        }

        set
        {
            this.SetProperty(ref this.chapterAFragmentList, value, "ChapterAFragmentList");
        }
    }
    public ObservableList<FragmentItemInfo> ChapterBFragmentList
    {
        get
        {
            return this.chapterBFragmentList;
        }

        set
        {
            this.SetProperty(ref this.chapterBFragmentList, value, "ChapterBFragmentList");
        }
    }
    public ObservableList<FragmentItemInfo> ChapterCFragmentList
    {
        get
        {
            return this.chapterCFragmentList;
        }

        set
        {
            this.SetProperty(ref this.chapterCFragmentList, value, "ChapterCFragmentList");
        }
    }
    public ObservableList<CardItemModel> EasyEndlessCardList
    {
        get
        {
            return this.easyEndlessCardList;
        }

        set
        {
            this.SetProperty(ref this.easyEndlessCardList, value, "EasyEndlessCardList");
        }
    }
    public ObservableList<CardItemModel> NormalEndlessCardList
    {
        get
        {
            return this.normalEndlessCardList;
        }

        set
        {
            this.SetProperty(ref this.normalEndlessCardList, value, "NormalEndlessCardList");
        }
    }
    public ObservableList<CardItemModel> HardEndlessCardList
    {
        get
        {
            return this.hardEndlessCardList;
        }

        set
        {
            this.SetProperty(ref this.hardEndlessCardList, value, "HardEndlessCardList");
        }
    }

    /// <summary>
    /// Reads chapter 1's data from GameDataSet on every access and localizes its ChapterName. It
    /// returns an empty string when there is no chapter 1 data. Chapters 2 and 3 below follow the
    /// same pattern.
    /// </summary>
    public string ChapterAName
    {
        get
        {
            var gameDataSet = GameDataSet.Instance;
            if (gameDataSet.GetLevelChapterData(1) != null)
            {
                var ChapterName = gameDataSet.GetLevelChapterData(1).ChapterName;
                var localName = Localization.Instance.Get(ChapterName);
                return localName;
            }
            return string.Empty;
        }
    }

    public string ChapterBName
    {
        get
        {
            var gameDataSet = GameDataSet.Instance;
            if (gameDataSet.GetLevelChapterData(2) != null)
            {
                string ChapterName = gameDataSet.GetLevelChapterData(2).ChapterName;
                var localName = Localization.Instance.Get(ChapterName);
                return localName;
            }
            return string.Empty;
        }
    }

    public string ChapterCName
    {
        get
        {
            var gameDataSet = GameDataSet.Instance;
            if (gameDataSet.GetLevelChapterData(3) != null)
            {
                string ChapterName = gameDataSet.GetLevelChapterData(3).ChapterName;
                var localName = Localization.Instance.Get(ChapterName);
                return localName;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Localizes the LevelName of the Easy endless level data on each read; Normal and Hard below
    /// do the same for their difficulty.
    /// </summary>
    public string EasyEndlessName
    {
        get
        {
            var endlessModle = GameDataSet.Instance.GetEndlessLevelData(EndlessDifficulty.Easy);
            string chapterName = endlessModle.LevelName;
            var localName = Localization.Instance.Get(chapterName);
            return localName;
        }
    }

    public string NormalEndlessName
    {
        get
        {
            var endlessModle = GameDataSet.Instance.GetEndlessLevelData(EndlessDifficulty.Normal);
            string chapterName = endlessModle.LevelName;
            var localName = Localization.Instance.Get(chapterName);
            return localName;
        }
    }

    public string HardEndlessName
    {
        get
        {
            var endlessModle = GameDataSet.Instance.GetEndlessLevelData(EndlessDifficulty.Hard);
            string chapterName = endlessModle.LevelName;
            var localName = Localization.Instance.Get(chapterName);
            return localName;
        }
    }

    /// <summary>
    /// The current tab, set only by the three tab commands and by EnterPanel.
    /// </summary>
    public TableType ItemType
    {
        get
        {
            return this.itemType;
        }
        set
        {
            this.SetProperty(ref this.itemType, value, "ItemType");
        }
    }

    /// <summary>
    /// Registered in Start as the "PokedexPanel" enter handler, so each visit opens on the Item tab
    /// whatever tab was selected before.
    /// </summary>
    private void EnterPanel()
    {
        ItemType = TableType.Item;
    }

    private void ExitPanel()
    {
    }

    #endregion

    /// <summary>
    /// Plays the panel-change sound before asking ScreenManager to leave the current menu.
    /// </summary>
    private void ExitCurrentPanel()
    {
        PlayChangePanelAudio();
        ScreenManager.Instance.ExitCurrentMenu();
    }

    /// <summary>
    /// The three tab handlers differ only in the TableType they set, and each one sets it after the
    /// confirm sound.
    /// </summary>
    private void ChangeToCardTab()
    {
        PlayConfirmMultAudio();
        ItemType = TableType.Card;
    }

    private void ChangeToItemTab()
    {
        PlayConfirmMultAudio();
        ItemType = TableType.Item;
    }

    private void ChangeToEndlessCardTab()
    {
        PlayConfirmMultAudio();
        ItemType = TableType.EndlessCard;
    }

    /// <summary>
    /// The sound is skipped when GetInstance returns no audio manager.
    /// </summary>
    private void PlayChangePanelAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.ChangePanel);
    }

    /// <summary>
    /// Unlike PlayChangePanelAudio, this calls PlayMultipleAudio and passes this object along.
    /// </summary>
    private void PlayConfirmMultAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.Confirm, this);
    }

    private void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
    }
}
