/*
 * An immutable key for an item, made of a type and an ID. It compares by value, so it can serve as
 * a dictionary key or be compared with ==.
 */
using System;
using Newtonsoft.Json;

namespace Gravity.DOB
{
    public class ItemReferenceData : IItemData, IEquatable<ItemReferenceData>
    {
        public ItemReferenceData(ItemType itemType, string itemID)
        {
            this.itemType = itemType;
            this.itemID = itemID;
        }

        public ItemType ItemType{ 
            get{
                return itemType;
            }
        }

        public string ItemID{ 
            get{ 
                return itemID; 
            } 
        }

		public bool Equals(ItemReferenceData other)
		{
			if(other==null){
				return false;
			}
			// Both type and ID must match, and the ID comparison is ordinal and case-sensitive.
			if(itemType.Equals(other.itemType) && itemID.Equals(other.itemID))
			{
				return true;
			}
			
			return false;
		}
		
		public override bool Equals (object obj)
		{
			if(obj==null)
			{
				return false;
			}
			// A subclass instance still passes this cast and is compared by type and ID.
			ItemReferenceData ir=obj as ItemReferenceData;
			if(ir==null)
			{
				return false;
			}
			
			return Equals(ir);
		}
		
		public override int GetHashCode ()
		{
			// XOR of both hashes; it agrees with Equals, since equal references share type and ID.
			return itemType.GetHashCode() ^ itemID.GetHashCode();
		}

		public static bool operator==(ItemReferenceData lhs, ItemReferenceData rhs)
		{
			// The casts to object avoid recursing into this operator. If either side is null,
			// object.Equals returns true only when both are null.
			if((object)lhs==null||(object)rhs==null)
			{
				return object.Equals(lhs,rhs);
			}
			return lhs.Equals(rhs);
		}
		
		public static bool operator!=(ItemReferenceData lhs, ItemReferenceData rhs)
		{
			if((object)lhs==null||(object)rhs==null)
			{
				return !object.Equals(lhs,rhs);
			}
			return !lhs.Equals(rhs);
		}
		
		public override string ToString ()
		{
			return string.Format ("[ItemReferenceData: ItemType={0}, ItemID={1}]", itemType, itemID);
		}

        ItemType itemType;
        string itemID;
    }
}
