/*
 * Records one level's progress: its ID, best collected-item count, best and last star levels,
 * unlock state and goal flag. Setters store each value through SetProperty under slots 0 to 5 and
 * raise PropertyChanged. Serialize writes a one-byte mask, then each flagged field in slot order,
 * with the three enum types cast to Int32, and then clears the mask. Deserialize reads the mask
 * and applies the flagged fields through the setters in the same order.
 */
using System;
using Gravity.DataBinding;
using Lidgren.Network;
using Gravity.Code;

namespace Gravity.DOB
{
    [MessageCodeGeneration(true, true)]
    public class LevelState : MarkableObject, IMessage, INotifyPropertyChanged
    {

        private Int32 levelID;
        private Int32 bestCollectItemCount;
        /// <summary>
        /// The two star fields share the LevelStarNumber type but use separate slots, 2 and 3.
        /// Changing one does not send the other.
        /// </summary>
        private LevelStarNumber bestStarLevel;
        private LevelStarNumber lastStarLevel;
        private LevelUnlockState unlockState;
        /// <summary>
        /// Slot 5, bit 0x20, is the highest bit this message uses, so the byte mask has two spare
        /// bits.
        /// </summary>
        private LevelGoalFlag goalFlag;

        /// <summary>
        /// C'tor.
        /// </summary>
        public LevelState()
        {
        }

        public Int32 LevelID
        {
            get { return levelID; }
            set
            {
                this.SetProperty(ref levelID, value, 0);
                NotifyPropertyChanged("LevelID");
            }
        }

        public Int32 BestCollectItemCount
        {
            get { return bestCollectItemCount; }
            set
            {
                this.SetProperty(ref bestCollectItemCount, value, 1);
                NotifyPropertyChanged("BestCollectItemCount");
            }
        }

        public LevelStarNumber BestStarLevel
        {
            get { return bestStarLevel; }
            set
            {
                this.SetProperty(ref bestStarLevel, value, 2);
                NotifyPropertyChanged("BestStarLevel");
            }
        }

        public LevelStarNumber LastStarLevel
        {
            get { return lastStarLevel; }
            set
            {
                this.SetProperty(ref lastStarLevel, value, 3);
                NotifyPropertyChanged("LastStarLevel");
            }
        }

        public LevelUnlockState UnlockState
        {
            get { return unlockState; }
            set
            {
                this.SetProperty(ref unlockState, value, 4);
                NotifyPropertyChanged("UnlockState");
            }
        }

        public LevelGoalFlag GoalFlag
        {
            get { return goalFlag; }
            set
            {
                this.SetProperty(ref goalFlag, value, 5);
                NotifyPropertyChanged("GoalFlag");
            }
        }
        /// <summary>
        /// Example: if only BestStarLevel and GoalFlag changed, the mask byte is 0x04 | 0x20 = 0x24
        /// and two Int32 values follow it, eight bytes in all.
        /// </summary>
        public void Serialize(Lidgren.Network.NetBuffer buffer)
        {
            buffer.Write((Byte)dirtyFlags);
            if ((dirtyFlags & 0x00000001) != 0)
            {
                buffer.Write(LevelID);
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                buffer.Write(BestCollectItemCount);
            }

            if ((dirtyFlags & 0x00000004) != 0)
            {
                buffer.Write((Int32)BestStarLevel);
            }

            if ((dirtyFlags & 0x00000008) != 0)
            {
                buffer.Write((Int32)LastStarLevel);
            }

            if ((dirtyFlags & 0x00000010) != 0)
            {
                buffer.Write((Int32)UnlockState);
            }

            if ((dirtyFlags & 0x00000020) != 0)
            {
                buffer.Write((Int32)GoalFlag);
            }

            // Clearing here means a later call with no new assignments writes just 0x00.
            this.dirtyFlags = 0;
        }

        public void Deserialize(Lidgren.Network.NetBuffer buffer)
        {

            // Reads must follow the same order and widths as Serialize, since only position tells
            // the fields apart.
            var dirtyFlags = buffer.ReadByte();

            if ((dirtyFlags & 0x00000001) != 0)
            {
                LevelID = buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                BestCollectItemCount = buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000004) != 0)
            {
                // Enum values are cast back from Int32 without validation, so a number with no
                // name still becomes the field's value.
                BestStarLevel = (LevelStarNumber)buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000008) != 0)
            {
                LastStarLevel = (LevelStarNumber)buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000010) != 0)
            {
                UnlockState = (LevelUnlockState)buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000020) != 0)
            {
                GoalFlag = (LevelGoalFlag)buffer.ReadInt32();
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
