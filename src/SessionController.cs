/*
 * Tracks this client's login session as a small state machine driven by connection events and
 * server replies. Events from the ConnectionController on the same GameObject move it between
 * Invalid and Logout. Login and Logout send a request through ClientNetworkService and enter a
 * transitional state guarded by a timeout. Reply events then settle the state and raise LoggedIn
 * or LoggedOut. A reconnect repeats the login if a login succeeded with no successful logout
 * since.
 */
using System;
using System.Collections;
using System.Reflection;
using Gravity;
using Gravity.DOB;
using UnityEngine;

public class SessionController : MonoBehaviour
{
    private readonly static Gravity.ILogger logger = new UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Invalid means no connection. LoggingIn and LoggingOut last from a request until its reply or
    /// its timeout.
    /// </summary>
    public enum SessionState
    {
        Invalid,

        Logout,

        Login,

        LoggingIn,

        LoggingOut,
    }

    private ConnectionController connectionController;

    private SessionState currentState = SessionState.Invalid;

    private IEnumerator timeoutTask;

    /// <summary>
    /// Seconds to wait for a reply; the default 10 becomes TimeSpan.FromSeconds(10) in
    /// StartTimeout.
    /// </summary>
    public float timeout = 10f;

    /// <summary>
    /// Set by a successful login reply and cleared by a successful logout reply; a disconnect
    /// leaves it unchanged, so OnReconnected can read it to decide whether to log in again.
    /// </summary>
    private bool hasLoggedIn = false;

    public event Action LoggedIn;

    public event Action LoggedOut;

    public SessionState CurrentState
    {
        get
        {
            return currentState;
        }
    }

    void Awake()
    {
        // Requires a ConnectionController on the same GameObject; every handler subscribed here is
        // removed again in OnDestroy.
        connectionController = GetComponent<ConnectionController>();
        connectionController.Connected += OnConnected;
        connectionController.Disconnected += OnDisconnected;
        connectionController.Reconnected += OnReconnected;

        ClientNetworkService.Instance.ReplyLoginEvent += OnReplyLoginEvent;
        ClientNetworkService.Instance.ReplyLogoutEvent += OnReplyLogoutEvent;
    }

    void OnDestroy()
    {
        connectionController.Connected -= OnConnected;
        connectionController.Disconnected -= OnDisconnected;
        connectionController.Reconnected -= OnReconnected;

        ClientNetworkService.Instance.ReplyLoginEvent -= OnReplyLoginEvent;
        ClientNetworkService.Instance.ReplyLogoutEvent -= OnReplyLogoutEvent;
    }

    public void Login()
    {
        // Invalid means not connected, so no request could be sent.
        if (currentState == SessionState.Invalid)
        {
            logger.Warn("Login failed. invalid state {0}", currentState);
            return;
        }

        if ((currentState == SessionState.Login)
            || (currentState == SessionState.LoggingIn))
        {
            logger.Warn("Already login");
            return;
        } 

        DoLogin();
    }

    public void Logout()
    {
        if (currentState == SessionState.Invalid)
        {
            logger.Warn("Logout failed. invalid state {0}", currentState);
            return;
        }

        if ((currentState == SessionState.Logout)
            || (currentState == SessionState.LoggingOut))
        {
            logger.Warn("Already logout");
            return;
        }

        DoLogout();
    }

    // internal
    private void DoLogin()
    {
        logger.Info("DoLogin");

        // [NOTE] Use UDID
        string account = SystemInfo.deviceUniqueIdentifier;
        // The device identifier serves as both account and password, so each device maps to one
        // account.
        string password = account;
        // The state changes before the request is sent, so a repeated Login call is refused while
        // the reply is pending.
        currentState = SessionState.LoggingIn;
        ClientNetworkService.Instance.ServerService.Login(account, password);
        StartTimeout(() => { OnLoginTimeout(); });
    }

    private void DoLogout()
    {
        logger.Info("DoLogout");

        currentState = SessionState.LoggingOut;
        ClientNetworkService.Instance.ServerService.Logout();
        StartTimeout(() => { OnLogoutTimeout(); });
    }

    private void OnLoginTimeout()
    {
        logger.Info("OnLoginTimeout");

        // No reply within the timeout counts as a failed login, returning to the state that held
        // before the request.
        currentState = SessionState.Logout;
        timeoutTask = null;
    }

    private void OnLogoutTimeout()
    {
        logger.Info("OnLogoutTimeout");

        // Likewise, an unanswered logout leaves the session logged in.
        currentState = SessionState.Login;
        timeoutTask = null;
    }

    private void OnDisconnected()
    {
        logger.Info("OnDisconnected");
        StopTimeout();
        currentState = SessionState.Invalid;

        if (LoggedOut != null)
        {
            LoggedOut();
        }
    }

    private void OnConnected()
    {
        logger.Info("OnConnected");
        currentState = SessionState.Logout;
    }

    private void OnReconnected()
    {
        logger.Info("OnReconnected");

        // Example: after a successful login and a dropped connection, hasLoggedIn is still true,
        // so the session logs in again without anyone calling Login.
        if (hasLoggedIn)
        {
            logger.Info("Re-login");
            DoLogin();
        }
        else
        {
            currentState = SessionState.Logout;
        }
    }

    private void OnReplyLoginEvent(LoginResult result)
    {
        logger.Info("OnLogin: {0}", result);

        if (result == LoginResult.Success)
        {
            currentState = SessionState.Login;
            hasLoggedIn = true;

            if (LoggedIn != null)
            {
                LoggedIn();
            }
        }
        else
        {
            currentState = SessionState.Logout;
        }

        // This runs after success and failure alike, so the timeout task is stopped and
        // timeoutTask is cleared for the next request.
        StopTimeout();
    }

    private void OnReplyLogoutEvent(LoginResult result)
    {
        logger.Info("OnLogout: {0}", result);

        if (result == LoginResult.Success)
        {
            currentState = SessionState.Logout;
            hasLoggedIn = false;

            if (LoggedOut != null)
            {
                LoggedOut();
            }
        }
        else
        {
            currentState = SessionState.Login;
        }

        StopTimeout();
    }

    private void StartTimeout(Action action)
    {
        logger.Info("StartTimeout");

        if (timeoutTask != null)
        {
            logger.Error("Task is already started");
        }

        timeoutTask = TimeService.Instance.CreateScheduledAction(action, TimeSpan.FromSeconds(timeout));
        TimeService.Instance.StartTask(timeoutTask);
    }

    private void StopTimeout()
    {
        logger.Info("StopTimeout");

        if (timeoutTask != null)
        {
            TimeService.Instance.StopTask(timeoutTask);
            timeoutTask = null;
        }
    }
}
