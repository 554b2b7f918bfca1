/*
 * Tracks one subscription item, its expiry time and an expired flag, and sends only changed fields
 * over a NetBuffer. The setters store values through SetProperty with indexes 0 to 2, which match
 * bits 1, 2 and 4 in Serialize, and then raise PropertyChanged. Serialize writes the flag byte and
 * the flagged fields and clears dirtyFlags. Deserialize applies the same layout through the
 * setters.
 */
using System;
using Lidgren.Network;
using Gravity.DataBinding;

namespace Gravity.DOB
{
	[MessageCodeGeneration(true, true)]
	public class SubscriptionItemState : MarkableObject, IMessage, INotifyPropertyChanged
	{
		private string itemID;
		private DateTime expireTime;
		private bool isExpire;

		public string ItemID
		{
			get { return this.itemID; }
			set
			{
				this.SetProperty(ref this.itemID, value, 0);
				this.NotifyPropertyChanged("ItemID");
			}
		}

		public DateTime ExpireTime
		{
			get { return this.expireTime; }
			set
			{
				this.SetProperty(ref this.expireTime, value, 1);
				this.NotifyPropertyChanged("ExpireTime");
			}
		}

		public bool IsExpire
		{
			get { return this.isExpire; }
			set
			{
				this.SetProperty(ref this.isExpire, value, 2);
				this.NotifyPropertyChanged("IsExpire");
			}
		}

		public void Serialize(NetBuffer buffer)
		{
			buffer.Write((byte)this.dirtyFlags);
			if ((this.dirtyFlags & 1) != 0)
			{
				buffer.Write(this.ItemID);
			}
			if ((this.dirtyFlags & 2) != 0)
			{
				// DateTime is written through NetBufferExtension rather than a NetBuffer method,
				// so Deserialize must read it back with the matching
				// NetBufferExtension.ReadDateTime.
				NetBufferExtension.Write(buffer, this.ExpireTime);
			}
			if ((this.dirtyFlags & 4) != 0)
			{
				// Lidgren packs a bool as a single bit, and ReadBoolean reads that bit back.
				buffer.Write(this.IsExpire);
			}
			this.dirtyFlags = 0;
		}

		public void Deserialize(NetBuffer buffer)
		{
			int flags = buffer.ReadByte();
			if ((flags & 1) != 0)
			{
				this.ItemID = buffer.ReadString();
			}
			if ((flags & 2) != 0)
			{
				this.ExpireTime = NetBufferExtension.ReadDateTime(buffer);
			}
			if ((flags & 4) != 0)
			{
				this.IsExpire = buffer.ReadBoolean();
			}
		}

		public event Action<object, string> PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			Action<object, string> handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, propertyName);
			}
		}
	}
}
