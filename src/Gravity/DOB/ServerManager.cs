/*
 * Persistent scene object that chooses and drives the server backend. Awake subscribes to
 * NetworkCore's Initialized event, and when it fires Init creates a RemoteServer or LocalServer
 * from the serialized serverMode and initializes it. After that, Unity's Update and
 * OnApplicationQuit calls are forwarded to the backend; both do nothing while no backend exists
 * yet.
 */
using UnityEngine;

namespace Gravity.DOB
{
    public class ServerManager : MonoBehaviour
    {
        [SerializeField]
        private ServerMode serverMode;

        private IServer serverInstance;

        private static ServerManager instance;

        public ServerMode Mode
        {
            get
            {
                return serverMode;
            }
        }

        public IServer ServerInstance
        {
            get
            {
                return serverInstance;
            }

            set
            {
                serverInstance = value;
            }
        }

        public static ServerManager Instance
        {
            get
            {
                // Finds the scene's ServerManager on first access and caches it; if none exists it
                // logs a message and returns null.
                if (!instance)
                {
                    instance = FindObjectOfType(typeof(ServerManager)) as ServerManager;
                    if (!instance)
                    {
                        Debug.Log("Can not find ServerManager instance");
                    }
                }

                return instance;
            }
        }

        void OnDisable()
        {
            // Clearing the cache makes the next Instance access search the scene again instead of
            // returning a disabled object.
            instance = null;
        }

        void Awake()
        {
            NetworkCore.Instance.Initialized += OnNetworkInitialized;
            // Keeps the manager, and with it the per-frame backend polling, alive across scene
            // loads.
            DontDestroyOnLoad(transform.gameObject);
        }

        void OnNetworkInitialized()
        {
            Init();
        }

        void Init()
        {
            if (serverMode == ServerMode.RemoteServer)
            {
                serverInstance = new RemoteServer();
            }
            else if (serverMode == ServerMode.LocalServer)
            {
                serverInstance = new LocalServer();
            }
            else
            {
                Debug.LogError("Unknown server mode");
            }

            serverInstance.Init();
        }

        void Update()
        {
            if (serverInstance == null) { return; }
            serverInstance.Update();
        }

        void OnApplicationQuit()
        {
            if (serverInstance == null) { return; }
            serverInstance.Shutdown();
        }
    }
}
