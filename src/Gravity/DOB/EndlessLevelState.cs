/*
 * Holds one endless-level record and sends only its changed fields over a Lidgren NetBuffer. Each
 * setter stores the value through MarkableObject.SetProperty with a field index and then raises
 * PropertyChanged. Serialize writes a flag byte and the fields whose bits are set in dirtyFlags,
 * then clears the flags. Deserialize reads the same layout back through the setters, so both
 * methods must keep the same field order and bit assignments or the reader falls out of step.
 */
using System;
using Lidgren.Network;
using Gravity.DataBinding;

namespace Gravity.DOB
{
	[MessageCodeGeneration(true, true)]
	public class EndlessLevelState : MarkableObject, IMessage, INotifyPropertyChanged
	{
		private string levelID;
		private long bestPassedLevel;
		private int challengeCount;
		private CardSlotItem cardSlotFlag;
		private CardSlotItem playFlag;

		public string LevelID
		{
			get { return this.levelID; }
			set
			{
				// The index passed here matches the bit that Serialize and Deserialize test for
				// this field, index n with bit 1 << n: LevelID is bit 1 and PlayFlag, index 4, is
				// bit 16. PropertyChanged is raised on every set, whether or not the value
				// changed.
				this.SetProperty(ref this.levelID, value, 0);
				this.NotifyPropertyChanged("LevelID");
			}
		}

		public long BestPassedLevel
		{
			get { return this.bestPassedLevel; }
			set
			{
				this.SetProperty(ref this.bestPassedLevel, value, 1);
				this.NotifyPropertyChanged("BestPassedLevel");
			}
		}

		public int ChallengeCount
		{
			get { return this.challengeCount; }
			set
			{
				this.SetProperty(ref this.challengeCount, value, 2);
				this.NotifyPropertyChanged("ChallengeCount");
			}
		}

		public CardSlotItem CardSlotFlag
		{
			get { return this.cardSlotFlag; }
			set
			{
				this.SetProperty(ref this.cardSlotFlag, value, 3);
				this.NotifyPropertyChanged("CardSlotFlag");
			}
		}

		public CardSlotItem PlayFlag
		{
			get { return this.playFlag; }
			set
			{
				this.SetProperty(ref this.playFlag, value, 4);
				this.NotifyPropertyChanged("PlayFlag");
			}
		}

		public void Serialize(NetBuffer buffer)
		{
			// Only the low eight bits of dirtyFlags are written, and the five fields use bits 1 to
			// 16. For example, flags 10 (2 | 8) send BestPassedLevel as an Int64 and then
			// CardSlotFlag as an Int32, and nothing else.
			buffer.Write((byte)this.dirtyFlags);
			if ((this.dirtyFlags & 1) != 0)
			{
				buffer.Write(this.LevelID);
			}
			if ((this.dirtyFlags & 2) != 0)
			{
				buffer.Write(this.BestPassedLevel);
			}
			if ((this.dirtyFlags & 4) != 0)
			{
				buffer.Write(this.ChallengeCount);
			}
			if ((this.dirtyFlags & 8) != 0)
			{
				buffer.Write((int)this.CardSlotFlag);
			}
			if ((this.dirtyFlags & 16) != 0)
			{
				buffer.Write((int)this.PlayFlag);
			}
			// Clearing the flags after writing means the next call sends only what changed after
			// this one.
			this.dirtyFlags = 0;
		}

		public void Deserialize(NetBuffer buffer)
		{
			// Fields whose bit is clear keep their current values. Each field that is read goes
			// through its setter, so listeners get PropertyChanged for it.
			int flags = buffer.ReadByte();
			if ((flags & 1) != 0)
			{
				this.LevelID = buffer.ReadString();
			}
			if ((flags & 2) != 0)
			{
				this.BestPassedLevel = buffer.ReadInt64();
			}
			if ((flags & 4) != 0)
			{
				this.ChallengeCount = buffer.ReadInt32();
			}
			if ((flags & 8) != 0)
			{
				this.CardSlotFlag = (CardSlotItem)buffer.ReadInt32();
			}
			if ((flags & 16) != 0)
			{
				this.PlayFlag = (CardSlotItem)buffer.ReadInt32();
			}
		}

		public event Action<object, string> PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			// The handler is copied to a local first, so a listener removed between the null check
			// and the call cannot leave it null.
			Action<object, string> handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, propertyName);
			}
		}
	}
}
