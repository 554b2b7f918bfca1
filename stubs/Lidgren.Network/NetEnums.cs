// Stands in for the Lidgren.Network enums the game uses (members as called, with the library's values).
namespace Lidgren.Network
{
    public enum NetPeerStatus
    {
        NotRunning = 0,
        Running = 2,
    }

    public enum NetConnectionStatus
    {
        Connected = 5,
        Disconnected = 7,
    }

    public enum NetDeliveryMethod : byte
    {
        ReliableOrdered = 67,
    }

    public enum NetSendResult
    {
        FailedNotConnected = 0,
        Sent = 1,
    }

    public enum NetIncomingMessageType
    {
        StatusChanged = 1 << 0,
        Data = 1 << 3,
        VerboseDebugMessage = 1 << 7,
        DebugMessage = 1 << 8,
        WarningMessage = 1 << 9,
        ErrorMessage = 1 << 10,
    }
}
