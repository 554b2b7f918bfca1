/*
 * Wraps a private List and raises CollectionChanged after each change, passing the affected items
 * as lists but never an index. Insert raises the same Add event as Add, so handlers cannot tell
 * where the item went, and Sort raises Move with a copy of the whole list in its new order. Reads
 * pass straight through and raise nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Gravity.DataBinding
{
    /// <summary>
    /// A list that raises CollectionChanged for every change: Add (also AddRange and Insert),
    /// Remove, Replace (indexer set), Move (Sort, with every item in the new order) and Reset (Clear).
    /// </summary>
    public class ObservableList<T> : IList<T>, INotifyCollectionChanged
    {
        private List<T> list = new List<T>();

        public event Action<object, NotifyCollectionChangedEventArgs> CollectionChanged;

        public T this[int index]
        {
            get { return list[index]; }
            // The old item is read first, so an out-of-range index throws here, before anything
            // changes or is raised.
            set
            {
                T old = list[index];
                list[index] = value;
                Raise(NotifyCollectionChangedAction.Replace, new List<T> { value }, new List<T> { old });
            }
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            list.Add(item);
            Raise(NotifyCollectionChangedAction.Add, new List<T> { item }, null);
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Copies the sequence once, so the items added and those in the event are the same
            // even for a lazy source; an empty sequence still raises Add with an empty list.
            var added = new List<T>(items);
            list.AddRange(added);
            Raise(NotifyCollectionChangedAction.Add, added, null);
        }

        public void Insert(int index, T item)
        {
            list.Insert(index, item);
            Raise(NotifyCollectionChangedAction.Add, new List<T> { item }, null);
        }

        public bool Remove(T item)
        {
            // Only the first equal item is removed; a miss returns false with no event.
            if (!list.Remove(item))
            {
                return false;
            }
            Raise(NotifyCollectionChangedAction.Remove, null, new List<T> { item });
            return true;
        }

        public void RemoveAt(int index)
        {
            // The item is captured before removal so the Remove event can report it.
            T old = list[index];
            list.RemoveAt(index);
            Raise(NotifyCollectionChangedAction.Remove, null, new List<T> { old });
        }

        public void Clear()
        {
            list.Clear();
            Raise(NotifyCollectionChangedAction.Reset, null, null);
        }

        public void Sort()
        {
            list.Sort();
            // Copies the list so the event's item list does not change with later edits.
            Raise(NotifyCollectionChangedAction.Move, new List<T>(list), null);
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        private void Raise(NotifyCollectionChangedAction action, IList newItems, IList oldItems)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, newItems, oldItems));
            }
        }
    }
}
