/*
 * Runs the game server in-process: Init binds ClientService to a LocalServerService through a
 * ServerServiceWrapper, Update executes the actions that wrapper has queued, and Shutdown ends the
 * game before shutting the service down.
 */
namespace Gravity.DOB
{
	public class LocalServer : IServer
	{
		#region Function

		/// <summary>
		/// Create a local server
		/// </summary>
		public void Init()
		{
			ClientService clientService          = ClientService.Instance;
			ClientNetworkService clientNetwork   = ClientNetworkService.Instance;

			localServerService = LocalServerService.Instance;
			localServerService.clientService = clientService;
			localServerService.Init();

			serverServiceWrapper = new ServerServiceWrapper(localServerService);
			clientService.ServerService          = serverServiceWrapper;
		}

		public void Update()
		{
			System.Collections.Generic.Queue<System.Action> queue = serverServiceWrapper.GetQueue();
			// Count is rechecked on each pass, so actions enqueued onto this same queue while it
			// is draining also run in this call.
			while(queue.Count > 0)
			{
				System.Action action = queue.Dequeue();
				action();
			}
		}

		public void Shutdown()
		{
			localServerService.EndGame();

			localServerService.Shutdown();
		}

		#endregion

		private LocalServerService localServerService;

		private ServerServiceWrapper serverServiceWrapper;
	}
}
