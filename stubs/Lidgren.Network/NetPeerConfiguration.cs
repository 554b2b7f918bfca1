// Stands in for Lidgren.Network.NetPeerConfiguration: the application identifier and the IPv6 switch.
namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        public NetPeerConfiguration(string appIdentifier)
        {
            AppIdentifier = appIdentifier;
        }

        public string AppIdentifier { get; private set; }

        public bool EnableIPv6 { get; set; }
    }
}
