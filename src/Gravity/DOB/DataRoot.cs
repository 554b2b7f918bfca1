/*
 * Defines message types that send only the fields changed since the last send. Each property
 * setter passes SetProperty a field index and then raises PropertyChanged. Serialize writes a flag
 * byte, then only the flagged fields in declaration order, and then clears dirtyFlags. Deserialize
 * reads the flag byte and assigns only the flagged fields through the setters. InventoryMessage
 * instead writes five dictionaries in a fixed order with WriteMessageDictionaryDelta and reads
 * them back in the same order with ReadMessageDictionaryDelta, so writer and reader must agree
 * exactly on order and bit positions.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using Newtonsoft.Json;
using Gravity.DataBinding;

namespace Gravity.DOB
{
/// <summary>
/// Two tracked fields: ItemID on mask 1 and Level on mask 2.
/// </summary>
[MessageCodeGeneration(true, true)]
public class PickUpItem : MarkableObject, IMessage, INotifyPropertyChanged, INetworkObject
{
    private string itemID;
    private int level;

    public string ItemID
    {
        get { return itemID; }
        // Index 0 given to SetProperty lines up with mask 1 in Serialize, and index 1 for Level
        // lines up with mask 2. A new field needs the next index and the next power-of-two mask in
        // both Serialize and Deserialize. PropertyChanged is raised on every set.
        set { this.SetProperty(ref itemID, in value, 0); NotifyPropertyChanged(nameof(ItemID)); }
    }
    public int Level
    {
        get { return level; }
        set { this.SetProperty(ref level, in value, 1); NotifyPropertyChanged(nameof(Level)); }
    }

    public void Serialize(NetBuffer buffer)
    {
        // The flags are cast to one byte, so only the lowest eight bits are sent. Example: if only
        // Level was set, the byte is 2 and a single int follows.
        buffer.Write((byte)dirtyFlags);
        if ((dirtyFlags & 1) != 0)
        {
            buffer.Write(this.ItemID);
        }
        if ((dirtyFlags & 2) != 0)
        {
            buffer.Write(this.Level);
        }
        // Cleared after writing, so a second call with no new sets writes only a zero byte.
        dirtyFlags = 0;
    }

    public void Deserialize(NetBuffer buffer)
    {
        // Fields whose bit is clear keep their current value, so the object is updated in place.
        // For example, flags 1 changes only ItemID.
        int flags = buffer.ReadByte();
        if ((flags & 1) != 0)
        {
            this.ItemID = buffer.ReadString();
        }
        if ((flags & 2) != 0)
        {
            // Assigning through the setter rather than the field raises PropertyChanged for each
            // received field, so bound listeners see the update.
            this.Level = buffer.ReadInt32();
        }
    }

    /// <summary>
    /// Invoked with the sender and the property name; the null check skips the call when nothing is
    /// subscribed.
    /// </summary>
    public event Action<object, string> PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, propertyName);
    }
}

[MessageCodeGeneration(true, true)]
public class InventoryMessage : MarkableObject, IMessage, INotifyPropertyChanged
{
    /// <summary>
    /// Each public collection is paired with an underscore-prefixed collection that Serialize
    /// passes alongside it to WriteMessageDictionaryDelta; Deserialize reads only into the public
    /// ones.
    /// </summary>
    private ObservableDictionary<string, CharacterItem> characterItems = new ObservableDictionary<string, CharacterItem>();
    private ObservableDictionary<string, FragmentItem> fragmentItems = new ObservableDictionary<string, FragmentItem>();
    private ObservableDictionary<string, CardItem> cardItems = new ObservableDictionary<string, CardItem>();
    private ObservableDictionary<string, AdsPowerUpItem> adPowerUpItemItems = new ObservableDictionary<string, AdsPowerUpItem>();
    private ObservableDictionary<string, PetItem> petItems = new ObservableDictionary<string, PetItem>();
    private Dictionary<string, CharacterItem> _characterItems = new Dictionary<string, CharacterItem>();
    private Dictionary<string, FragmentItem> _fragmentItems = new Dictionary<string, FragmentItem>();
    private Dictionary<string, CardItem> _cardItems = new Dictionary<string, CardItem>();
    private Dictionary<string, AdsPowerUpItem> _adPowerUpItemItems = new Dictionary<string, AdsPowerUpItem>();
    private ObservableDictionary<string, PetItem> _petItems = new ObservableDictionary<string, PetItem>();

    /// <summary>
    /// Getter-only properties, so the collection objects are fixed at construction and change only
    /// through their contents.
    /// </summary>
    public ObservableDictionary<string, CharacterItem> CharacterItems { get { return characterItems; } }
    public ObservableDictionary<string, FragmentItem> FragmentItems { get { return fragmentItems; } }
    public ObservableDictionary<string, CardItem> CardItems { get { return cardItems; } }
    public ObservableDictionary<string, AdsPowerUpItem> AdPowerUpItemItems { get { return adPowerUpItemItems; } }
    public ObservableDictionary<string, PetItem> PetItems { get { return petItems; } }

    public void Serialize(NetBuffer buffer)
    {
        // Cleared first, because this type writes no flag byte; what gets sent comes from the
        // dictionary pairs.
        dirtyFlags = 0;
        // The order of these five calls is the wire order. Deserialize reads in the same order, so
        // reordering one side breaks the other.
        buffer.WriteMessageDictionaryDelta(characterItems, _characterItems);
        buffer.WriteMessageDictionaryDelta(fragmentItems, _fragmentItems);
        buffer.WriteMessageDictionaryDelta(cardItems, _cardItems);
        buffer.WriteMessageDictionaryDelta(adPowerUpItemItems, _adPowerUpItemItems);
        buffer.WriteMessageDictionaryDelta(petItems, _petItems);
    }

    public void Deserialize(NetBuffer buffer)
    {
        // Entries are applied to the existing public dictionaries, which keeps their observers
        // attached; the underscore collections are not touched here.
        buffer.ReadMessageDictionaryDelta(characterItems);
        buffer.ReadMessageDictionaryDelta(fragmentItems);
        buffer.ReadMessageDictionaryDelta(cardItems);
        buffer.ReadMessageDictionaryDelta(adPowerUpItemItems);
        buffer.ReadMessageDictionaryDelta(petItems);
    }

    public event Action<object, string> PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, propertyName);
    }
}

/// <summary>
/// Same layout as PickUpItem, but with Count in place of Level: ItemID on mask 1 and Count on mask
/// 2.
/// </summary>
[MessageCodeGeneration(true, true)]
public class PowerUpItem : MarkableObject, IMessage, INotifyPropertyChanged, INetworkObject
{
    private string itemID;
    private int count;

    public string ItemID
    {
        get { return itemID; }
        set { this.SetProperty(ref itemID, in value, 0); NotifyPropertyChanged(nameof(ItemID)); }
    }
    public int Count
    {
        get { return count; }
        set { this.SetProperty(ref count, in value, 1); NotifyPropertyChanged(nameof(Count)); }
    }

    public void Serialize(NetBuffer buffer)
    {
        // Example: after only Count is set, the byte is 2 and one int follows.
        buffer.Write((byte)dirtyFlags);
        if ((dirtyFlags & 1) != 0)
        {
            buffer.Write(this.ItemID);
        }
        if ((dirtyFlags & 2) != 0)
        {
            buffer.Write(this.Count);
        }
        dirtyFlags = 0;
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
            // Applied through the setter, so a received Count also raises PropertyChanged.
            this.Count = buffer.ReadInt32();
        }
    }

    public event Action<object, string> PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, propertyName);
    }
}

/// <summary>
/// Three tracked fields on masks 1, 2 and 4; IsNew is written as a boolean and read back with
/// ReadBoolean.
/// </summary>
[MessageCodeGeneration(true, true)]
public class CharacterItem : MarkableObject, IMessage, INotifyPropertyChanged, INetworkObject
{
    private string itemID;
    private int level;
    private bool isNew;

    public string ItemID
    {
        get { return itemID; }
        set { this.SetProperty(ref itemID, in value, 0); NotifyPropertyChanged(nameof(ItemID)); }
    }
    public int Level
    {
        get { return level; }
        set { this.SetProperty(ref level, in value, 1); NotifyPropertyChanged(nameof(Level)); }
    }
    public bool IsNew
    {
        get { return isNew; }
        set { this.SetProperty(ref isNew, in value, 2); NotifyPropertyChanged(nameof(IsNew)); }
    }

    public void Serialize(NetBuffer buffer)
    {
        buffer.Write((byte)dirtyFlags);
        if ((dirtyFlags & 1) != 0)
        {
            buffer.Write(this.ItemID);
        }
        if ((dirtyFlags & 2) != 0)
        {
            buffer.Write(this.Level);
        }
        // Example: if Level and IsNew were set, the flag byte is 6, followed by the int and then
        // the boolean.
        if ((dirtyFlags & 4) != 0)
        {
            buffer.Write(this.IsNew);
        }
        dirtyFlags = 0;
    }

    public void Deserialize(NetBuffer buffer)
    {
        // Reads in the same mask order that Serialize writes; if the order differed, an int would
        // be read where a string or boolean was written.
        int flags = buffer.ReadByte();
        if ((flags & 1) != 0)
        {
            this.ItemID = buffer.ReadString();
        }
        if ((flags & 2) != 0)
        {
            this.Level = buffer.ReadInt32();
        }
        if ((flags & 4) != 0)
        {
            this.IsNew = buffer.ReadBoolean();
        }
    }

    public event Action<object, string> PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, propertyName);
    }
}

/// <summary>
/// Five tracked fields on masks 1 through 16, leaving three spare bits (32, 64, 128) in the byte. A
/// ninth field would need mask 256, which the byte cast would drop.
/// </summary>
[MessageCodeGeneration(true, true)]
public class MechaItem : MarkableObject, IMessage, INotifyPropertyChanged, INetworkObject
{
    private string itemID;
    private int level;
    private int starLevel;
    private bool isNew;
    private int runesLevel;

    public string ItemID
    {
        get { return itemID; }
        set { this.SetProperty(ref itemID, in value, 0); NotifyPropertyChanged(nameof(ItemID)); }
    }
    public int Level
    {
        get { return level; }
        set { this.SetProperty(ref level, in value, 1); NotifyPropertyChanged(nameof(Level)); }
    }
    public int StarLevel
    {
        get { return starLevel; }
        set { this.SetProperty(ref starLevel, in value, 2); NotifyPropertyChanged(nameof(StarLevel)); }
    }
    public bool IsNew
    {
        get { return isNew; }
        set { this.SetProperty(ref isNew, in value, 3); NotifyPropertyChanged(nameof(IsNew)); }
    }
    public int RunesLevel
    {
        get { return runesLevel; }
        set { this.SetProperty(ref runesLevel, in value, 4); NotifyPropertyChanged(nameof(RunesLevel)); }
    }

    public void Serialize(NetBuffer buffer)
    {
        buffer.Write((byte)dirtyFlags);
        if ((dirtyFlags & 1) != 0)
        {
            buffer.Write(this.ItemID);
        }
        if ((dirtyFlags & 2) != 0)
        {
            buffer.Write(this.Level);
        }
        if ((dirtyFlags & 4) != 0)
        {
            buffer.Write(this.StarLevel);
        }
        if ((dirtyFlags & 8) != 0)
        {
            buffer.Write(this.IsNew);
        }
        // Example: if StarLevel and RunesLevel were set, the flags are 4 + 16 = 20, followed by
        // two ints in that order.
        if ((dirtyFlags & 16) != 0)
        {
            buffer.Write(this.RunesLevel);
        }
        dirtyFlags = 0;
    }

    public void Deserialize(NetBuffer buffer)
    {
        // ItemID is read with ReadString to match Write(string), and the three int fields with
        // ReadInt32 in mask order.
        int flags = buffer.ReadByte();
        if ((flags & 1) != 0)
        {
            this.ItemID = buffer.ReadString();
        }
        if ((flags & 2) != 0)
        {
            this.Level = buffer.ReadInt32();
        }
        if ((flags & 4) != 0)
        {
            this.StarLevel = buffer.ReadInt32();
        }
        if ((flags & 8) != 0)
        {
            this.IsNew = buffer.ReadBoolean();
        }
        if ((flags & 16) != 0)
        {
            this.RunesLevel = buffer.ReadInt32();
        }
    }

    public event Action<object, string> PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, propertyName);
    }
}

    /// <summary>
    /// Same three-field layout as CharacterItem, with ItemID, Level and IsNew on masks 1, 2 and 4.
    /// </summary>
    [MessageCodeGeneration(true, true)]
    public class PetItem : MarkableObject, IMessage, INotifyPropertyChanged, INetworkObject
    {
        private string itemID;
        private int level;
        private bool isNew;

        public string ItemID
        {
            get { return itemID; }
            set { this.SetProperty(ref itemID, in value, 0); NotifyPropertyChanged(nameof(ItemID)); }
        }
        public int Level
        {
            get { return level; }
            set { this.SetProperty(ref level, in value, 1); NotifyPropertyChanged(nameof(Level)); }
        }
        public bool IsNew
        {
            get { return isNew; }
            set { this.SetProperty(ref isNew, in value, 2); NotifyPropertyChanged(nameof(IsNew)); }
        }

        public void Serialize(NetBuffer buffer)
        {
            // Example: a freshly set ItemID alone gives flag byte 1, followed by the string.
            buffer.Write((byte)dirtyFlags);
            if ((dirtyFlags & 1) != 0)
            {
                buffer.Write(this.ItemID);
            }
            if ((dirtyFlags & 2) != 0)
            {
                buffer.Write(this.Level);
            }
            if ((dirtyFlags & 4) != 0)
            {
                buffer.Write(this.IsNew);
            }
            dirtyFlags = 0;
        }

        public void Deserialize(NetBuffer buffer)
        {
            // Any bits above 4 in the received byte are ignored, since only masks 1, 2 and 4 are
            // tested.
            int flags = buffer.ReadByte();
            if ((flags & 1) != 0)
            {
                this.ItemID = buffer.ReadString();
            }
            if ((flags & 2) != 0)
            {
                this.Level = buffer.ReadInt32();
            }
            if ((flags & 4) != 0)
            {
                this.IsNew = buffer.ReadBoolean();
            }
        }

        public event Action<object, string> PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, propertyName);
        }
    }
}
