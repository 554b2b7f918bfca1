using Lidgren.Network;

namespace Gravity.DOB
{
    /// <summary>
    /// Transforms a whole message after its last write and before its first read. Messages go
    /// out as written, so decoding gives back what encoding took.
    /// </summary>
    public class MessageCodec
    {
        public MessageCodec(NetClient client)
        {
        }

        public void EncodeMessage(NetOutgoingMessage message)
        {
        }

        public void DecodeMessage(NetIncomingMessage message)
        {
        }
    }
}
