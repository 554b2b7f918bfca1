/*
 * Defines shop and ad reply payloads as plain field classes, plus AdsPowerUpItem. AdsPowerUpItem
 * tracks an item id and its ad view count and sends only changed fields over a NetBuffer. The
 * classes that hold lists create them in their constructors, so callers can add entries straight
 * away.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using Gravity.DataBinding;

namespace Gravity.DOB
{
	public class EntryReplyMessage
	{
		public ItemType ItemType;
		public string ItemID;
		public int Amount;
	}

	public class ViewAdReplyMessage
	{
		public AdCategory Category;
		public string creditsItemID;
		public List<Reward> EntryList;
		
		public ViewAdReplyMessage()
		{
			this.EntryList = new List<Reward>();
		}
	}

	public class PetFoodData
	{
		public string ItemID;
		public int Amount;
	}

	public class PetFoodMessage
	{
		public List<PetFoodData> FoodDataList;
		
		public PetFoodMessage()
		{
			this.FoodDataList = new List<PetFoodData>();
		}
	}

	[MessageCodeGeneration(true, true)]
	public class AdsPowerUpItem : MarkableObject, IMessage, INotifyPropertyChanged, INetworkObject
	{
		private string itemID;
		private int adViewCount;

		public string ItemID
		{
			get { return this.itemID; }
			set
			{
				// Index 0 pairs with bit 1 here, and AdViewCount's index 1 pairs with bit 2, in
				// Serialize and Deserialize.
				this.SetProperty(ref this.itemID, value, 0);
				this.NotifyPropertyChanged("ItemID");
			}
		}

		public int AdViewCount
		{
			get { return this.adViewCount; }
			set
			{
				this.SetProperty(ref this.adViewCount, value, 1);
				this.NotifyPropertyChanged("AdViewCount");
			}
		}

		/// <summary>
		/// Writes a flag byte, then ItemID if bit 1 is set and AdViewCount as an Int32 if bit 2 is
		/// set, and then clears dirtyFlags. Deserialize must read the fields in this same order.
		/// </summary>
		public void Serialize(NetBuffer buffer)
		{
			buffer.Write((byte)this.dirtyFlags);
			if ((this.dirtyFlags & 1) != 0)
			{
				buffer.Write(this.ItemID);
			}
			if ((this.dirtyFlags & 2) != 0)
			{
				buffer.Write(this.AdViewCount);
			}
			this.dirtyFlags = 0;
		}

		/// <summary>
		/// Reads the flag byte and applies only the flagged fields, through the setters, so
		/// PropertyChanged is raised for each one.
		/// </summary>
		public void Deserialize(NetBuffer buffer)
		{
			int flags = buffer.ReadByte();
			if ((flags & 1) != 0)
			{
				this.ItemID = buffer.ReadString();
			}
			if ((flags & 2) != 0)
			{
				this.AdViewCount = buffer.ReadInt32();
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
