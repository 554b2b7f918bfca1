/*
 * Signature for handlers that receive one incoming Lidgren network message.
 */
using Lidgren.Network;

namespace Gravity
{
    public delegate void NetworkMessageDelegate(NetIncomingMessage message);
}
