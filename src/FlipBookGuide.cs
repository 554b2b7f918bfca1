/*
 * Shows a page-flip hint after the guide has waited for duration. Update runs a timer and, when it
 * ends, checks once whether the player is at the target level, chapter and page, and reveals
 * content if so. ResetWaitDuration restarts the wait and hides the hint, and it runs on every
 * enable. A static instance lets other code reach the guide.
 */
using Gravity;
using UnityEngine;

public class FlipBookGuide : MonoBehaviour
{
    
    private Timer timer;
    private bool isFlip;
    public Animator animator;
    public GameObject content;

    public float duration;

    private static FlipBookGuide instance;

    public int targetLevelID = 13;

    public int targetChapterID = 1;

    public int targetPageID = 1;

    /// <summary>
    /// Falls back to a scene search when the field is empty, as it is after OnDisable clears it.
    /// </summary>
    public static FlipBookGuide Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof (FlipBookGuide)) as FlipBookGuide;
                if (!instance)
                    Debug.Log("Can not find FlipBookGuide instance");
            }
            return instance;
        }
    }

	// Use this for initialization
	void Awake () {
        FlipBookGuide.instance = this;

        this.content.SetActive(false);
        this.timer = new Timer(this.duration, false);
        this.isFlip = false;
	}

    void OnEnable()
    {
        this.ResetWaitDuration();
    }

    void OnDisable()
    {
        FlipBookGuide.instance = null;
        this.content.SetActive(false);
        this.isFlip = false;
    }

	// Update is called once per frame
	void Update () {
	    // isFlip makes the check run only once per wait. Only ResetWaitDuration and OnDisable
	    // clear it.
	    if (this.isFlip)
	    {
            return;
	    }

        this.timer.Update();
        //trigger ani
        if (this.timer.IsEnd && !this.content.activeInHierarchy)
        {
            this.CheckTriggerCondition();
            this.isFlip = true;
        }
	}

    public void ResetWaitDuration()
    {
        this.timer.Reset();
        this.content.SetActive(false);
        this.isFlip = false;
    }

    /// <summary>
    /// With targetLevelID 13, level 12 must be unlocked and have at least one star. The highest
    /// unlocked level must be exactly 13, and the selected page and chapter must match. Otherwise
    /// the hint stays hidden.
    /// </summary>
    private void CheckTriggerCondition()
    {
        var gameStateManager = GameStateManager.Instance;

        var preLevelInfo = GameStateManager.Instance.LevelNodeDic[this.targetLevelID - 1];

        if ((int) preLevelInfo.NestLevelStateMsg.UnlockState < 1)
        {
            return;
        }

        if ((int) preLevelInfo.NestLevelStateMsg.BestStarLevel == 0)
        {
            return;
        }

        var levelInfo = gameStateManager.LevelNodeDic[this.targetLevelID];

        if (gameStateManager.StateMsg.UnlockedLevels != this.targetLevelID ||
            gameStateManager.SelectedPageItem.PageID != this.targetPageID ||
            gameStateManager.BookChapter.ChapterID != this.targetChapterID)
        {
            return;
        }

        this.content.SetActive(true);
    }
}
