// Stands in for Lidgren.Network.NetOutgoingMessage: a NetBuffer the client creates and sends.
namespace Lidgren.Network
{
    public class NetOutgoingMessage : NetBuffer
    {
    }
}
