// Stands in for Lidgren.Network.NetUtility: Sleep.
namespace Lidgren.Network
{
    public static class NetUtility
    {
        public static void Sleep(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }
    }
}
