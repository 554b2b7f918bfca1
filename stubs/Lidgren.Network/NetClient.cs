// Stands in for Lidgren.Network.NetClient (with the NetPeer members the game calls): plain UDP to the one endpoint
// passed to Connect. Connect sends the application identifier; the first datagram that endpoint sends back counts
// as the connection accepted, each later one is a Data message. With nothing answering the client stays
// Disconnected and ReadMessage returns null.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Lidgren.Network
{
    public class NetClient
    {
        private readonly NetPeerConfiguration configuration;
        private UdpClient socket;
        private IPEndPoint remoteEndPoint;
        private bool connected;

        public NetClient(NetPeerConfiguration config)
        {
            configuration = config;
        }

        public NetPeerStatus Status
        {
            get { return socket == null ? NetPeerStatus.NotRunning : NetPeerStatus.Running; }
        }

        public NetConnectionStatus ConnectionStatus
        {
            get { return connected ? NetConnectionStatus.Connected : NetConnectionStatus.Disconnected; }
        }

        public void Start()
        {
            if (socket == null)
            {
                socket = new UdpClient(configuration.EnableIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);
            }
        }

        public void Connect(IPEndPoint remoteEndPoint)
        {
            if (socket == null)
            {
                throw new System.InvalidOperationException("Must call Start() first");
            }
            this.remoteEndPoint = remoteEndPoint;
            connected = false;
            Send(Encoding.UTF8.GetBytes(configuration.AppIdentifier));
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            if (!connected)
            {
                return NetSendResult.FailedNotConnected;
            }
            var bytes = new byte[msg.LengthBytes];
            System.Array.Copy(msg.Data, bytes, bytes.Length);
            Send(bytes);
            return NetSendResult.Sent;
        }

        /// <summary>
        /// Datagrams from any other sender are dropped.
        /// </summary>
        public NetIncomingMessage ReadMessage()
        {
            while (socket != null && remoteEndPoint != null && socket.Available > 0)
            {
                IPEndPoint sender = null;
                var bytes = socket.Receive(ref sender);
                if (!sender.Equals(remoteEndPoint))
                {
                    continue;
                }
                if (connected)
                {
                    return new NetIncomingMessage(NetIncomingMessageType.Data, bytes);
                }
                connected = true;
                var status = new NetOutgoingMessage();
                status.Write((byte)NetConnectionStatus.Connected);
                status.Write(string.Empty);
                return new NetIncomingMessage(NetIncomingMessageType.StatusChanged, status.Data[..status.LengthBytes]);
            }
            return null;
        }

        public void Recycle(NetIncomingMessage msg)
        {
        }

        /// <summary>
        /// Tells a connected server goodbye with the reason and forgets the endpoint.
        /// </summary>
        public void Disconnect(string byeMessage)
        {
            if (connected)
            {
                Send(Encoding.UTF8.GetBytes(byeMessage));
            }
            connected = false;
            remoteEndPoint = null;
        }

        public void Shutdown(string bye)
        {
            Disconnect(bye);
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }

        private void Send(byte[] bytes)
        {
            socket.Send(bytes, bytes.Length, remoteEndPoint);
        }
    }
}
