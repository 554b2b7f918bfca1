/*
 * Holds an item ID and a count, and sends only the fields that changed over a Lidgren NetBuffer.
 * Each setter stores its value through SetProperty with a slot index, then raises PropertyChanged.
 * Serialize writes a one-byte flag mask followed by the flagged fields and then clears the mask.
 * Deserialize must read the fields back in the same order and with the same types.
 */
using Gravity.IO;
using Gravity.Network;
using System;
using Gravity.DataBinding;
using Gravity.Code;
using Lidgren.Network;

namespace Gravity.DOB
{
    [MessageCodeGeneration(true, true)]
    public class FragmentItem : MarkableObject, IMessage, INotifyPropertyChanged, INetworkObject
    {

        private string itemID;
        private int count;

        /// <summary>
        /// C'tor.
        /// </summary>
        public FragmentItem()
        {
        }

        public string ItemID
        {
            get { return itemID; }
            set
            {
                this.SetProperty(ref itemID, value, 0);
                // NotifyPropertyChanged is called after every assignment, including one that
                // stores the same value, and also when Deserialize applies a received ID.
                NotifyPropertyChanged("ItemID");
            }
        }

        public int Count
        {
            get { return count; }
            set
            {
                this.SetProperty(ref count, value, 1);
                NotifyPropertyChanged("Count");
            }
        }
        /// <summary>
        /// Slot 0 pairs with mask 0x01 and slot 1 with 0x02. If only Count is flagged, the output
        /// is the byte 0x02 followed by one Int32.
        /// </summary>
        public void Serialize(Lidgren.Network.NetBuffer buffer)
        {
            buffer.Write((Byte)dirtyFlags);
            if ((dirtyFlags & 0x00000001) != 0)
            {
                buffer.Write(ItemID);
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                buffer.Write(Count);
            }

            // Because the mask is cleared after writing, a second call with no changes in between
            // writes only a zero byte.
            this.dirtyFlags = 0;
        }

        public void Deserialize(Lidgren.Network.NetBuffer buffer)
        {

            // This local mask hides the field of the same name. Each value present is applied
            // through its public setter, so it goes through SetProperty and raises
            // PropertyChanged.
            var dirtyFlags = buffer.ReadByte();

            if ((dirtyFlags & 0x00000001) != 0)
            {
                ItemID = buffer.ReadString();
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                Count = buffer.ReadInt32();
            }


        }
        /// <summary>
        /// Property değiştiğinde haber ver.
        /// </summary>
        /// <param name="propertyName">Hangi property.</param>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, propertyName);
        }

        /// <summary>
        /// Herhangi bir property değiştiğinde tetiklenen event.
        /// </summary>
        public event Action<object, string> PropertyChanged;
    }
}
