using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gravity.DataBinding
{
    /// <summary>
    /// A view over the item views of a CollectionBinding, keyed by item. Refresh shows only the
    /// views whose item passes Filter and orders them by Sort.
    /// </summary>
    public class CollectionView : ICollectionView
    {
        private Dictionary<object, GameObject> views;

        public CollectionView(string name, Dictionary<object, GameObject> views)
        {
            Name = name;
            this.views = views;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The number of items that pass Filter.
        /// </summary>
        public int Count
        {
            get { return views.Keys.Count(IsVisible); }
        }

        public event Action ViewChanged;

        public Predicate<object> Filter { get; set; }

        public Func<object, object, int> Sort { get; set; }

        public void Refresh()
        {
            foreach (var pair in views)
            {
                pair.Value.SetActive(IsVisible(pair.Key));
            }

            if (Sort != null)
            {
                var items = views.Keys.ToList();
                items.Sort((lhs, rhs) => Sort(lhs, rhs));
                for (int ix = 0; ix < items.Count; ++ix)
                {
                    views[items[ix]].transform.SetSiblingIndex(ix);
                }
            }

            if (ViewChanged != null)
            {
                ViewChanged();
            }
        }

        private bool IsVisible(object item)
        {
            return Filter == null || Filter(item);
        }
    }
}
