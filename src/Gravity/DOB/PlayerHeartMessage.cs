/*
 * Holds a heart amount and capacity, both Int32, as a delta message. Setters store through
 * SetProperty with slots 0 and 1 and raise PropertyChanged. Serialize writes a one-byte mask, then
 * the flagged values, then clears the mask; Deserialize reads them back in the same order.
 */
using System;
using Gravity.DataBinding;
using Lidgren.Network;
using Gravity.Code;

namespace Gravity.DOB
{
    [MessageCodeGeneration(true, true)]
    public class PlayerHeartMessage : MarkableObject, IMessage, INotifyPropertyChanged
    {

        /// <summary>
        /// Amount and Capacity are separate slots, so a receiver can get a new Amount while keeping
        /// its earlier Capacity.
        /// </summary>
        private Int32 amount;
        private Int32 capacity;

        /// <summary>
        /// C'tor.
        /// </summary>
        public PlayerHeartMessage()
        {
        }

        public Int32 Amount
        {
            get { return amount; }
            set
            {
                this.SetProperty(ref amount, value, 0);
                NotifyPropertyChanged("Amount");
            }
        }

        public Int32 Capacity
        {
            get { return capacity; }
            set
            {
                this.SetProperty(ref capacity, value, 1);
                NotifyPropertyChanged("Capacity");
            }
        }
        /// <summary>
        /// Example: when both change, the mask is 0x03 and the payload is Amount then Capacity,
        /// nine bytes in all.
        /// </summary>
        public void Serialize(Lidgren.Network.NetBuffer buffer)
        {
            buffer.Write((Byte)dirtyFlags);
            if ((dirtyFlags & 0x00000001) != 0)
            {
                buffer.Write(Amount);
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                buffer.Write(Capacity);
            }

            // After the reset, an unchanged object serializes to the single byte 0x00.
            this.dirtyFlags = 0;
        }

        public void Deserialize(Lidgren.Network.NetBuffer buffer)
        {

            // Each value present is applied through its setter, so it goes through SetProperty and
            // raises PropertyChanged on the receiver.
            var dirtyFlags = buffer.ReadByte();

            if ((dirtyFlags & 0x00000001) != 0)
            {
                Amount = buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                Capacity = buffer.ReadInt32();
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
