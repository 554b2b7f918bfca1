/*
 * Wraps a private Dictionary and raises CollectionChanged after each change, with NewItems or
 * OldItems as a one-item array holding a KeyValuePair. Reads go straight to the inner dictionary
 * and raise nothing. Each event is raised after the dictionary has changed, so handlers already
 * see the new state. Clear raises Reset with both lists null, so a handler has nothing to diff and
 * must rebuild from the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Gravity.DataBinding
{
    /// <summary>
    /// A dictionary that raises CollectionChanged for every change, with KeyValuePair items: Add,
    /// Replace (indexer set of a present key), Remove and Reset (Clear).
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged
    {
        /// <summary>
        /// Holds every entry; each changing member updates it before calling Raise.
        /// </summary>
        private Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        public event Action<object, NotifyCollectionChangedEventArgs> CollectionChanged;

        public TValue this[TKey key]
        {
            get { return dictionary[key]; }
            // Setting a present key raises Replace with both pairs for that key, e.g. d["a"] = 2
            // over 1 gives NewItems [(a, 2)] and OldItems [(a, 1)]; a missing key goes through Add
            // and raises Add instead.
            set
            {
                TValue old;
                if (dictionary.TryGetValue(key, out old))
                {
                    dictionary[key] = value;
                    Raise(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old));
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        public ICollection<TKey> Keys
        {
            get { return dictionary.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return dictionary.Values; }
        }

        public int Count
        {
            get { return dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws here, before Raise, so a failed add raises no event.
            dictionary.Add(key, value);
            Raise(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value), null);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            TValue old;
            // A missing key returns false with no event; the old value is read first so the Remove
            // event can carry it.
            if (!dictionary.TryGetValue(key, out old))
            {
                return false;
            }
            dictionary.Remove(key);
            Raise(NotifyCollectionChangedAction.Remove, null, new KeyValuePair<TKey, TValue>(key, old));
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both key and value match; a pair with the right key but another
            // value leaves the entry and returns false.
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            dictionary.Clear();
            Raise(NotifyCollectionChangedAction.Reset, null, null);
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return dictionary.GetEnumerator();
        }

        /// <summary>
        /// Each item is wrapped in a one-element object array; a boxed KeyValuePair is never null,
        /// so only the explicit null arguments give null lists.
        /// </summary>
        private void Raise(NotifyCollectionChangedAction action, object newItem, object oldItem)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action,
                    newItem == null ? null : new[] { newItem }, oldItem == null ? null : new[] { oldItem }));
            }
        }
    }
}
