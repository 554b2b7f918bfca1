/*
 * Wraps an InventoryMessageEx holding the player's character, fragment, card, ad power-up and pet
 * collections, each a string-keyed dictionary. Getters hand back the message's own dictionaries,
 * and setters pass a replacement dictionary through SetProperty with a store delegate and a
 * message key. The Add methods create entries on first use and then change them in place.
 * GetMessageBuffer serializes the whole message into a new network buffer.
 */
using System.Linq;

namespace Gravity.DOB
{
	public class Inventory : MarkableObject
	{
		private static readonly ILogger logger = new UnityLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private InventoryMessageEx message;

		/// <summary>
		/// The getter returns the live dictionary, so Add or Clear on it changes the message
		/// directly without the setter. Only assigning a whole new dictionary calls SetProperty.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, CharacterItem> CharacterItems
		{
			get
			{
				return message.CharacterItems;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<string, CharacterItem>>(message.CharacterItems, value, delegate(System.Collections.Generic.Dictionary<string, CharacterItem> x)
				{
					message.CharacterItems = x;
				}, enumMessageKey.CharacterItems);
			}
		}

		public System.Collections.Generic.Dictionary<string, FragmentItem> FragmentItems
		{
			get
			{
				return message.FragmentItems;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<string, FragmentItem>>(message.FragmentItems, value, delegate(System.Collections.Generic.Dictionary<string, FragmentItem> x)
				{
					message.FragmentItems = x;
				}, enumMessageKey.FragmentItems);
			}
		}

		public System.Collections.Generic.Dictionary<string, CardItem> CardItems
		{
			get
			{
				return message.CardItems;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<string, CardItem>>(message.CardItems, value, delegate(System.Collections.Generic.Dictionary<string, CardItem> x)
				{
					message.CardItems = x;
				}, enumMessageKey.CardItems);
			}
		}

		public System.Collections.Generic.Dictionary<string, AdsPowerUpItem> AdsPowerUpItems
		{
			get
			{
				return message.AdsPowerUpItems;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<string, AdsPowerUpItem>>(message.AdsPowerUpItems, value, delegate(System.Collections.Generic.Dictionary<string, AdsPowerUpItem> x)
				{
					message.AdsPowerUpItems = x;
				}, enumMessageKey.AdsPowerUpItems);
			}
		}

		public System.Collections.Generic.Dictionary<string, PetItem> PetItems
		{
			get
			{
				return message.PetItems;
			}
			set
			{
				this.SetProperty<System.Collections.Generic.Dictionary<string, PetItem>>(message.PetItems, value, delegate(System.Collections.Generic.Dictionary<string, PetItem> x)
				{
					message.PetItems = x;
				}, enumMessageKey.PetItems);
			}
		}

		public Inventory()
		{
			this.message = new InventoryMessageEx();
		}

		/// <summary>
		/// The duplicate test scans pet values by ItemID rather than by key. On a match it logs an
		/// error and leaves the inventory unchanged. Otherwise it adds a level-1 pet flagged as
		/// new, keyed by its ItemID.
		/// </summary>
		public void AddPet(PetItemData itemData)
		{
			var petItem = this.GetPetItemByItemID(itemData.ItemID);
			if (petItem != null)
			{
				logger.Error("Add duplicated pet {0}", itemData.ItemID);
			}
			else
			{
				petItem = new PetItem()
				{
					ItemID = itemData.ItemID,
					Level = 1,
					IsNew = true,
				};
				// Dictionary.Add throws if the key already exists. For entries added here the key
				// equals ItemID, so the scan above keeps this call from failing on a repeated ID.
				this.PetItems.Add(petItem.ItemID, petItem);
			}
		}

		/// <summary>
		/// Follows the same pattern as AddPet: a repeat is logged, and a new ID becomes a character
		/// flagged as new, with no level assigned.
		/// </summary>
		public void AddCharacter(CharacterItemData itemData)
		{
			var characterItem = this.GetCharacterItemByItemID(itemData.ItemID);
			if (characterItem != null)
			{
				logger.Error("Add duplicated character {0}", itemData.ItemID);
			}
			else
			{
				characterItem = new CharacterItem()
				{
					ItemID = itemData.ItemID,
					IsNew = true,
				};
				this.CharacterItems.Add(itemData.ItemID, characterItem);
			}
		}

		/// <summary>
		/// The entry is created with Count 0 the first time an ID is seen, even when amount is zero
		/// or negative, and the clamped amount is then added.
		/// </summary>
		public void AddFragment(FragmentItemData itemData, int amount)
		{
			var fragmentItem = this.GetFragmentItem(itemData.ItemID);
			if (fragmentItem == null)
			{
				fragmentItem = new FragmentItem()
				{
					ItemID = itemData.ItemID,
					Count = 0,
				};
				this.FragmentItems.Add(fragmentItem.ItemID, fragmentItem);
			}
			// Clamping makes this method only able to raise the count. Count 5 with amount -3
			// stays 5, and with amount 4 it becomes 9.
			amount = System.Math.Max(0, amount);
			var count = fragmentItem.Count + amount;
			fragmentItem.Count = count;
		}

		/// <summary>
		/// Works like AddFragment, but for cards.
		/// </summary>
		public void AddCardItem(CardItemData itemData, int amount)
		{
			var cardItem = this.GetCardItem(itemData.ItemID);
			if (cardItem == null)
			{
				cardItem = new CardItem()
				{
					ItemID = itemData.ItemID,
					Count = 0,
				};
				this.CardItems.Add(cardItem.ItemID, cardItem);
			}
			amount = System.Math.Max(0, amount);
			var count = cardItem.Count + amount;
			cardItem.Count = count;
		}

		/// <summary>
		/// Searches only the character dictionary by key, returning the CharacterItem or null.
		/// </summary>
		public INetworkObject GetItem(string itemID)
		{
			INetworkObject item = null;

			item = this.GetCharacterItem(itemID);
			if (item != null)
			{
				return item;
			}

			return item;
		}

		/// <summary>
		/// A key lookup through TryGetValue that returns null on a miss. A null itemID throws from
		/// the dictionary.
		/// </summary>
		public CharacterItem GetCharacterItem(string itemID)
		{
			CharacterItem item = null;
			if (!CharacterItems.TryGetValue(itemID, out item))
			{
				return null;
			}
			return item;
		}

		/// <summary>
		/// Scans every value and matches the stored ItemID, so its cost grows with the collection.
		/// Returns the first match or null.
		/// </summary>
		public CharacterItem GetCharacterItemByItemID(string itemID)
		{
			CharacterItem item = CharacterItems.Values.FirstOrDefault(x => x.ItemID == itemID);
			return item;
		}

		public PetItem GetPetItem(string itemID)
		{
			PetItem item = null;
			if (!PetItems.TryGetValue(itemID, out item))
			{
				return null;
			}
			return item;
		}

		public PetItem GetPetItemByItemID(string itemID)
		{
			PetItem item = PetItems.Values.FirstOrDefault(x => x.ItemID == itemID);
			return item;
		}

		public FragmentItem GetFragmentItem(string itemID)
		{
			FragmentItem item = null;
			if (!FragmentItems.TryGetValue(itemID, out item))
			{
				return null;
			}
			return item;
		}

		public CardItem GetCardItem(string itemID)
		{
			CardItem item = null;
			if (!CardItems.TryGetValue(itemID, out item))
			{
				return null;
			}
			return item;
		}

		public FragmentItem GetFragmentItemByItemID(string itemID)
		{
			FragmentItem item = FragmentItems.Values.FirstOrDefault(x => x.ItemID == itemID);
			return item;
		}

		/// <summary>
		/// Needs NetworkCore.Instance.Client to exist. Each call makes a new buffer and fills it
		/// through the message's own Serialize.
		/// </summary>
		public Lidgren.Network.NetBuffer GetMessageBuffer()
		{
			var buffer = NetworkCore.Instance.Client.CreateMessage();
			this.message.Serialize(buffer);
			return buffer;
		}

		/// <summary>
		/// Empties CharacterItems in place. Fragment, card, ad power-up and pet entries are left as
		/// they are.
		/// </summary>
		public void Clear()
		{
			this.CharacterItems.Clear();
		}
	}
}
