/*
 * Keeps the player's counters, selections and nested payment, free reward and Facebook state
 * inside a PlayerMessage, exposed through properties whose setters route new values through
 * SetProperty with a message key. Four auto-properties live outside the message, so they never
 * reach the buffer from GetMessageBuffer. That method serializes only the message, after a
 * one-time AssembleMessage call.
 */
namespace Gravity.DOB
{
	public class Player : MarkableObject
	{
		private PlayerMessage message;
		/// <summary>
		/// AssembleMessage sets this flag. GetMessageBuffer checks it so that assembly runs only on
		/// the first buffer request.
		/// </summary>
		private bool messageAssembled;

		/// <summary>
		/// Plain auto-properties are stored on the object only, not in the message, so
		/// serialization leaves them out.
		/// </summary>
		public System.DateTime LastLogin { get; set; }
		public int TutorialState { get; set; }
		public uint TriggerTutorialState { get; set; }
		public bool BindFacebookSuccess { get; set; }

		public Player()
		{
			this.message = new PlayerMessage();
		}

		private void AssembleMessage()
		{
			this.messageAssembled = true;
		}

		/// <summary>
		/// Requires NetworkCore.Instance.Client. Each call creates a new buffer and writes the
		/// current message values into it.
		/// </summary>
		public Lidgren.Network.NetBuffer GetMessageBuffer()
		{
			if (!this.messageAssembled)
			{
				this.AssembleMessage();
			}
			var buffer = NetworkCore.Instance.Client.CreateMessage();
			this.message.Serialize(buffer);
			return buffer;
		}

		/// <summary>
		/// Each message-backed setter passes four things: the current value, the new value, a
		/// delegate that writes into the message, and the key naming the field. Getters read the
		/// message directly.
		/// </summary>
		public long Hint
		{
			get
			{
				return message.Hint;
			}
			set
			{
				this.SetProperty<long>(message.Hint, value, delegate (long x) { message.Hint = x; }, enumMessageKey.Hint);
			}
		}

		public long Step
		{
			get
			{
				return message.Step;
			}
			set
			{
				this.SetProperty<long>(message.Step, value, delegate (long x) { message.Step = x; }, enumMessageKey.Step);
			}
		}

		public long Still
		{
			get
			{
				return message.Still;
			}
			set
			{
				this.SetProperty<long>(message.Still, value, delegate (long x) { message.Still = x; }, enumMessageKey.Still);
			}
		}

		public long Diamond
		{
			get
			{
				return message.Diamond;
			}
			set
			{
				this.SetProperty<long>(message.Diamond, value, delegate (long x) { message.Diamond = x; }, enumMessageKey.Diamond);
			}
		}

		public int ActivityValue
		{
			get
			{
				return message.ActivityValue;
			}
			set
			{
				this.SetProperty<int>(message.ActivityValue, value, delegate (int x) { message.ActivityValue = x; }, enumMessageKey.ActivityValue);
			}
		}

		public string SelectedCharacter
		{
			get
			{
				return message.SelectedCharacter;
			}
			set
			{
				this.SetProperty<string>(message.SelectedCharacter, value, delegate (string x) { message.SelectedCharacter = x; }, enumMessageKey.SelectedCharacter);
			}
		}

		public PopItemFlag RateGameFlag
		{
			get
			{
				return message.RateGameFlag;
			}
			set
			{
				this.SetProperty<PopItemFlag>(this.message.RateGameFlag, value, delegate (PopItemFlag x) { message.RateGameFlag = x; }, enumMessageKey.RateGameFlag);
			}
		}

		public System.DateTime FatherPackageTime
		{
			get
			{
				return message.FatherPackageTime;
			}
			set
			{
				this.SetProperty<System.DateTime>(this.message.FatherPackageTime, value, delegate (System.DateTime x) { message.FatherPackageTime = x; }, enumMessageKey.FatherPackageTime);
			}
		}

		public string SelectedPet
		{
			get
			{
				return message.SelectedPet;
			}
			set
			{
				this.SetProperty<string>(message.SelectedPet, value, delegate (string x) { message.SelectedPet = x; }, enumMessageKey.SelectedPet);
			}
		}

		/// <summary>
		/// The getter returns the nested message object itself, so changing its members edits the
		/// player message without calling this setter.
		/// </summary>
		public PaymentStateMessage PaymentState
		{
			get
			{
				return this.message.PaymentState;
			}
			set
			{
				this.SetProperty<PaymentStateMessage>(this.message.PaymentState, value, x => { this.message.PaymentState = x; }, enumMessageKey.PaymentState);
			}
		}

		public FreeRewardStateMessage FreeRewardState
		{
			get
			{
				return this.message.FreeRewardState;
			}
			set
			{
				this.SetProperty<FreeRewardStateMessage>(this.message.FreeRewardState, value, x => { this.message.FreeRewardState = x; }, enumMessageKey.FreeRewardState);
			}
		}

		public FacebookStateMessage FacebookState
		{
			get
			{
				return this.message.FacebookState;
			}
			set
			{
				this.SetProperty<FacebookStateMessage>(this.message.FacebookState, value, x => { this.message.FacebookState = x; }, enumMessageKey.FacebookState);
			}
		}
	}
}
