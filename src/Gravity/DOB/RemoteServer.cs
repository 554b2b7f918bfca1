/*
 * Connects client code to the network. Init wraps NetworkCore's client in a ServerServiceProxy and
 * registers it on ClientService, Update polls incoming messages, and Shutdown closes the network
 * core.
 */
using UnityEngine;

namespace Gravity.DOB
{
    public class RemoteServer : IServer
    {
        private NetworkCore networkClient;

        private ServerServiceProxy serverServiceProxy;

        public void Init()
        {
            networkClient = NetworkCore.Instance;
            serverServiceProxy = new ServerServiceProxy(networkClient.Client);

            ClientService instance = ClientService.Instance;
            instance.ServerService = serverServiceProxy;
        }

        public void Update()
        {
            networkClient.GetMessage();
        }

        public void Shutdown()
        {
            networkClient.Shutdown();
        }
    }
}
