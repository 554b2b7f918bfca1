/*
 * Tracks one mission's ID, current value and state as a delta message. Setters store each value
 * through SetProperty under slots 0 to 2 and raise PropertyChanged. Serialize writes a one-byte
 * mask followed by the flagged fields, with State cast to Int32, and clears the mask. Deserialize
 * reads the mask and applies the flagged fields through the setters in the same order.
 */
using System;
using Gravity.DataBinding;
using Lidgren.Network;
using Gravity.Code;

namespace Gravity.DOB
{
    [MessageCodeGeneration(true, true)]
    public class MissionMessage : MarkableObject, IMessage, INotifyPropertyChanged, IMissionMessage
    {

        private Int32 missionID;
        private Int32 currentValue;
        /// <summary>
        /// Slot 2, bit 0x04. It goes out as an Int32 through a plain cast.
        /// </summary>
        private MissionState state;

        /// <summary>
        /// C'tor.
        /// </summary>
        public MissionMessage()
        {
        }

        public Int32 MissionID
        {
            get { return missionID; }
            set
            {
                this.SetProperty(ref missionID, value, 0);
                NotifyPropertyChanged("MissionID");
            }
        }

        public Int32 CurrentValue
        {
            get { return currentValue; }
            set
            {
                this.SetProperty(ref currentValue, value, 1);
                NotifyPropertyChanged("CurrentValue");
            }
        }

        public MissionState State
        {
            get { return state; }
            set
            {
                this.SetProperty(ref state, value, 2);
                NotifyPropertyChanged("State");
            }
        }
        /// <summary>
        /// Example: if CurrentValue and State changed but MissionID did not, the mask is 0x02 |
        /// 0x04 = 0x06 and two Int32 values follow. A receiver then keeps whatever MissionID it
        /// already had.
        /// </summary>
        public void Serialize(Lidgren.Network.NetBuffer buffer)
        {
            buffer.Write((Byte)dirtyFlags);
            if ((dirtyFlags & 0x00000001) != 0)
            {
                buffer.Write(MissionID);
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                buffer.Write(CurrentValue);
            }

            if ((dirtyFlags & 0x00000004) != 0)
            {
                buffer.Write((Int32)State);
            }

            // Resetting here makes the next call send only the fields changed after it.
            this.dirtyFlags = 0;
        }

        public void Deserialize(Lidgren.Network.NetBuffer buffer)
        {

            // Fields absent from the mask are left untouched, so a partial message updates only
            // part of this object.
            var dirtyFlags = buffer.ReadByte();

            if ((dirtyFlags & 0x00000001) != 0)
            {
                MissionID = buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                CurrentValue = buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000004) != 0)
            {
                // The Int32 is cast to MissionState without a range check.
                State = (MissionState)buffer.ReadInt32();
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
