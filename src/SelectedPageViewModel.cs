/*
 * Shows a page selection popup. Show fills PageItemList with the pages of a level chapter or an
 * endless chapter and opens "SelectPageMessageBox". CloseCommand closes the popup with a confirm
 * sound, and Introduction closes it and hands off to the chapter view model.
 */
using UnityEngine;
using Gravity.DataBinding;

public class SelectedPageViewModel : BindableMonoBehaviour
{
    #region field

    private const string BindName = "SelectedPageViewModel";

    /// <summary>
    /// Holds both level pages and endless levels through ICatalogItem. It is created in Start, so
    /// calling Show before Start would fail.
    /// </summary>
    private ObservableList<ICatalogItem> pageItemList;

    #endregion

    #region property

    /// <summary>
    /// There is no setter because the list object is never replaced. Views follow its add and clear
    /// notifications instead.
    /// </summary>
    public ObservableList<ICatalogItem> PageItemList
    {
        get { return pageItemList; }
    }

    public string FirstPageName
    {
        get
        {
            string name = Localization.Instance.Get(991);
            return name;
        }
    }

    #endregion

    #region command property

    public ICommand CloseCommand { get; private set; }
    public ICommand Introduction { get; private set; }

    #endregion

    #region private method

    // Use this for initialization
    void Start()
    {
        pageItemList = new ObservableList<ICatalogItem>();

        CloseCommand = new RelayCommand(CloseSelectedPagePanel);
        Introduction = new RelayCommand(IntroductionCommand);

        BindUtility.AddSource(this, BindName);
    }

    void OnDestroy()
    {
        BindUtility.RemoveSource(this);
    }
    
    private void CloseSelectedPagePanel()
    {

        PlayConfirmAudio();
        MessageBoxManager.Instance.Close("SelectPageMessageBox");
    }

    #endregion

    #region external call

    /// <summary>
    /// Clearing first drops the previous chapter's pages. A null chapter leaves both the list and
    /// the box untouched.
    /// </summary>
    public void Show(LevelChapterModel chapterItem)
    {
        if (chapterItem == null) return;

        pageItemList.Clear();

        foreach (LevelPageModel item in chapterItem.LevelPageItems)
        {
            pageItemList.Add(item);
        }

        MessageBoxManager.Instance.Open("SelectPageMessageBox");
    }

    /// <summary>
    /// Same flow as the level overload, filled from the endless chapter's model list.
    /// </summary>
    public void Show(EndlessChapterModel chapterItem)
    {
        if (chapterItem == null) return;

        pageItemList.Clear();

        foreach (EndlessLevelModel item in chapterItem.EndlessModelList)
        {
            pageItemList.Add(item);
        }

        MessageBoxManager.Instance.Open("SelectPageMessageBox");
    }

    #endregion

    /// <summary>
    /// Skipped silently when the audio manager is missing or destroyed.
    /// </summary>
    private void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }

    #region command

    /// <summary>
    /// 介紹
    /// </summary>
    private void IntroductionCommand() {

        // The popup is closed before handing off, so it is not left open over the introduction.
        MessageBoxManager.Instance.Close("SelectPageMessageBox");

        var vm = InstanceManager.Instance.chapterViewModel;
        vm.EnterIntroductionWithoutEnterLevelNode();

    }

    #endregion
}
