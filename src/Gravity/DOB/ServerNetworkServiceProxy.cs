/*
 * Builds and sends client requests over one Lidgren NetClient. Each public request creates a
 * message from the client, writes its OperationCode as a ushort and then its arguments, and sends
 * it ReliableOrdered through SendMessage. SendMessage runs the MessageCodec over the finished
 * message before handing it to the client, so every request passes through the codec. None of the
 * request methods waits for a reply or returns one.
 */
using Lidgren.Network;

namespace Gravity.DOB
{
	public class ServerNetworkServiceProxy : IServerNetworkService
	{
		private static readonly ILogger logger = new UnityLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
		/// The same NetClient creates every message, sends it, and backs the codec built in the
		/// constructor.
		/// </summary>
		private NetClient client;
	    private MessageCodec messageEncoder;

		public ServerNetworkServiceProxy(NetClient client)
		{
			this.client = client;
	        this.messageEncoder = new MessageCodec(client);
		}
	    
		/// <summary>
		/// Every request follows this pattern: the ushort op code comes first and the arguments
		/// follow in the order they are written. Changing that order or an argument's type changes
		/// the bytes sent. The NetSendResult from SendMessage is discarded.
		/// </summary>
		public void CreateAccount(string deviceID)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.CreateAccount));
			msg.Write((string)(deviceID));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Sends the username and then the password, each as a Lidgren string.
		/// </summary>
		public void Login(string username, string password)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.UserLogin));
			msg.Write((string)(username));
			msg.Write((string)(password));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Requests with no arguments, like this one, send the op code alone.
		/// </summary>
		public void Logout()
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.UserLogout));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void GetServerVersion()
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.GetServerVersion));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void SetUsername(string username)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.SetUsername));
			msg.Write((string)(username));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void SetUserIcon(string icon)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.SetUserIcon));
			msg.Write((string)(icon));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void SetPlayerLevel(int level)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.SetPlayerLevel));
			// The casts choose the Write overload: two bytes for each op code and four bytes for
			// this int.
			msg.Write((int)(level));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void SetDeviceToken(string deviceToken)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.SetDeviceToken));
			msg.Write((string)(deviceToken));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void SetPlatformInfo(PlatformInfo info)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.SetPlatformInfo));
			// WriteObject writes the PlatformInfo after the op code. The same call carries
			// LadderTournamentEndMessage and ServiceMailMessage further down.
			msg.WriteObject(info);
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void GetAccountData()
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.GetAccountData));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void GetGameStateData()
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.GetGameStateData));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void GetMailboxData()
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.GetMailboxData));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void GetSocialData()
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.GetSocialData));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void ReadMail(int mailID)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.ReadMail));
			// ReadMail and ClaimMailReward send the same layout, the op code and then the mail id
			// as an Int32; only the op code tells them apart.
			msg.Write((int)(mailID));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void ClaimMailReward(int mailID)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.ClaimMailReward));
			msg.Write((int)(mailID));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void StartLadderTournament()
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.StartLadderTournament));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void EndLadderTournament(LadderTournamentEndMessage message)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.EndLadderTournament));
			msg.WriteObject(message);
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void GetLadderRank()
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.GetLadderRank));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void GetNoticeboard()
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.GetNoticeboard));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void RedeemGift(string code)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.RedeemGift));
			msg.Write((string)(code));
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

		public void SendServiceMail(ServiceMailMessage mail)
		{
			NetOutgoingMessage msg = this.CreateMessage();

			msg.Write((ushort)(OperationCode.SendServiceMail));
			msg.WriteObject(mail);
			
			this.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}		

		/// <summary>
		/// Each request gets a new message from NetClient.CreateMessage and hands it to SendMessage
		/// once its fields are written.
		/// </summary>
		public NetOutgoingMessage CreateMessage()
	    {
	        return this.client.CreateMessage();
	    }
	    
	    /// <summary>
	    /// Encoding runs after every field has been written and before the send, so the codec sees
	    /// the complete message. The returned NetSendResult reports Lidgren's outcome for the send.
	    /// </summary>
	    public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
	    {
	        this.messageEncoder.EncodeMessage(msg);
	        return this.client.SendMessage(msg, method);
	    }
	}
}
