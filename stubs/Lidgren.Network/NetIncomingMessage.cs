// Stands in for Lidgren.Network.NetIncomingMessage: a received datagram as a NetBuffer, read from its start.
namespace Lidgren.Network
{
    public class NetIncomingMessage : NetBuffer
    {
        internal NetIncomingMessage(NetIncomingMessageType messageType, byte[] bytes)
        {
            MessageType = messageType;
            Write(bytes);
        }

        public NetIncomingMessageType MessageType { get; private set; }
    }
}
