/*
 * Debug window for testing the connection by hand. On Start it initializes NetworkCore with the
 * inspector host and port, plugs a server proxy into the client service and registers its message
 * handlers; every frame it drains incoming messages. The window shows connection and session state
 * and has buttons that call ConnectionController, SessionController and the text log. Both
 * controllers must sit on the same GameObject.
 */
using Gravity;
using Gravity.DOB;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// для ручной проверки подключения
/// </summary>
public class NetworkDebug : MonoBehaviour 
{
	public string serverHost;
	public int serverPort;
	public Rect windowRect = new Rect(10f, 10f, 500, 500);
	public int windowID;

	private ConnectionController connectionController;
	private SessionController sessionController;

	private void Awake()
	{
		connectionController = GetComponent<ConnectionController>();
		sessionController = GetComponent<SessionController>();
	}

	private void Start()
	{
		// Start runs after every Awake, so ConnectionController has already subscribed to
		// Initialized; serverHost must be an IP literal.
		NetworkCore.Instance.Init(serverHost, serverPort);
		// адаптер асинхронного клиента к синхронному интерфейсу
		var localService = ClientNetworkService.Instance;
		var remoteService = new ServerNetworkServiceProxy(NetworkCore.Instance.Client);
		// Remote calls from the client service go out through the NetworkCore client.
		localService.ServerService = remoteService;
		// привязка обработчиков сообщений клиента
		NetworkCore.Instance.Handlers.AddHandlers(localService.handlers);
	}

	private void OnGUI()
	{
		GUILayout.Window(windowID, windowRect, DebugWindow, "Network Debug");
	}

	private void Update()
	{
		// Incoming messages are drained and dispatched here, once per frame.
		NetworkCore.Instance.GetMessage();
	}

	private void DebugWindow(int id)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("Network State");
		GUILayout.Label(connectionController.CurrentState.ToString());
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Session State");
		GUILayout.Label(sessionController.CurrentState.ToString());
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("LocalServerService Mode");
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();

		// A button returns true only on the frame it is clicked.
		if (GUILayout.Button("Connect"))
		{
			connectionController.Connect();
		}

		if (GUILayout.Button("Disconnect"))
		{
			connectionController.Disconnect();
		}

		if (GUILayout.Button("Reconnect"))
		{
			connectionController.Reconnect();
		}

        if (GUILayout.Button("Login"))
        {
			sessionController.Login();
        }

        if (GUILayout.Button("Logout"))
        {
			sessionController.Logout();
        }

        if (GUILayout.Button("Clear Log"))
        {
			TextLogger.Instance.Clear();
        }
		GUILayout.EndHorizontal();
		// Without a rectangle the whole window is draggable; called last so the buttons receive
		// their clicks first.
		GUI.DragWindow();
	}
}
