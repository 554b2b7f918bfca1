using System.Collections;

namespace Gravity.DataBinding
{
    /// <summary>
    /// What changed in an observable collection. Dictionaries carry KeyValuePair items.
    /// </summary>
    public class NotifyCollectionChangedEventArgs
    {
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList newItems, IList oldItems)
        {
            Action = action;
            NewItems = newItems;
            OldItems = oldItems;
        }

        public NotifyCollectionChangedAction Action { get; private set; }
        public IList NewItems { get; private set; }
        public IList OldItems { get; private set; }
    }
}
