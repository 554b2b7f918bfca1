using System.Net;
using System.Net.Sockets;
using Lidgren.Network;
using Xunit;

namespace Game.Tests
{
    public class NetBufferTests
    {
        [Fact]
        public void WritesAndReadsBackEveryTypeInOrder()
        {
            // The local server's sync takes its buffer from a client that was never started.
            NetBuffer buffer = new NetClient(new NetPeerConfiguration("Test")).CreateMessage();
            buffer.Write(true);
            buffer.Write((byte)200);
            buffer.Write(false);
            buffer.Write((short)-12345);
            buffer.Write((ushort)47378);
            buffer.Write(-123456789);
            buffer.Write(4000000000u);
            buffer.Write(-1234567890123L);
            buffer.Write("héllo wörld " + new string('x', 200));
            buffer.Write((string)null);
            buffer.Write(new byte[] { 1, 2, 3 });

            Assert.Equal(0, buffer.Position);
            Assert.True(buffer.ReadBoolean());
            Assert.Equal(200, buffer.ReadByte());
            Assert.False(buffer.ReadBoolean());
            Assert.Equal(-12345, buffer.ReadInt16());
            Assert.Equal(47378, buffer.ReadUInt16());
            Assert.Equal(-123456789, buffer.ReadInt32());
            Assert.Equal(4000000000u, buffer.ReadUInt32());
            Assert.Equal(-1234567890123L, buffer.ReadInt64());
            Assert.Equal("héllo wörld " + new string('x', 200), buffer.ReadString());
            Assert.Equal(string.Empty, buffer.ReadString());
            Assert.Equal(new byte[] { 1, 2, 3 }, buffer.ReadBytes(3));
            Assert.Equal(buffer.LengthBits, buffer.Position);
            Assert.Equal((buffer.LengthBits + 7) / 8, buffer.LengthBytes);
        }

        [Fact]
        public void ClientStaysDisconnectedWhenNothingAnswers()
        {
            var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var closedPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            probe.Close();

            var client = new NetClient(new NetPeerConfiguration("Test"));
            client.Start();
            Assert.Equal(NetPeerStatus.Running, client.Status);
            client.Connect(new IPEndPoint(IPAddress.Loopback, closedPort));
            System.Threading.Thread.Sleep(100);

            Assert.Null(client.ReadMessage());
            Assert.Equal(NetConnectionStatus.Disconnected, client.ConnectionStatus);
            Assert.Equal(NetSendResult.FailedNotConnected, client.SendMessage(client.CreateMessage(), NetDeliveryMethod.ReliableOrdered));
            client.Shutdown("bye");
            Assert.Equal(NetPeerStatus.NotRunning, client.Status);
        }
    }
}
