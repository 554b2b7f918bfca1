/*
 * Owns the single Lidgren NetClient and its configuration, reached through the lazily created
 * Instance. Init builds the client, optionally with a server endpoint, and raises Initialized;
 * Start, Connect, Disconnect and Shutdown forward to the client and do nothing before Init.
 * GetMessage drains the incoming queue, logging diagnostic and status messages and passing data
 * messages through the MessageCodec and then to the handler registered for their two-byte type.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using JetBrains.Annotations;
using Lidgren.Network;
using UnityEngine;

namespace Gravity.DOB
{
	/// <summary>
	/// Основной класс для низкоуровневой работы с сетью 
	/// </summary>
	public class NetworkCore
	{
		private static readonly ILogger logger = new UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private NetClient client;
		private IPEndPoint serverEndPoint;
		private NetPeerConfiguration config;
		private NetworkMessageHandlers handlers;
	    private MessageCodec messageDecoder;
		/// <summary>
		/// Application identifier for the peer configuration; Lidgren peers only complete a
		/// handshake when both sides use the same identifier.
		/// </summary>
		private const string NetworkID = "DouLong";

		public event Action Initialized;

		public NetClient Client
		{
			get { return client; }
		}

		public NetworkMessageHandlers Handlers
		{
			get { return handlers; }
		}

		private NetworkCore()
		{
			config = new NetPeerConfiguration(NetworkID);
			// Handlers are created once here, so registrations survive later calls to Init.
			handlers = new NetworkMessageHandlers();
		}

		public void Init(string serverHost, int port)
		{
			// The host must be an IP literal; IPAddress.Parse throws on a host name.
			var ipv4 = GetIPAddress(serverHost);
			if (ipv4.AddressFamily == AddressFamily.InterNetworkV6)
			{
				// Set before the NetClient is built from the config so an IPv6 server address can
				// be reached.
				config.EnableIPv6 = true;
			}
			serverEndPoint = new IPEndPoint(ipv4, port);
			logger.Info("NetworkCore initialized, server={0}, ipv6={1}", serverEndPoint, config.EnableIPv6);
			client = new NetClient(config);
		    messageDecoder = new MessageCodec(client);

			// Only subscribers added before this call are notified.
			if (Initialized != null)
			{
				Initialized.Invoke();
			}
		}

        /// <summary>
        /// Builds a client without touching serverEndPoint, so Connect uses whatever endpoint an
        /// earlier Init set.
        /// </summary>
        public void Init()
        {
            client = new NetClient(config);
            messageDecoder = new MessageCodec(client);

            if (Initialized != null)
            {
                Initialized.Invoke();
            }
        }

		[PublicAPI]
		public void Start()
		{
			logger.Info("Start Client");
			if (client == null)
			{
				return;
			}

			client.Start();
		}

		[PublicAPI]
		public void Shutdown()
		{
			logger.Info("Client Shutdown");
			if (client == null)
			{
				return;
			}

			client.Shutdown("Client Shutdown");
		}

		public void Connect()
		{
			logger.Info("Client Connect");
			if (client == null)
			{
				return;
			}

			client.Connect(serverEndPoint);
		}

		public void Disconnect()
		{
			logger.Info("Client Disconnect");
			if (client == null)
			{
				return;
			}

			client.Disconnect("Client Disconnect");
		}

		public void GetMessage()
		{
			if (client == null)
			{
				return;
			}
			NetIncomingMessage im;
			// ReadMessage returns null once the queue is empty, so each call processes everything
			// received so far.
			while ((im = client.ReadMessage()) != null)
			{
				switch (im.MessageType)
				{
					case NetIncomingMessageType.VerboseDebugMessage:
					case NetIncomingMessageType.DebugMessage:
					case NetIncomingMessageType.WarningMessage:
					case NetIncomingMessageType.ErrorMessage:
						var debug = im.ReadString();
						logger.Debug(debug);
						break;
					case NetIncomingMessageType.StatusChanged:
						// A status message carries the new status as one byte followed by a reason
						// string; it is only logged, since ConnectionController polls the status
						// instead.
						var status = (NetConnectionStatus)im.ReadByte();
						var msg = im.ReadString();
						logger.Debug("StatusChanged {0}: {1}", status, msg);
						break;
					case NetIncomingMessageType.Data:
						ProcessDataMessage(im);
						break;
					default:
						logger.Warn("Unhandled type: {0} {1} bytes",
							im.MessageType, im.LengthBytes);
						break;
				}
				// The message goes back to Lidgren's pool, so handlers must not keep it after they
				// return.
				client.Recycle(im);
			}
		}

		public static IPAddress GetIPAddress(string ipv4)
		{
			var vstr = ipv4;
			// Accepts IPv4 and IPv6 literals alike; anything else throws FormatException.
			var address = IPAddress.Parse(vstr);
			return address;
		}

	    private void ProcessDataMessage(NetIncomingMessage im)
	    {
            // The codec runs before the type is read; handlers then read the rest of the message.
            messageDecoder.DecodeMessage(im);

	        var type = im.ReadUInt16();
	        var handler = handlers.GetHandler(type);
	        if (handler != null)
	        {
	            handler.Invoke(im);
	        }
	        else
	        {
	            logger.Warn("Unhandled data message, type: {0} size: {1} bytes", (ClientServiceMsgType)type, im.LengthBytes);
	        }
	    }

		public static NetworkCore Instance
		{
			get { return Nested.instance; }
		}

		private class Nested
		{
			/// <summary>
			/// The explicit static constructor delays creating the instance until Instance is first
			/// used, and CLR type initialization runs it once.
			/// </summary>
			static Nested() { }
			[UsedImplicitly]
			public Nested() { }

			internal static readonly NetworkCore instance = new NetworkCore();
		}
	}
}
