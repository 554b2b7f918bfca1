/*
 * Holds five string-keyed inventory dictionaries and writes or reads them on a Lidgren NetBuffer.
 * Each public dictionary has an underscored twin that is passed only to
 * WriteMessageDictionaryDelta alongside it. Serialize and Deserialize must name the five
 * collections in the same order for a buffer written by one to be read by the other. No shown
 * member here calls NotifyPropertyChanged.
 */
using System.Collections.Generic;
using Gravity.DataBinding;
using Lidgren.Network;

namespace Gravity.DOB
{
	[MessageCodeGeneration(true, true)]
	public class InventoryMessageEx : MarkableObject, IMessage, INotifyPropertyChanged
	{
		#region Fields

		private Dictionary<string, CharacterItem> characterItems;
		private Dictionary<string, FragmentItem> fragmentItems;
		private Dictionary<string, CardItem> cardItems;
		private Dictionary<string, AdsPowerUpItem> adsPowerUpItems;
		private Dictionary<string, PetItem> petItems;

		/// <summary>
		/// A second copy of each collection, created empty and never exposed; it is only handed to
		/// WriteMessageDictionaryDelta next to its public counterpart.
		/// </summary>
		private Dictionary<string, CharacterItem> _characterItems;
		private Dictionary<string, FragmentItem> _fragmentItems;
		private Dictionary<string, CardItem> _cardItems;
		private Dictionary<string, AdsPowerUpItem> _adsPowerUpItems;
		private Dictionary<string, PetItem> _petItems;

		#endregion Fields

		#region Properties

		/// <summary>
		/// The setter swaps only the public reference; the underscored twin is kept, and
		/// Deserialize passes whatever dictionary is assigned here.
		/// </summary>
		public Dictionary<string, CharacterItem> CharacterItems
		{
			get { return characterItems; }
			set { characterItems = value; }
		}

		public Dictionary<string, FragmentItem> FragmentItems
		{
			get { return fragmentItems; }
			set { fragmentItems = value; }
		}

		public Dictionary<string, CardItem> CardItems
		{
			get { return cardItems; }
			set { cardItems = value; }
		}

		public Dictionary<string, AdsPowerUpItem> AdsPowerUpItems
		{
			get { return adsPowerUpItems; }
			set { adsPowerUpItems = value; }
		}

		public Dictionary<string, PetItem> PetItems
		{
			get { return petItems; }
			set { petItems = value; }
		}

		#endregion Properties

		public InventoryMessageEx()
		{
			characterItems = new Dictionary<string, CharacterItem>();
			fragmentItems = new Dictionary<string, FragmentItem>();
			cardItems = new Dictionary<string, CardItem>();
			adsPowerUpItems = new Dictionary<string, AdsPowerUpItem>();
			petItems = new Dictionary<string, PetItem>();

			_characterItems = new Dictionary<string, CharacterItem>();
			_fragmentItems = new Dictionary<string, FragmentItem>();
			_cardItems = new Dictionary<string, CardItem>();
			_adsPowerUpItems = new Dictionary<string, AdsPowerUpItem>();
			_petItems = new Dictionary<string, PetItem>();
		}

		public void Serialize(NetBuffer buffer)
		{
			// There are no scalar fields, so the dirty flags are cleared without being written,
			// and the stream starts directly with the character dictionary.
			this.dirtyFlags = 0;
			buffer.WriteMessageDictionaryDelta(characterItems, _characterItems);
			buffer.WriteMessageDictionaryDelta(fragmentItems, _fragmentItems);
			buffer.WriteMessageDictionaryDelta(cardItems, _cardItems);
			buffer.WriteMessageDictionaryDelta(adsPowerUpItems, _adsPowerUpItems);
			buffer.WriteMessageDictionaryDelta(petItems, _petItems);

		}

		/// <summary>
		/// Reads in the same five-collection order that Serialize writes, so reordering either
		/// method alone desynchronises the stream. Only the current public dictionaries are passed,
		/// never the underscored ones.
		/// </summary>
		public void Deserialize(NetBuffer buffer)
		{
			buffer.ReadMessageDictionaryDelta(characterItems);
			buffer.ReadMessageDictionaryDelta(fragmentItems);
			buffer.ReadMessageDictionaryDelta(cardItems);
			buffer.ReadMessageDictionaryDelta(adsPowerUpItems);
			buffer.ReadMessageDictionaryDelta(petItems);
		}

		public event System.Action<object, string> PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, propertyName);
			}
		}
	}
}
