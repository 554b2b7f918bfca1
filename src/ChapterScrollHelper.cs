/*
 * Picks which chapter screen the snap scroller opens on, once per init, from the level or endless
 * level cached in GameStateManager. The choice waits delayTime seconds only while the endless
 * chapter is unlocked; otherwise it runs on the first Update. While that chapter is unlocked,
 * enabling this object turns the shared event system off and disabling it turns it back on. A
 * successful unlock reply clears init and the delay, so the next Update picks again and the next
 * enable jumps to screen 0.
 */
using UnityEngine.UI.Extensions;
using Gravity.DOB;
using UnityEngine;

public class ChapterScrollHelper : MonoBehaviour
{
    public ScrollSnapBase scrollSnap;

    bool init = false;

    public float delayTime = 2;
    float time = 0;
    bool unlockEvent = false;

    void OnEnable()
    {
        if(GameStateManager.Instance.EndlessChapter.UnlockState == LevelUnlockState.Unlock)
        {
            // The event system stays off until OnDisable turns it on again, which needs the
            // endless chapter to still be unlocked then.
            InstanceManager.Instance.eventSystem.SetActive(false);
            if(unlockEvent)
            {
                scrollSnap.GoToScreen(0);
                unlockEvent = false;
                InstanceManager.Instance.chapterViewModel.UpdateData(0);
            }
        }
    }

    void OnDisable()
    {
        if(GameStateManager.Instance.EndlessChapter.UnlockState == LevelUnlockState.Unlock)
        {
            InstanceManager.Instance.eventSystem.SetActive(true);
        }
    }

    void Start()
    {
        ClientService.Instance.ReplyUnlockLevelPageEvent += Instance_ReplyUnlockLevelPageEvent;

        time = delayTime;
    }

    void Instance_ReplyUnlockLevelPageEvent (LevelResult result)
    {
        if(result == LevelResult.Success && GameStateManager.Instance.EndlessChapter.UnlockState == LevelUnlockState.Unlock)
        {
            // Clearing init with a zero delay makes the next Update rerun the choice at once.
            init = false;
            delayTime = 0;
            unlockEvent = true;
        }
    }

    void OnDestroy()
    {
        ClientService.Instance.ReplyUnlockLevelPageEvent -= Instance_ReplyUnlockLevelPageEvent;
    }
    void Update()
    {
        if(init)
        {
            return;
        }
        delayTime -= Time.deltaTime;
        // Example: with delayTime 2 and the endless chapter unlocked, about two seconds of frames
        // return here before the choice runs.
        if(delayTime > 0 && GameStateManager.Instance.EndlessChapter.UnlockState == LevelUnlockState.Unlock)
        {
            return;
        }

        init = true;
        int tempID = GameStateManager.Instance.lastCachedLevelID;
        string endlessID = GameStateManager.Instance.chacedEndlessLevel;
        // The cached IDs are cleared right after reading, so each one steers the choice only once.
        GameStateManager.Instance.lastCachedLevelID = -1;
        GameStateManager.Instance.chacedEndlessLevel = null;

        if(GameStateManager.Instance.EndlessChapter.UnlockState == LevelUnlockState.Unlock)
        {
            scrollSnap.StartingScreen = 0;
            InstanceManager.Instance.chapterViewModel.UpdateData(scrollSnap.StartingScreen);
            return;
        }

        if(!string.IsNullOrEmpty(endlessID))
        {
            EndlessLevelData endlessData = GameDataSet.Instance.GetEndlessLevelData(endlessID);
            scrollSnap.StartingScreen = 0;
            InstanceManager.Instance.chapterViewModel.UpdateData(scrollSnap.StartingScreen);
            return;
        }
        else if(tempID <= 0)
        {
            scrollSnap.StartingScreen = 1;
            InstanceManager.Instance.chapterViewModel.UpdateData(scrollSnap.StartingScreen);
            return;
        }
        
        LevelData cachedLevelData = GameDataSet.Instance.GetLeveData(tempID);

        LevelChapterModel chapterModel = GameStateManager.Instance.LevelChapterDic[cachedLevelData.ChapterID];
        // The cached level's chapter ID becomes the screen index, never below 0; the dictionary
        // indexer throws if that chapter ID is missing.
        scrollSnap.StartingScreen = System.Math.Max(cachedLevelData.ChapterID, 0);
        InstanceManager.Instance.chapterViewModel.UpdateData(scrollSnap.StartingScreen);


    }
}
