/*
 * Holds the player's counters, selections, rate flag and a package time as a flagged delta
 * message, plus three nested messages for payment, free reward and social state. Nine scalar slots
 * are stored through SetProperty and raise PropertyChanged. Because a ninth slot needs bit 0x100,
 * Serialize writes a 16-bit mask, then the flagged fields in slot order, clears the mask, and then
 * always writes the three nested messages. Deserialize reads the same layout back, filling the
 * nested messages held in their fields at that moment.
 */
using System;
using Gravity.DataBinding;
using Lidgren.Network;
using Gravity.Code;

namespace Gravity.DOB
{
    [MessageCodeGeneration(true, true)]
    public class PlayerMessage : MarkableObject, IMessage, INotifyPropertyChanged
    {

        /// <summary>
        /// The four counters are held as ObscuredLong but are exposed by their properties as Int64.
        /// They are written as Int64 through those properties and read back with ReadInt64.
        /// </summary>
        [MessagePropertyType(typeof(Int64))]
        private ObscuredLong hint;
        [MessagePropertyType(typeof(Int64))]
        private ObscuredLong step;
        [MessagePropertyType(typeof(Int64))]
        private ObscuredLong still;
        [MessagePropertyType(typeof(Int64))]
        private ObscuredLong diamond;
        /// <summary>
        /// Slot 4, bit 0x10. The slots run in declaration order except for the three nested
        /// messages, which have none.
        /// </summary>
        private int activityValue;
        private String selectedCharacter;
        private PaymentStateMessage paymentState;
        private FreeRewardStateMessage freeRewardState;
        private PopItemFlag rateGameFlag;
        private FacebookStateMessage facebookState;
        private DateTime fatherPackageTime;
        private String selectedPet;

        /// <summary>
        /// C'tor.
        /// </summary>
        public PlayerMessage()
        {
            // The nested messages are created here so that Serialize and Deserialize always have
            // an instance to write from and read into.
            PaymentState = new PaymentStateMessage();
            FreeRewardState = new FreeRewardStateMessage();
            FacebookState = new FacebookStateMessage();
        }

        public Int64 Hint
        {
            get { return hint; }
            set
            {
                this.SetProperty(ref hint, value, 0);
                NotifyPropertyChanged("Hint");
            }
        }

        public Int64 Step
        {
            get { return step; }
            set
            {
                this.SetProperty(ref step, value, 1);
                NotifyPropertyChanged("Step");
            }
        }

        public Int64 Still
        {
            get { return still; }
            set
            {
                this.SetProperty(ref still, value, 2);
                NotifyPropertyChanged("Still");
            }
        }

        public Int64 Diamond
        {
            get { return diamond; }
            set
            {
                this.SetProperty(ref diamond, value, 3);
                NotifyPropertyChanged("Diamond");
            }
        }

        public int ActivityValue
        {
            get { return activityValue; }
            set
            {
                this.SetProperty(ref activityValue, value, 4);
                NotifyPropertyChanged("ActivityValue");
            }
        }

        public String SelectedCharacter
        {
            get { return selectedCharacter; }
            set
            {
                this.SetProperty(ref selectedCharacter, value, 5);
                NotifyPropertyChanged("SelectedCharacter");
            }
        }

        public PopItemFlag RateGameFlag
        {
            get { return rateGameFlag; }
            set
            {
                this.SetProperty(ref rateGameFlag, value, 6);
                NotifyPropertyChanged("RateGameFlag");
            }
        }

        /// <summary>
		/// DataBinding Only.
		/// </summary>
		public PaymentStateMessage PaymentState
		{
			// These setters skip SetProperty and the notification. Replacing the instance flags no
			// slot and raises no event, yet the new instance is what the next Serialize or
			// Deserialize uses.
			get { return paymentState; }
			set { paymentState = value; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public FreeRewardStateMessage FreeRewardState
		{
			get { return freeRewardState; }
			set { freeRewardState = value; }
		}

		/// <summary>
		/// DataBinding Only.
		/// </summary>
		public FacebookStateMessage FacebookState
		{
			get { return facebookState; }
			set { facebookState = value; }
		}

        public DateTime FatherPackageTime
        {
            get { return fatherPackageTime; }
            set
            {
                this.SetProperty(ref fatherPackageTime, value, 7);
                NotifyPropertyChanged("FatherPackageTime");
            }
        }

        public String SelectedPet
        {
            get { return selectedPet; }
            set
            {
                this.SetProperty(ref selectedPet, value, 8);
                NotifyPropertyChanged("SelectedPet");
            }
        }


        public void Serialize(Lidgren.Network.NetBuffer buffer)
        {
            // Nine slots need bits up to 0x100, which a Byte mask would drop, so the mask goes out
            // as Int16. For example, with Diamond and SelectedPet changed, it is 0x008 | 0x100 =
            // 0x108.
            buffer.Write((Int16)dirtyFlags);
            if ((dirtyFlags & 0x00000001) != 0)
            {
                buffer.Write(Hint);
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                buffer.Write(Step);
            }

            if ((dirtyFlags & 0x00000004) != 0)
            {
                buffer.Write(Still);
            }

            if ((dirtyFlags & 0x00000008) != 0)
            {
                buffer.Write(Diamond);
            }

            if ((dirtyFlags & 0x00000010) != 0)
            {
                buffer.Write(ActivityValue);
            }

            if ((dirtyFlags & 0x00000020) != 0)
            {
                buffer.Write(SelectedCharacter);
            }

            if ((dirtyFlags & 0x00000040) != 0)
            {
                buffer.Write((Int32)RateGameFlag);
            }
            
            if ((dirtyFlags & 0x00000080) != 0)
            {
                // Slot 7, bit 0x80. The DateTime is written by the buffer's Write overload and
                // must be read back with ReadDateTime.
                buffer.Write(FatherPackageTime);
            }

            if ((dirtyFlags & 0x00000100) != 0)
            {
                buffer.Write(SelectedPet);
            }


            // The mask covers only the nine scalar slots. The nested messages below are written on
            // every call, whatever this mask held.
            this.dirtyFlags = 0;
            // The order payment, free reward, then social state must match the three ReadMessage
            // calls in Deserialize.
            buffer.WriteMessage(paymentState);
            buffer.WriteMessage(freeRewardState);
            buffer.WriteMessage(facebookState);
        }

        public void Deserialize(Lidgren.Network.NetBuffer buffer)
        {

            // Read as Int16 to match the width Serialize wrote. The value is a local, so the
            // object's own mask changes only through the setters below.
            var dirtyFlags = buffer.ReadInt16();

            if ((dirtyFlags & 0x00000001) != 0)
            {
                Hint = buffer.ReadInt64();
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                Step = buffer.ReadInt64();
            }

            if ((dirtyFlags & 0x00000004) != 0)
            {
                Still = buffer.ReadInt64();
            }

            if ((dirtyFlags & 0x00000008) != 0)
            {
                Diamond = buffer.ReadInt64();
            }

            if ((dirtyFlags & 0x00000010) != 0)
            {
                ActivityValue = buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000020) != 0)
            {
                SelectedCharacter = buffer.ReadString();
            }

            if ((dirtyFlags & 0x00000040) != 0)
            {
                RateGameFlag = (PopItemFlag)buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000080) != 0)
            {
                FatherPackageTime = buffer.ReadDateTime();
            }

            if ((dirtyFlags & 0x00000100) != 0)
            {
                SelectedPet = buffer.ReadString();
            }

            // Each nested message is read into the instance its field currently holds, so it must
            // not have been replaced with null beforehand.
            buffer.ReadMessage(paymentState);
            buffer.ReadMessage(freeRewardState);
            buffer.ReadMessage(facebookState);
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
