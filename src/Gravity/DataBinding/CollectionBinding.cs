/*
 * Binds a view to an enumerable, taken either from the source itself or from a named property of
 * it, and creates one GameObject per item through the factory. Item-to-object pairs are kept in a
 * dictionary. Bind attaches collection-change and property-change handlers, builds the items and
 * registers an optional collection view, and Unbind undoes those steps. Collection-change events
 * become add, remove, replace, move or reset operations on the dictionary and on sibling order,
 * and the view is then refreshed. A property change that yields a different enumerable rebuilds
 * everything through ChangeItemsSource.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gravity.DataBinding
{
	public class CollectionBinding : IBinding
	{
		// Source
		object source = null;

		// Source Path (Optional)
		string sourcePath = null;

		// Binding Collection
		IEnumerable itemsSource = null;

		// Binding Factory
		IViewFactory factory = null;

		// Collection View
		ICollectionView collectionView = null;

		// Collection Item Pair (Binding Object - Created Object)
		Dictionary<object, GameObject> bindingDictionary = null;
		/// <summary>
		/// A null sourcePath makes BindToProperty false, so Bind treats the source object itself as
		/// the collection.
		/// </summary>
		public CollectionBinding(string sourcePath,IViewFactory factory)
		{
			this.sourcePath = sourcePath;
			this.factory = factory;
			bindingDictionary = new Dictionary<object, GameObject> ();
		}

		public override string ToString ()
		{
			// The hash code is printed as eight hex digits, for example 255 becomes "000000FF".
			return string.Format ("CollectionBinding ({0:X8})", this.GetHashCode ());
		}

		public bool BindToProperty
		{
			get
			{
				return sourcePath != null;
			}
		}

		public bool IsBinded
		{
			get
			{
				return itemsSource != null;
			}
		}

		public void Bind(object source)
		{
			// Rebinding first tears down the old handlers and view objects, so none stay attached
			// to the previous source.
			if (IsBinded) { Unbind (); }

			object obj = null;
			if (BindToProperty) {
				obj = BindingUtility.GetPropertyValue (source, sourcePath);
			} else {
				obj = source;
			}

			IEnumerable enumerable = obj as IEnumerable;
			// A non-enumerable value stores nothing, so IsBinded stays false after this return.
			if (enumerable == null) {
				Debug.LogErrorFormat ("Source {0} is not IEnumerable object.", obj);
				return;
			}
		
			// Both fields are set before the handlers and CreateCollection run, because those
			// steps read them.
			this.source = source;
			itemsSource = enumerable;

			var notifyCollection = itemsSource as INotifyCollectionChanged;
			if(notifyCollection != null)
			{
				// Add Collection Changed Event Handler
				notifyCollection.CollectionChanged += OnCollectionChanged;
			}

			if (BindToProperty) {
				var npc = source as INotifyPropertyChanged;
				if (npc != null) {
					// Add Property Changed Event Handler
					npc.PropertyChanged += OnPropertyChanged;
				}
			}

			// Collection Setup
			CreateCollection();

			// Collection View Setup
			if(collectionView != null)
			{
				CollectionViewSource.Instance.AddCollectionView(itemsSource, collectionView);
			}
		}

		public void Unbind()
		{
			// Unbind reads source and itemsSource to detach its handlers, which is why they are
			// cleared only at the end.
			if (!IsBinded) { return ; }

			var notifyCollection = itemsSource as INotifyCollectionChanged;
			if(notifyCollection != null)
			{
				// Remove Collection Changed Event Handler
				notifyCollection.CollectionChanged -= OnCollectionChanged;
			}

			if (BindToProperty) {
				var npc = source as INotifyPropertyChanged;
				if (npc != null) {
					// Remove Property Changed Event Handler
					npc.PropertyChanged -= OnPropertyChanged;
				}
			}

			// Clear Collection
			ClearCollection();

			// Collection View Remove
			if(collectionView != null)
			{
				CollectionViewSource.Instance.RemoveCollectionView(itemsSource, collectionView);
			}

			source = null;
			itemsSource = null;
		}

		// Create Collection View
		private void CreateCollection()
		{
			AddItems (itemsSource);
			RefreshView ();
		}
		// Clear Collection
		private void ClearCollection()
		{
			// Items will be empty...
			ResetItems ();
			RefreshView ();
		}

		/// <summary>
		/// The old collection is detached, cleared and unregistered from the view before the field
		/// is replaced, so every cleanup step still sees the old instance.
		/// </summary>
		private void ChangeItemsSource(IEnumerable newItemsSource)
		{
			// Remove Collection Changed Event Handler
			var notifyCollection = itemsSource as INotifyCollectionChanged;
			if (notifyCollection != null) {
				notifyCollection.CollectionChanged -= OnCollectionChanged;
			}

			ClearCollection ();

			// Collection View Remove
			if (collectionView != null) {
				CollectionViewSource.Instance.RemoveCollectionView (itemsSource, collectionView);
			}

			// Change
			itemsSource = newItemsSource;
			notifyCollection = itemsSource as INotifyCollectionChanged;
			if (notifyCollection != null) {
				// Add Collection Changed Event Handler
				notifyCollection.CollectionChanged += OnCollectionChanged;
			}		
			CreateCollection ();

			// Collection View Setup
			if (collectionView != null) {
				CollectionViewSource.Instance.AddCollectionView (itemsSource, collectionView);
			}
		}

		// Listening Source.Path
		// This processing occurred only sourcePath is not null.
		private void OnPropertyChanged(object sender, string propertyName)
		{
			if (!BindToProperty) {
				Debug.LogWarning ("Invalid event handler");
				return;
			}

			// Events are handled only when they come from the currently bound source.
			if (sender != source) {
				Debug.LogWarningFormat ("Invalid sender {0}:{1}", sender, sender.GetHashCode ());
				return;
			}

			if (sourcePath != propertyName) {
				return;
			}

			IEnumerable enumerable = BindingUtility.GetPropertyValue (source, sourcePath) as IEnumerable;
			// If the property now holds null or a non-enumerable value, the whole binding is
			// dropped.
			if (enumerable == null) {
				Unbind ();
				return;
			}
			// When the property still holds the same instance, nothing is rebuilt here, because
			// changes to its contents arrive through OnCollectionChanged.
			if (itemsSource != enumerable) {
				ChangeItemsSource (enumerable);
			}
		}


		// The following processing is accepted only collection change event.
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch(e.Action)
			{
			case NotifyCollectionChangedAction.Add:
				AddItems(e.NewItems);
				break;
			case NotifyCollectionChangedAction.Remove:
				RemoveItems(e.OldItems);
				break;
			case NotifyCollectionChangedAction.Replace:
				ReplaceItems(e.OldItems, e.NewItems);
				break;
			case NotifyCollectionChangedAction.Move:
				MoveItems(e.NewItems);
				break;
			case NotifyCollectionChangedAction.Reset:
				ResetItems();
				break;
			default:
				// An action outside the five handled cases throws, and RefreshView is then
				// skipped.
				throw new System.ArgumentException("Unhandled action " + e.Action);
			}

			// Refresh View
			RefreshView();
		}
		// Add New Item
		private void AddItems(IEnumerable collection)
		{
			foreach (var item in collection) {
				var obj = factory.CreateViewItem ();
				// An item whose view object is null gets no dictionary entry, so removing that
				// item later logs "Unknown item".
				if (obj == null) {
					continue;
				}
				var dc = obj.GetComponent<IDataContext> ();
				dc.Source = item;
				// Dictionary.Add throws when an equal item is already present or the item is null.
				bindingDictionary.Add (item, obj);
			}
		}
		// Remove Item
		private void RemoveItems(IEnumerable oldItems)
		{
			foreach (var item in oldItems) {
				GameObject obj;
				if (!bindingDictionary.TryGetValue (item, out obj)) {
					Debug.LogErrorFormat ("Unknown item {0}", item);
					continue;
				}
					
				var dc = obj.GetComponent<IDataContext> ();
				// The item is detached from its view object before that object is handed back to
				// the factory.
				dc.Source = null;
				factory.ReleaseViewItem (obj);
				bindingDictionary.Remove (item);
			}		
		}
		// All Items will remove from collection
		private void ResetItems()
		{
			// Entries are only released inside the loop, because changing a dictionary while
			// enumerating it throws. The dictionary is emptied after the loop.
			foreach (var kvp in bindingDictionary) {
				var obj = kvp.Value;
				var dc = obj.GetComponent<IDataContext> ();
				dc.Source = null;
				factory.ReleaseViewItem (obj);
			}

			// Reset View Item (Only ControlView)
			if (factory is ConstantContainerControlBinder) {
				(factory as ConstantContainerControlBinder).ResetViewItem ();
			}

			bindingDictionary.Clear ();
		}

		// Get Sibiling Index of All item.
		private List<int> GetItemIndex(IList items)
		{
			var indexList = new List<int>();
			foreach (var item in items) {
				GameObject obj;
				if (!bindingDictionary.TryGetValue (item, out obj)) {
					Debug.LogErrorFormat ("Unknown item {0}", item);
					continue;
				}
				// The view object's current position among its siblings is recorded for each old
				// item found in the dictionary.
				var index = obj.transform.GetSiblingIndex ();
				indexList.Add (index);
			}
			return indexList;
		}
		// Set Sibiling Index of All item using indexList
		private void SetItemIndex(IList items, List<int> indexList)
		{
			int ix = 0;
			foreach (var item in items) {
				GameObject obj;
				if (!bindingDictionary.TryGetValue (item, out obj)) {
					Debug.LogErrorFormat ("Unknown item {0}", item);
					continue;
				}
				// ix advances only for found items, so indexes pair with the new items by
				// position. For example, if old A and B sat at 3 and 5, new C goes to 3 and new D
				// goes to 5.
				var index = indexList [ix++];
				obj.transform.SetSiblingIndex (index);
			}
		}

		// Replace item into old item location on View.
		private void ReplaceItems(IList oldItems, IList newItems)
		{
			// Indexes must be read before RemoveItems, because that call drops the dictionary
			// entries they are read through.
			var indexList = GetItemIndex (oldItems);
			RemoveItems (oldItems);
			AddItems (newItems);
			SetItemIndex (newItems, indexList);
		}

		// Move item to new item location on View
		private void MoveItems(IList newItems)
		{
			// The moved items are placed at sibling positions counting from 0 in their listed
			// order, so moving [X, Y] puts X at 0 and Y at 1.
			int index = 0;
			foreach (var item in newItems) {
				GameObject obj;
				if (!bindingDictionary.TryGetValue (item, out obj)) {
					Debug.LogErrorFormat ("Unknown item {0}", item);
					continue;
				}
				obj.transform.SetSiblingIndex (index++);
			}
		}

		public void InitCollectionView(string name)
		{
			// The view shares this dictionary instance, so it sees later item changes. Bind
			// registers the view only if this method ran first.
			collectionView = new CollectionView(name, bindingDictionary);
		}
		private void RefreshView()
		{
			// Without a collection view, refreshing does nothing.
			if (collectionView == null) {
				return;
			}
			collectionView.Refresh ();
		}
	}
}
