using Lidgren.Network;

namespace Gravity.DOB
{
    /// <summary>
    /// A message that writes its changed fields to a buffer and reads them back.
    /// </summary>
    public interface IMessage
    {
        void Serialize(NetBuffer buffer);

        void Deserialize(NetBuffer buffer);
    }
}
