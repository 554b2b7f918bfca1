/*
 * A process-wide registry keyed by collection. It holds the views made for each collection and one
 * combined callback per collection. It notifies the callback when a view is added or removed, and
 * replays existing views to a callback when it is added.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Tells whoever watches a collection about the collection views made for it: a callback hears
    /// (view, true) when a view is added, also for views that exist when it is added, and
    /// (view, false) when one is removed.
    /// </summary>
    public class CollectionViewSource
    {
        /// <summary>
        /// Created eagerly as a plain object, not a MonoBehaviour, so it is not tied to any scene.
        /// </summary>
        private static CollectionViewSource instance = new CollectionViewSource();

        public static CollectionViewSource Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Keys are matched by the collection's own equality, which for most collections is
        /// reference identity.
        /// </summary>
        private Dictionary<IEnumerable, List<ICollectionView>> views = new Dictionary<IEnumerable, List<ICollectionView>>();
        private Dictionary<IEnumerable, Action<ICollectionView, bool>> callbacks = new Dictionary<IEnumerable, Action<ICollectionView, bool>>();

        public void AddCollectionView(IEnumerable itemsSource, ICollectionView view)
        {
            List<ICollectionView> list;
            if (!views.TryGetValue(itemsSource, out list))
            {
                list = new List<ICollectionView>();
                views.Add(itemsSource, list);
            }
            list.Add(view);
            // The view is stored before notifying, so a callback that queries the registry already
            // sees it.
            Notify(itemsSource, view, true);
        }

        public void RemoveCollectionView(IEnumerable itemsSource, ICollectionView view)
        {
            List<ICollectionView> list;
            // An unknown collection or view returns without any callback.
            if (!views.TryGetValue(itemsSource, out list) || !list.Remove(view))
            {
                return;
            }
            if (list.Count == 0)
            {
                // A collection's entry is dropped once its last view goes.
                views.Remove(itemsSource);
            }
            Notify(itemsSource, view, false);
        }

        public void AddCallback(IEnumerable itemsSource, Action<ICollectionView, bool> callback)
        {
            Action<ICollectionView, bool> current;
            callbacks.TryGetValue(itemsSource, out current);
            // Delegates are combined; with no existing callback, null plus callback gives just
            // callback. Adding the same callback twice makes it fire twice.
            callbacks[itemsSource] = current + callback;

            List<ICollectionView> list;
            if (views.TryGetValue(itemsSource, out list))
            {
                foreach (var view in list)
                {
                    // Only the newly added callback hears the existing views; earlier callbacks
                    // are not called again.
                    callback(view, true);
                }
            }
        }

        public void RemoveCallback(IEnumerable itemsSource, Action<ICollectionView, bool> callback)
        {
            Action<ICollectionView, bool> current;
            if (!callbacks.TryGetValue(itemsSource, out current))
            {
                return;
            }
            // Subtraction removes the last matching occurrence and gives null once no handler is
            // left, so the entry is then dropped.
            current -= callback;
            if (current == null)
            {
                callbacks.Remove(itemsSource);
            }
            else
            {
                callbacks[itemsSource] = current;
            }
        }

        private void Notify(IEnumerable itemsSource, ICollectionView view, bool added)
        {
            Action<ICollectionView, bool> callback;
            if (callbacks.TryGetValue(itemsSource, out callback))
            {
                callback(view, added);
            }
        }
    }
}
