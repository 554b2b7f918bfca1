/*
 * Runs the login step of loading. It connects to the game server, checks the version, logs in or
 * creates an account from the device identifier, and falls back to offline play on any failure or
 * timeout. Control moves through network reply events subscribed in Start, and each reply advances
 * CurrentState, which also drives progress. A ten-second timeout starts on connection and is
 * cancelled by a successful login or by going offline. The task completes when the tutorial-state
 * reply arrives or when offline mode starts, and both paths send the scene loader to MainMenu.
 */
using System.Collections;
using System.Collections.Generic;
using Gravity.DataBinding;
using Gravity.DOB;
using System.Reflection;
using System;
using UnityEngine.UI;
using Gravity;
using UnityEngine;
using AssetBundles;
using Gravity.Audio;
using Gravity.Platform;

public class GameLogin : BindableMonoBehaviour, ITask
{
    public List<string> serverList;

    public GameObject store;
    public SceneLoadingTask loadingTask;

    private IEnumerator timeoutTask;

    private int serverIndex;
    private bool enableServerList;

    public int clientVersion = 1;
    public string defaultServer = "10.0.0.22";
    public int serverPort = 14222;
    public float chooseServerTime = 2f;
    private const float NetworkTimeout = 10f;

    public string messageBoxName = "MessageBoxYesNoPanel";

    /// <summary>
    /// Logger tagged with the declaring type, found by reflection.
    /// </summary>
    private static readonly Gravity.ILogger logger = new UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);

    enum State
    {
        ChooseServer,
        ConnectToServer,
        CheckVersion,
        TryLogin,
        CreateAccount,
        EnterGame,
    }

    private State currentState;
    /// <summary>
    /// Matches the number of State members, so progress stays below 1 until a handler sets it.
    /// </summary>
    const int StateCount = 6;
    State CurrentState
    {
        get { return currentState; }
        set
        {
            currentState = value;
            // Progress is the state index over six: CheckVersion (2) gives about 0.33 and
            // EnterGame (5) about 0.83.
            progress = (int)currentState / (float)StateCount;
        }
    }

    public int ServerIndex
    {
        get { return serverIndex; }
        set
        {
            SetProperty(ref serverIndex, value, "ServerIndex");
            // The chosen index is also saved to player preferences under the DOB.ServerIndex key.
            PlayerPrefs.SetInt("DOB.ServerIndex", serverIndex);
        }
    }

    public List<string> ServerList
    {
        get { return serverList; }
        set
        {
            SetProperty(ref serverList, value, "ServerList");
        }
    }

    public bool EnableServerList
    {
        get { return enableServerList; }
        set
        {
            SetProperty(ref enableServerList, value, "EnableServerList");
        }
    }

    void Start()
    {
        // OnDestroy removes these subscriptions; the handlers below carry the login flow forward.
        ClientNetworkService.Instance.ReplyLoginEvent += Instance_ReplyLoginEvent;
        ClientNetworkService.Instance.ReplyCreateAccountEvent += Instance_ReplyCreateAccountEvent;
        ClientNetworkService.Instance.ReplyGetServerVersionEvent += Instance_ReplyGetServerVersionEvent;
        ClientService.Instance.ReplyGetLastLevelIDEvent += Instance_ReplyGetLastLevelIDEvent;
        ClientService.Instance.ReplyGetTriggerTutorialStateEvent += Instance_ReplyGetTriggerTutorialStateEvent;

        ConnectionController.Instance.ConnectionTimeout += OnConnectionTimeout;
        ConnectionController.Instance.Connected += OnConnected;

        var bindingManager = BindingManager.Instance;
        // Registers this object with the binding manager under the name GameLogin; OnDestroy
        // removes it.
        bindingManager.AddSource(this, "GameLogin");

        EnableServerList = false;
    }

    private void Instance_ReplyGetLastLevelIDEvent(int levelID)
    {
        // Uses the selected character's data to pick the avatar shown for the last level, and
        // caches the level id on the game state manager.
        var characterName = PlayerCharacter.Instance.PlayerMsg.SelectedCharacter;
        var item = GameDataSet.Instance.GetCharacterItemData(characterName);

        SplashCartoonController.Instance.ChangeAvatar(levelID, item.AssetName);
        GameStateManager.Instance.lastCachedLevelID = levelID;
    }

    private void Instance_ReplyGetTriggerTutorialStateEvent(uint state)
    {
        // This reply ends the online path: the loader is pointed at MainMenu and the task reports
        // complete.
        loadingTask.sceneName = "MainMenu";
        done = true;
        progress = 1f;
    }

    void OnDestroy()
    {
        var bindingManager = BindingManager.Instance;
        if (bindingManager != null)
        {
            bindingManager.RemoveSource(this);
        }

        ClientNetworkService.Instance.ReplyLoginEvent -= Instance_ReplyLoginEvent;
        ClientNetworkService.Instance.ReplyCreateAccountEvent -= Instance_ReplyCreateAccountEvent;
        ClientNetworkService.Instance.ReplyGetServerVersionEvent -= Instance_ReplyGetServerVersionEvent;
        ClientService.Instance.ReplyGetTriggerTutorialStateEvent -= Instance_ReplyGetTriggerTutorialStateEvent;
        ClientService.Instance.ReplyGetLastLevelIDEvent -= Instance_ReplyGetLastLevelIDEvent;

        // The connection controller may already be gone during teardown, so it is checked before
        // unsubscribing.
        if (ConnectionController.Instance != null)
        {
            ConnectionController.Instance.ConnectionTimeout -= OnConnectionTimeout;
            ConnectionController.Instance.Connected -= OnConnected;
        }
    }

    // Offline Mode
    void ChangeToOffline()
    {
        // Going offline stops the login timeout, starts the local server, disables and drops the
        // network, and completes the task toward MainMenu; every failure path ends here.
        CurrentState = State.EnterGame;
        StopTimeout();

        LocalServerService.Instance.BeginGame();
        ConnectionController.Instance.DisableNetwork = true;
        ConnectionController.Instance.Disconnect();
        loadingTask.sceneName = "MainMenu";
        done = true;
        progress = 1f;
    }

    void OnNetworkTimeout()
    {
        logger.Info("Network Timeout");
        ChangeToOffline();
    }

    void OnConnectionTimeout()
    {
        logger.Info("Connection Timeout");
        ChangeToOffline();
    }

    void OnConnected()
    {
        CurrentState = State.CheckVersion;
        // The version reply continues the flow in Instance_ReplyGetServerVersionEvent.
        ClientNetworkService.Instance.ServerService.GetServerVersion();

        // The server gets NetworkTimeout seconds to finish the version and login steps; a
        // successful login or a switch to offline play stops the timer.
        StartTimeout(() =>
        {
            OnNetworkTimeout();
        });
    }

    void Instance_ReplyLoginEvent(LoginResult result)
    {
        // An unknown username means this device has no account yet, so one is created with the
        // device unique identifier as its id.
        if (result == LoginResult.InvalidUsername)
        {
            var uid = SystemInfo.deviceUniqueIdentifier;

            Debug.LogFormat("Create new account {0}", uid);

            CurrentState = State.CreateAccount;
            ClientNetworkService.Instance.ServerService.CreateAccount(uid);
        }
        else if (result != LoginResult.Success)
        {
            Debug.LogFormat("Login failed {0}", result);

            ChangeToOffline();
        }
        else
        {
            // On success the platform info reports the channel, with iOS for iPhone builds and
            // Android for every other runtime platform.
            var platformInfo = new PlatformInfo();
            platformInfo.channelID = SystemUtility.Instance.GetChannelID();
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                platformInfo.devicePlatform = DevicePlatform.iOS;
            }
            else
            {
                platformInfo.devicePlatform = DevicePlatform.Android;
            }
            ClientNetworkService.Instance.ServerService.SetPlatformInfo(platformInfo);

            CurrentState = State.EnterGame;
            // Login is finished, so the timeout is cancelled; completion still waits for the
            // tutorial-state reply.
            StopTimeout();
        }
    }

    void Instance_ReplyCreateAccountEvent(AccountResult result, string uid)
    {
        if (result != AccountResult.Valid)
        {
            Debug.LogFormat("Create account failed {0}", result);

            ChangeToOffline();
        }
        else
        {
            // A newly created account goes back to the login step through the session controller.
            CurrentState = State.TryLogin;
            ConnectionController.Instance.SessionController.Login();
        }
    }

    void Instance_ReplyGetServerVersionEvent(int serverVersion)
    {
        // Any mismatch between the client and server versions offers a choice: quit, or continue
        // in offline mode.
        if (clientVersion != serverVersion)
        {
            var args = new MessageBoxManager.MessageBoxArgs();
            args.titleText = "版本更新提示";
            args.messageText = "请更新游戏到最新版本";
            args.noText = "退出游戏";
            args.yesText = "离线模式";
            args.resultCallback = OnMessageBox;
            MessageBoxManager.Instance.Open(messageBoxName, args);
        }
        else
        {
            CurrentState = State.TryLogin;
            ConnectionController.Instance.SessionController.Login();
        }
    }

    void OnMessageBox(MessageBoxResult result)
    {
        // No quits; any other result, including Yes, switches to offline play before the box
        // closes.
        if (result == MessageBoxResult.No)
        {
            Application.Quit();
        }
        else
        {
            ChangeToOffline();
        }

        MessageBoxManager.Instance.Close(messageBoxName, true);
    }


    #region ITask implementation

    float progress;

    public float Progress
    {
        get { return progress; }
    }

    bool done;

    public bool IsDone
    {
        get { return done; }
    }

    public void StartTask()
    {
        // show logo.
        store.SetActive(true);

        // Login runs as a coroutine so the setup requests below can be spread over frames.
        StartCoroutine(Login());
    }

    #endregion


    IEnumerator Login()
    {
        CurrentState = State.ConnectToServer;

        var serverHost = defaultServer;

        NetworkCore.Instance.Init(serverHost, serverPort);

        // force game object flow.
        yield return null;

        var globalManager = GlobalManager.Instance;

        yield return null;

        var server = ClientService.Instance.ServerService;

        // Inventory, player and state data are requested one per frame, each separated by a yield.
        server.GetInventoryData();

        yield return null;

        server.GetPlayerData();

        yield return null;

        server.GetStateData();

        yield return null;

        // try to connect.
        var result = ConnectionController.Instance.Connect();
        // A failed connect attempt switches to offline mode; the last level id request below is
        // sent either way.
        if (!result)
        {
            ChangeToOffline();
        }

        server.GetLastLevelID();

        yield break;
    }

    private void StartTimeout(Action action)
    {
        logger.Info("StartTimeout");
        // A running timer is logged and stopped before its reference is replaced.
        if (timeoutTask != null)
        {
            logger.Error("Task is already started");
            TimeService.Instance.StopTask(timeoutTask);
        }
        // Schedules the action NetworkTimeout seconds (10) ahead through the time service.
        timeoutTask = TimeService.Instance.CreateScheduledAction(action, TimeSpan.FromSeconds(NetworkTimeout));
        TimeService.Instance.StartTask(timeoutTask);
    }

    private void StopTimeout()
    {
        logger.Info("StopTimeout");
        // Clearing the reference makes a second call do nothing and keeps StartTimeout from
        // logging an error.
        if (timeoutTask != null)
        {
            TimeService.Instance.StopTask(timeoutTask);
            timeoutTask = null;
        }
    }
}
