/*
 * Tracks one level chapter: its ID, star count, unlocked page count, unlock state and a cached
 * level ID. Each setter records its slot (0 to 4) through SetProperty and raises PropertyChanged.
 * Serialize writes a one-byte mask, then each flagged field as an Int32 in slot order, then clears
 * the mask. Deserialize reads the mask and applies the flagged fields through the same setters in
 * the same order. Any change to the field order or types must be made in both methods.
 */
using System;
using Gravity.DataBinding;
using Lidgren.Network;
using Gravity.Code;

namespace Gravity.DOB
{
    [MessageCodeGeneration(true, true)]
    public class LevelChapterState : MarkableObject, IMessage, INotifyPropertyChanged
    {

        private Int32 levelChapterID;
        private Int32 levelChapterStarNumber;
        private Int32 unlockedPages;
        /// <summary>
        /// The enum travels as a plain Int32 cast, so its numeric values must mean the same on both
        /// ends.
        /// </summary>
        private LevelUnlockState unlockState;
        private Int32 cachedLevelID;

        /// <summary>
        /// C'tor.
        /// </summary>
        public LevelChapterState()
        {
        }

        public Int32 LevelChapterID
        {
            get { return levelChapterID; }
            set
            {
                this.SetProperty(ref levelChapterID, value, 0);
                NotifyPropertyChanged("LevelChapterID");
            }
        }

        public Int32 LevelChapterStarNumber
        {
            get { return levelChapterStarNumber; }
            set
            {
                this.SetProperty(ref levelChapterStarNumber, value, 1);
                NotifyPropertyChanged("LevelChapterStarNumber");
            }
        }

        public Int32 UnlockedPages
        {
            get { return unlockedPages; }
            set
            {
                this.SetProperty(ref unlockedPages, value, 2);
                NotifyPropertyChanged("UnlockedPages");
            }
        }

        public LevelUnlockState UnlockState
        {
            get { return unlockState; }
            set
            {
                this.SetProperty(ref unlockState, value, 3);
                NotifyPropertyChanged("UnlockState");
            }
        }

        public Int32 CachedLevelID
        {
            get { return cachedLevelID; }
            set
            {
                this.SetProperty(ref cachedLevelID, value, 4);
                NotifyPropertyChanged("CachedLevelID");
            }
        }
        /// <summary>
        /// The five slots use bits 0x01 to 0x10, which fit in the single mask byte. Up to eight
        /// slots fit a byte; a ninth would need a wider mask, as PlayerMessage uses.
        /// </summary>
        public void Serialize(Lidgren.Network.NetBuffer buffer)
        {
            buffer.Write((Byte)dirtyFlags);
            if ((dirtyFlags & 0x00000001) != 0)
            {
                buffer.Write(LevelChapterID);
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                buffer.Write(LevelChapterStarNumber);
            }

            // Example: after UnlockedPages and CachedLevelID are changed, the mask is 0x04 | 0x10
            // = 0x14. The output is the byte 0x14, then UnlockedPages, then CachedLevelID, each as
            // an Int32.
            if ((dirtyFlags & 0x00000004) != 0)
            {
                buffer.Write(UnlockedPages);
            }

            if ((dirtyFlags & 0x00000008) != 0)
            {
                buffer.Write((Int32)UnlockState);
            }

            if ((dirtyFlags & 0x00000010) != 0)
            {
                buffer.Write(CachedLevelID);
            }

            // After the reset, only later assignments are sent by the next call.
            this.dirtyFlags = 0;
        }

        public void Deserialize(Lidgren.Network.NetBuffer buffer)
        {

            // The fields carry no tags; position alone identifies them. A read skipped or moved
            // here would shift every later value.
            var dirtyFlags = buffer.ReadByte();

            if ((dirtyFlags & 0x00000001) != 0)
            {
                LevelChapterID = buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000002) != 0)
            {
                LevelChapterStarNumber = buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000004) != 0)
            {
                UnlockedPages = buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000008) != 0)
            {
                // The raw Int32 is cast back without a range check, so an undefined number becomes
                // an unnamed enum value rather than an error.
                UnlockState = (LevelUnlockState)buffer.ReadInt32();
            }

            if ((dirtyFlags & 0x00000010) != 0)
            {
                CachedLevelID = buffer.ReadInt32();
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
