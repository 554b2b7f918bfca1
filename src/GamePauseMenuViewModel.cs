/*
 * Runs the in-game pause menu. Setting EnablePauseMenu moves the level state machine between
 * "PauseState" and "NormalState", and the bound resume, pause and exit commands all go through
 * that property. The Escape key and an application pause share one priority order: an open help
 * panel is handled first, then (for Escape only) an open pause menu, then the topmost open collect
 * view, message box or sub-menu. Only when nothing is open and gameplay is in its normal state
 * does the menu open. Exiting either ends an endless run through the gameplay controller, or
 * records the panels the main menu should reopen and loads the MainMenu scene.
 */
using Gravity.DataBinding;
using Gravity.DOB;
using Gravity.Platform;
using System.Collections.Generic;
using UnityEngine;

public class GamePauseMenuViewModel : BindableMonoBehaviour
{
    private const string BindName = "GamePauseMenuViewModel";
    private const float ExitDelayAudio = 0.3f;

    private bool enablePauseMenu = false;

    /// <summary>
    /// SetProperty returns false when the value is unchanged, so the state machine is told only
    /// about real changes; setting true twice sends "PauseState" once.
    /// </summary>
    public bool EnablePauseMenu
    {
        get { return enablePauseMenu; }
        set
        {
            if (!SetProperty(ref enablePauseMenu, value))
                return;

            if (enablePauseMenu)
            {
                LevelStateMachine.Instance.ChangeState("PauseState");
            }
            else
            {
                LevelStateMachine.Instance.ChangeState("NormalState");
            }
        }
    }

    public ICommand ResumeGame { get; set; }
    public ICommand ExitGame { get; set; }
    public ICommand PauseGame { get; set; }

    void Start()
    {
        ResumeGame = new RelayCommand(ResumeGameCommand);
        ExitGame = new RelayCommand(ExitGameCommand);
        // CheckIsNormalState is given as the second argument here, which is the same check
        // GameExit makes before opening the menu itself.
        PauseGame = new RelayCommand(PauseGameCommand, GamePlayStateController.Instance.CheckIsNormalState);

        BindingManager.Instance.AddSource(this, BindName);
    }
    void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            GameExit();
        }
    }
    /// <summary>
    /// Reacts only when the app is being paused, not when it resumes, so a menu opened here stays
    /// up until the player resumes. If a panel is open, CheckScreenPanelStack closes that panel
    /// instead and the menu is not opened.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
            return;
        if (!GamePlayStateController.Instance.CheckIsNormalState())
            return;

        if (GamePlayStateController.Instance.EnableHelpPanel)
            return;

        if (CheckScreenPanelStack())
            return;

        EnablePauseMenu = pauseStatus;
    }

    /// <summary>
    /// Closes one open layer per call, from the most specific outward: the collect or dummy card
    /// view, then the two endless message boxes, which cancel through their own view models, then
    /// any other message box, then any menu other than the start menu. LevelNodePanel goes back
    /// through its BackCommand. Returns true when something was closed so that callers stop; false
    /// means only the game screen is showing.
    /// </summary>
    bool CheckScreenPanelStack()
    {
        if (NewCollectItemViewModel.Instance.EnableCollectView || NewCollectItemViewModel.Instance.EnableDummyCard)
        {
            NewCollectItemViewModel.Instance.ExitPanelCommand.Execute();
            return true;
        }
        if (MessageBoxManager.Instance.CurrentOpenMSG == "EndlessStepMessageBox")
        {
            InstanceManager.Instance.useStepViewModel.CancelUse();
            return true;
        }
        if (MessageBoxManager.Instance.CurrentOpenMSG == "EndlessChallengeMessageBox")
        {
            InstanceManager.Instance.challengeCount.CancelUse();
            return true;
        }
        if (MessageBoxManager.Instance.MsgboxNameStack.Count > 0)
        {
            MessageBoxManager.Instance.CloseCurrentMessagebox(true);
            return true;
        }

        if (ScreenManager.Instance.GetCurrentMenuName() != ScreenManager.Instance.startState)
        {
            if (ScreenManager.Instance.GetCurrentMenuName() == "LevelNodePanel")
            {
                InstanceManager.Instance.levelNode.BackCommand.Execute();
                return true;
            }

            ScreenManager.Instance.ExitCurrentMenu();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Escape handling, one action per key press: the help panel is toggled off through its Help
    /// command, an open menu is closed, an open layer is closed, and only otherwise is the menu
    /// opened. From plain gameplay, two presses open and then close the menu.
    /// </summary>
    void GameExit()
    {
        if (GamePlayStateController.Instance.EnableHelpPanel)
        {
            GamePlayStateController.Instance.Help.Execute();
            return;
        }

        if (EnablePauseMenu)
        {
            EnablePauseMenu = false;
            return;
        }

        if (CheckScreenPanelStack())
            return;

        if (!GamePlayStateController.Instance.CheckIsNormalState())
        {
            return;
        }

        EnablePauseMenu = true;
    }

    private void ResumeGameCommand()
    {
        PlayConfirmAudio();
        EnablePauseMenu = false;
    }

    private void PauseGameCommand()
    {
        PlayConfirmAudio();
        EnablePauseMenu = true;
    }

    private void ExitGameCommand()
    {
        PlayConfirmAudio();

        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
        {
            // Show Result
            EnablePauseMenu = false;
            GamePlayStateController.Instance.EndGame(false);
        }
        else
        {
            DoExitGame();
        }
    }
    /// <summary>
    /// Stops recording, closes the menu, and builds the ordered list of panels stored on
    /// GlobalManager for the MainMenu scene. Endless levels remember the current endless level ID
    /// and add EndlessForePanel. Daily levels keep only MainMenuPanel. Other levels report a failed
    /// level to analytics and add LevelNodePanel unless the endless chapter is unlocked.
    /// </summary>
    void DoExitGame()
    {
        IServices service = ServiceProviderManager.Instance;

        service.StopRecording();
        EnablePauseMenu = false;

        List<string> panelNames = new List<string>();
        panelNames.Add("MainMenuPanel");

        if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
        {
            GameStateManager.Instance.chacedEndlessLevel = EndlessLevelDataContainer.Instance.currentLevelID;
            panelNames.Add("EndlessForePanel");
        }
        else if(EndlessLevelDataContainer.Instance.levelType == LevelType.DailyLevel)
        {
            
        }
        else
        {
            // Guards the analytics id with 0, and caches the level id only when a level node is selected.
            int levelID = GameStateManager.Instance.SelectedLevelNode != null ? GameStateManager.Instance.SelectedLevelNode.LevelID : 0;
            AnalyticsManager.Instance.FailLevel(levelID.ToString());

            if (GameStateManager.Instance.SelectedLevelNode != null)
                GameStateManager.Instance.lastCachedLevelID = GameStateManager.Instance.SelectedLevelNode.LevelID;
            // When the endless chapter is unlocked, the list stays as just MainMenuPanel.
            if (GameStateManager.Instance.EndlessChapter.UnlockState == LevelUnlockState.Unlock)
            {
            }
            else
            {
                panelNames.Add("LevelNodePanel");
            }
        }
        GlobalManager.Instance.panelNames = panelNames;
        SceneChangeController.Instance.OpenLevel("MainMenu");
    }

    /// <summary>
    /// Uses the pause-ignoring play call because these commands run while the level is paused. The
    /// audio manager is checked first, so the sound is skipped when no instance exists.
    /// </summary>
    private void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlayAudioIgnorePause(AudioName.Confirm);
    }
}
