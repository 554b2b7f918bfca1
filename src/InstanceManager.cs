/*
 * A scene-wide registry of references set in the inspector, so other scripts can reach them
 * through Instance. The getter returns the cached object and, while it is null, searches the scene
 * with FindObjectOfType. Awake overwrites the cache with this object, and OnDestroy clears it so a
 * destroyed object is not returned.
 */
using UnityEngine;

public class InstanceManager : MonoBehaviour
{
    [Header("EventSystem")]
    public GameObject eventSystem;

    [Header("Instance")]
    public MainMenuViewModel mainMenu;
    public LevelNodeViewModel levelNode;
    public EndlessLevelViewModel endlessViewModel;
    public CustomizationController customizationController;
    public ItemInfoViewModel itemInfo;
    public ToastViewModel toast;
    public SelectedPageViewModel selectedPage;
    public ChapterViewModel chapterViewModel;
    public VerticalScrollInitPosition levelNodeScrollPosition;
    public PageRewardPreviewViewModel rewardPreview;
    public FlipBookGuide flipBookGuide;
    public UseStepItemViewModel useStepViewModel;
    public InGameChallengeCountViewModel challengeCount;
    public PetViewModel petViewmodel;

    [Header("Card Story")]
    public CardStoryViewModel cardStory;
    public StoryItemScrollController storyScrollController;
    public HorizontalItemScrollController avaterScrollController;

    public GameObject[] levelNodePanels;
    public GameObject[] endlessNodePanels;


    internal bool lockUnlockSlotAction;

    private static InstanceManager instance;

    public static InstanceManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<InstanceManager>();
            }

            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }
}
