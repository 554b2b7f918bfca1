/*
 * Turns the Lidgren client's connection status into game-level events (Connected, Reconnected,
 * Disconnected, ConnectionTimeout, ReconnectionFailed) and runs a limited automatic reconnection
 * loop. Update polls netClient.ConnectionStatus each frame, compares it with lastStatus and calls
 * OnConnected or OnDisconnected on a change. Which event OnConnected raises depends on
 * currentState, which Connect, Reconnect, DoReconnection and OnApplicationPause set beforehand.
 * Every connect or reconnect attempt is guarded by a single timer held in timeoutTask that fires
 * after connectTimeout seconds. Update does nothing until NetworkCore raises Initialized and
 * supplies the client.
 */
using System;
using System.Collections;
using System.Reflection;
using Gravity;
using Gravity.DOB;
using Lidgren.Network;
using UnityEngine;

public class ConnectionController : MonoBehaviour
{
	/// <summary>
	/// Disconnected is 0, so a fresh controller starts in the Disconnected state.
	/// </summary>
	public enum NetworkState
	{
		Disconnected = 0,
		Connected,
		Connecting,
		Reconnecting,
	}

	private static readonly Gravity.ILogger logger = new UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);
	/// <summary>
	/// Seconds given to the first connection and to each reconnection attempt before the timeout
	/// handler runs.
	/// </summary>
	public float connectTimeout = 5f;
	/// <summary>
	/// Number of automatic reconnection attempts after a drop; with 3, attempts run at counter 0, 1
	/// and 2, and the timeout at counter 3 raises ReconnectionFailed.
	/// </summary>
	public int connectRetry = 3;

	private SessionController sessionController;
	/// <summary>
	/// The one pending timeout task, or null when none is scheduled.
	/// </summary>
	private IEnumerator timeoutTask;
	private IEnumerator waitNetworkTask;
	/// <summary>
	/// Status seen on the previous frame; Update reacts only when the current status differs from
	/// it.
	/// </summary>
	private NetConnectionStatus lastStatus;
	private NetClient netClient;
	private int counter;
    private bool enableReconnect;
    /// <summary>
    /// Set on the first successful connection; until then OnApplicationPause ignores pause and
    /// resume.
    /// </summary>
    private bool connectedFlag;
	/// <summary>
	/// Set by OnNetworkInitialized; before that netClient is null and Update returns early.
	/// </summary>
	private bool initialized = false;
	private bool disableNetwork;
	private NetworkState currentState;

	public event Action Connected;
	public event Action Disconnected;
	public event Action Reconnected;
	public event Action ConnectionTimeout;
	public event Action ReconnectionFailed;

	private static ConnectionController instance;

	public NetworkState CurrentState
	{
		get { return currentState; }
	}

	public bool RetryConnection
	{
		// True only after Connect has enabled retries and attempts remain; Disconnect turns it off
		// so a deliberate disconnect is not retried.
		get { return enableReconnect && counter < connectRetry; }
	}

	public SessionController SessionController
	{
		get { return sessionController; }
	}

	public bool DisableNetwork
	{
		get { return disableNetwork; }
		set { disableNetwork = value; }
	}

	public static ConnectionController Instance
	{
		get
		{
			// Unity's bool conversion is false for a destroyed object as well as null, so a stale
			// reference triggers a new scene search.
			if (!instance)
			{
				instance = FindObjectOfType(typeof(ConnectionController)) as ConnectionController;
				if (!instance)
				{
					Debug.Log("Can not find ConnectionController instance");
				}
			}
			return instance;
		}
	}

    private void OnDisable()
    {
        // Clearing the cache makes Instance search the scene again on its next use.
        instance = null;
    }

	private void Awake()
	{
		// Requires a SessionController on the same GameObject. The Initialized subscription must
		// be made before NetworkCore.Init runs, or OnNetworkInitialized never fires.
		instance = this;
		sessionController = GetComponent<SessionController>();
		NetworkCore.Instance.Initialized += OnNetworkInitialized;
	}

	private void Update()
	{
		if (!initialized)
		{
			return;
		}

		var status = netClient.ConnectionStatus;
        // Only transitions into Connected or Disconnected are dispatched; intermediate statuses
        // just update lastStatus.
        if (status != lastStatus)
        {
            if (status == NetConnectionStatus.Connected)
            {
                OnConnected();
            }
            else if (status == NetConnectionStatus.Disconnected)
            {
                OnDisconnected();
            }
        }
        lastStatus = netClient.ConnectionStatus;
	}

	private void OnApplicationPause(bool pause)
	{
        if (!connectedFlag)
        {
            return;
        }
		logger.Debug("OnApplicationPause: {0}", pause);
		if (pause)
		{
			// Disconnect does not raise Disconnected itself, so the event is raised here.
			Disconnect();
			if (Disconnected != null)
			{
				Disconnected.Invoke();
			}
		}
		else
		{
			// Connect sets Connecting; the state is overwritten right after so OnConnected raises
			// Reconnected instead of Connected.
			Connect();
			// процедура авторизации будет вызвана после переподключения
			currentState = NetworkState.Reconnecting;
		}
	}

	public bool Connect()
	{
		logger.Info("Connect to server");
		// With no network the method returns false without changing state or starting a timer.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			logger.Debug("Internet is not reachable");
			return false;
		}
		enableReconnect = true;

		// нужно для корректного сравнения с netClient.ConnectionStatus
		lastStatus = NetConnectionStatus.Disconnected;
        currentState = NetworkState.Connecting;

		// The peer is started before connecting because Disconnect shuts it down.
		NetworkCore.Instance.Start();
		NetworkCore.Instance.Connect();
		// If OnConnected does not stop this timer within connectTimeout seconds,
		// OnConnectionTimeout runs.
		StartTimeout(() =>
		{
			OnConnectionTimeout();
		});
		return true;
	}

	public void Disconnect()
	{
		logger.Info("Disconnect from server");
		// Stopping the timer first keeps a timeout event from firing after a deliberate
		// disconnect.
		StopTimeout();

		// нужно для корректного сравнения с netClient.ConnectionStatus
        currentState = NetworkState.Disconnected;

		NetworkCore.Instance.Disconnect();
		NetworkCore.Instance.Shutdown();

        // не включаем авто переподключение, разрыв соед-я был вызван в процессе игры
        enableReconnect = false;
	}

	public void Reconnect()
    {
		if (disableNetwork)
		{
			return;
		}

		Disconnect();
		// иначе подключение не сработает
		if (Disconnected != null)
		{
			Disconnected.Invoke();
		}
		// Blocks the calling thread for 50 ms between shutdown and restart.
		NetUtility.Sleep(50);
		// заново проверяем реальное подключении к тому, же сокету
		var result = Connect();
		// Connect returns false only when the internet is unreachable; the failure is then
		// reported at once with no retries.
		if (!result)
		{
			// нельзя вызвать мгновенно, нужно отдать игре статус переподключения
			if (ReconnectionFailed != null)
			{
				ReconnectionFailed.Invoke();
			}
			return;
		}
		// процедура авторизации будет вызвана после переподключения
		currentState = NetworkState.Reconnecting;
    }

	private void DoReconnection()
	{
		logger.Info("DoReconnection: counter={0}", counter);
		// Unlike Connect, this reuses the running peer and only drops and reopens the connection.
		NetworkCore.Instance.Disconnect();
		NetworkCore.Instance.Connect();

		// нужно для корректного сравнения с netClient.ConnectionStatus
		currentState = NetworkState.Reconnecting;

		// Each attempt gets its own timer, and its expiry moves on to the next attempt.
		StartTimeout(() =>
		{
			OnReconnectionTimeout();
		});
	}

	private void OnConnected()
	{
		logger.Info("OnConnected");
		StopTimeout();

		connectedFlag = true;

		// The state before this call picks the event: Connecting raises Connected, Reconnecting
		// raises Reconnected, and Disconnected (for example after a timeout) raises none.
		if (currentState == NetworkState.Connecting)
		{
			if (Connected != null)
			{
				Connected.Invoke();
			}
		}
		else if (currentState == NetworkState.Reconnecting)
		{
			if (Reconnected != null)
			{
				Reconnected.Invoke();
			}
		}

		currentState = NetworkState.Connected;
	}

	private void OnDisconnected()
	{
		logger.Info("OnDisconnected");
		currentState = NetworkState.Disconnected;

		if (Disconnected != null)
		{
			Disconnected.Invoke();
		}

		// Resetting the counter gives every new drop the full connectRetry budget.
		counter = 0;
		if (RetryConnection)
		{
			DoReconnection();
		}
	}

	private void OnConnectionTimeout()
	{
		logger.Info("OnConnectionTimeout");
		currentState = NetworkState.Disconnected;

		// Какая-то не локализуемая ошибка, игра не может работать но
		// по каким-то непонятным причинам вообще не может установить соединение с сервером
		if (ConnectionTimeout != null)
		{
			ConnectionTimeout.Invoke();
		}
		// The timer has already fired, so only the reference is cleared.
		timeoutTask = null;
	}

	private void OnReconnectionTimeout()
	{
		logger.Info("OnReconnectionTimeout");
		currentState = NetworkState.Disconnected;
		timeoutTask = null;

		// E.g. with connectRetry 3, the third timeout brings counter to 3, RetryConnection becomes
		// false and ReconnectionFailed is raised.
		counter++;
		if (RetryConnection)
		{
			DoReconnection();
		}
		else
		{
			logger.Info("Retry connection ended.");

			// нельзя вызвать мгновенно, нужно отдать игре статус переподключения
			if (ReconnectionFailed != null)
			{
				ReconnectionFailed.Invoke();
			}
		}
	}
	// проверяем состояние сети
	private void OnNetworkInitialized()
	{
		netClient = NetworkCore.Instance.Client;
		// нужно для корректного сравнения с netClient.ConnectionStatus
		lastStatus = NetConnectionStatus.Disconnected;
		initialized = true;
	}

	private void StartTimeout(Action action)
	{
		// A running timer is logged and stopped before its reference is replaced.
		if (timeoutTask != null)
		{
			logger.Error("Task is already started");
			TimeService.Instance.StopTask(timeoutTask);
		}
		// Scheduled through TimeService to run once after connectTimeout seconds.
		timeoutTask = TimeService.Instance.CreateScheduledAction(action, TimeSpan.FromSeconds(connectTimeout));
		TimeService.Instance.StartTask(timeoutTask);
	}

	private void StopTimeout()
	{
		// Does nothing when no timer is pending.
		if (timeoutTask != null)
		{
			TimeService.Instance.StopTask(timeoutTask);
			timeoutTask = null;
		}
	}

	/// <summary>
	/// Coroutine that yields one frame at a time until the peer is running, then connects and
	/// starts the connection timer.
	/// </summary>
	private IEnumerator WaitNetworkInitialized()
	{
		logger.Info("WaitNetworkInitialized Started");
		while (netClient.Status == NetPeerStatus.NotRunning)
		{
			logger.Info("WaitNetworkInitialized Waiting...");
			yield return null;
		}
		NetworkCore.Instance.Connect();

		// Какая-то не локализуемая ошибка, игра не может работать но
		// по каким-то непонятным причинам вообще не может установить соединение с сервером
		StartTimeout(() =>
		{
			OnConnectionTimeout();
		});
		waitNetworkTask = null;
		logger.Info("WaitNetworkInitialized Ended");
	}
}
