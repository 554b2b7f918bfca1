/*
 * Carries a 64-bit ladder score and a 32-bit player level as a delta message. Setters store
 * through SetProperty with slots 0 and 1 and raise PropertyChanged. Serialize emits a one-byte
 * mask plus only the flagged values, then clears the mask, and Deserialize reads the same layout
 * back.
 */
using System;
using Gravity.DataBinding;
using Lidgren.Network;
using Gravity.Code;

namespace Gravity.DOB
{
    [MessageCodeGeneration(true, true)]
    public class GameStateMessage : MarkableObject, IMessage, INotifyPropertyChanged
    {

        /// <summary>
        /// Slot 0, bit 0x01. It goes out as eight bytes and is read back with ReadInt64, so the two
        /// sides must agree on its width.
        /// </summary>
        private Int64 ladderScore;
        private Int32 playerLevel;

        /// <summary>
        /// C'tor.
        /// </summary>
        public GameStateMessage()
        {
        }

        public Int64 LadderScore
        {
            get { return ladderScore; }
            set
            {
                this.SetProperty(ref ladderScore, value, 0);
                NotifyPropertyChanged("LadderScore");
            }
        }

        public Int32 PlayerLevel
        {
            get { return playerLevel; }
            set
            {
                this.SetProperty(ref playerLevel, value, 1);
                NotifyPropertyChanged("PlayerLevel");
            }
        }
        /// <summary>
        /// With both bits set, the mask is 0x03 and the payload is an Int64 followed by an Int32,
        /// 13 bytes including the mask.
        /// </summary>
        public void Serialize(Lidgren.Network.NetBuffer buffer)
        {
            buffer.Write((Byte)dirtyFlags);
            if ((dirtyFlags & 0x00000001) != 0)
            {
                buffer.Write(LadderScore);
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                buffer.Write(PlayerLevel);
            }

            // Once the mask is reset, the next call sends only fields assigned after this one.
            this.dirtyFlags = 0;
        }

        public void Deserialize(Lidgren.Network.NetBuffer buffer)
        {

            // Fields are applied through the public setters, so each value received also goes
            // through SetProperty and raises PropertyChanged on the receiving side.
            var dirtyFlags = buffer.ReadByte();

            if ((dirtyFlags & 0x00000001) != 0)
            {
                LadderScore = buffer.ReadInt64();
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                PlayerLevel = buffer.ReadInt32();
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
