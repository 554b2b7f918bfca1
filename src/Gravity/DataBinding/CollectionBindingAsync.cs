/*
 * Keeps one view GameObject per element of an enumerable, which is either the bound object itself
 * or one of its properties, and keeps those views in step with change events. Bind resolves the
 * enumerable, subscribes to its collection-change events and, when bound to a property, to the
 * owner's property-change events, then queues view creation. Additions, removals, replacements and
 * Reset clears are queued through AsyncBindingController.Instance.RunAsync, while moves and the
 * clears done by Unbind and ChangeItemsSource run at once. Every handler reads and updates
 * bindingDictionary, the map from model to view, and views are created by and released back to
 * factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gravity.DataBinding {
    public class CollectionBindingAsync : IBinding {

        /// <summary>
        /// Kept so Unbind can unsubscribe from it and OnPropertyChanged can check the sender and
        /// re-read the property.
        /// </summary>
        private object source;
        private string sourcePath;
        private IEnumerable itemsSource;
        private IViewFactory factory;
   
        /// <summary>
        /// Keyed by the model objects themselves, so a model that appears twice makes
        /// Dictionary.Add throw in DoAddItem.
        /// </summary>
        private Dictionary<object, GameObject> bindingDictionary;

        /// <summary>
        /// A null sourcePath makes BindToProperty false, so Bind uses the object it is given as the
        /// collection.
        /// </summary>
        public CollectionBindingAsync(string sourcePath, IViewFactory factory) {
            this.sourcePath = sourcePath;
            this.factory = factory;
            this.bindingDictionary = new Dictionary<object, GameObject>();
        }

        public override string ToString() {
            // Formats the hash as eight hex digits; a hash of 255 gives "CollectionBinding
            // (000000FF)".
            return string.Format("CollectionBinding ({0:X8})", GetHashCode());
        }

        public bool BindToProperty {
            get { return (sourcePath != null); }
        }

        public bool IsBinded {
            get { return (itemsSource != null); }
        }

        /// <summary>
        /// Rebinding first unbinds. If the resolved value is not IEnumerable, the error is logged
        /// and the binding stays unbound.
        /// </summary>
        public void Bind(object source) {
            if (IsBinded) {
                Unbind();
            }
            object newItemsSource;
            if (BindToProperty) {
                newItemsSource = BindingUtility.GetPropertyValue(source, sourcePath);
            }
            else {
                newItemsSource = source;
            }
            IEnumerable s = newItemsSource as IEnumerable;
            if (s == null) {
                Debug.LogErrorFormat("Source {0} is not IEnumerable object.", newItemsSource);
                return;
            }
            // Assigned only after validation, so IsBinded stays false when the value is rejected.
            this.source = source;
            itemsSource = s;

            INotifyCollectionChanged collection = itemsSource as INotifyCollectionChanged;
            if (collection != null) {
                collection.CollectionChanged += OnCollectionChanged;
            }

            if (BindToProperty) {
                INotifyPropertyChanged propertySource = source as INotifyPropertyChanged;
                if (propertySource != null) {
                    propertySource.PropertyChanged += OnPropertyChanged;
                }
            }

            // Creation is queued, so bindingDictionary can still be empty when Bind returns.
            CreateCollection();
        }

        public void Unbind() {
            if (!IsBinded) {
                return;
            }

            INotifyCollectionChanged collection = itemsSource as INotifyCollectionChanged;
            if (collection != null) {
                collection.CollectionChanged -= OnCollectionChanged;
            }

            if (BindToProperty) {
                INotifyPropertyChanged propertySource = source as INotifyPropertyChanged;
                if (propertySource != null) {
                    propertySource.PropertyChanged -= OnPropertyChanged;
                }
            }

            ClearCollection();
            source = null;
            itemsSource = null;
        }

        private void CreateCollection() {
            AddItems(itemsSource);
        }

        /// <summary>
        /// Runs synchronously and releases only views already recorded in bindingDictionary.
        /// </summary>
        private void ClearCollection() {
            foreach (KeyValuePair<object, GameObject> pair in bindingDictionary) {
                GameObject item = pair.Value;
                IDataContext viewItemDataContext = item.GetComponent<IDataContext>();
                // The view's data context is detached before the factory takes the view back, so a
                // reused view does not keep showing the old model.
                viewItemDataContext.Source = null;
                factory.ReleaseViewItem(item);
            }

            // A ConstantContainerControlBinder factory also gets ResetViewItem once every view has
            // been released.
            if (factory is ConstantContainerControlBinder) {
                (factory as ConstantContainerControlBinder).ResetViewItem();
            }
            bindingDictionary.Clear();
        }

        /// <summary>
        /// The steps run in order: unsubscribe from the old collection, clear its views, swap,
        /// subscribe to the new one, rebuild, so no events from the old collection reach the new
        /// views.
        /// </summary>
        private void ChangeItemsSource(IEnumerable newItemsSource) {

            INotifyCollectionChanged collection = itemsSource as INotifyCollectionChanged;
            if (collection != null) {
                collection.CollectionChanged -= OnCollectionChanged;
            }

            ClearCollection();

            itemsSource = newItemsSource;

            collection = itemsSource as INotifyCollectionChanged;
            if (collection != null) {
                collection.CollectionChanged += OnCollectionChanged;
            }

            CreateCollection();

        }

        /// <summary>
        /// Changes to any other property are ignored. If the property's new value is not
        /// IEnumerable, null included, the whole binding is unbound.
        /// </summary>
        private void OnPropertyChanged(object sender, string propertyName) {
            if (!BindToProperty) {
                Debug.LogWarning("Invalid event handler");
                return;
            }
            if (sender != source) {
                Debug.LogWarningFormat("Invalid sender {0}:{1}", sender, sender.GetHashCode());
                return;
            }
            if (sourcePath != propertyName) {
                return;
            }
            IEnumerable newItemsSource = BindingUtility.GetPropertyValue(source, sourcePath) as IEnumerable;
            if (newItemsSource == null) {
                Debug.LogErrorFormat("Source {0} is not IEnumerable object.", newItemsSource);
                Unbind();
                return;
            }
            // This is a reference comparison, so assigning the same instance again leaves the
            // existing views untouched.
            if (itemsSource != newItemsSource) {
                ChangeItemsSource(newItemsSource);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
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
                    // Only NewItems is passed; MoveItems reorders existing views and creates none.
                    MoveItems(e.NewItems);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset is queued behind any earlier queued work and only clears views; none
                    // are recreated from itemsSource here.
                    AsyncBindingController.Instance.RunAsync(this, () => ClearCollection());
                    break;

                default:
                    throw new ArgumentException("Unhandled action " + e.Action);
            }
        }

        private void DoAddItem(object model) {
            GameObject item = factory.CreateViewItem();

            IDataContext viewItemDataContext = item.GetComponent<IDataContext>();
            viewItemDataContext.Source = model;

            // Throws if the model is already a key.
            bindingDictionary.Add(model, item);
        }

        private void DoRemoveItem(object model) {
            GameObject item;
            if (!bindingDictionary.TryGetValue(model, out item)) {
                Debug.LogErrorFormat("Unknown item {0}", model);
                return;
            }
            IDataContext viewItemDataContext = item.GetComponent<IDataContext>();
            viewItemDataContext.Source = null;
            factory.ReleaseViewItem(item);

            bindingDictionary.Remove(model);
        }

        private void AddItems(IEnumerable collection) {
            foreach (object model in collection) {
                // Each iteration's model is captured by its own closure, so every queued call adds
                // a distinct element.
                AsyncBindingController.Instance.RunAsync(this, () => DoAddItem(model));
            }
        }

        private void RemoveItems(IEnumerable oldItems) {
            foreach (object model in oldItems) {
                AsyncBindingController.Instance.RunAsync(this, () => DoRemoveItem(model));
            }
        }

        /// <summary>
        /// Returns sibling indices in the order of items and skips unknown models, so the list can
        /// be shorter than items.
        /// </summary>
        private List<int> GetItemIndex(IList items) {
            List<int> indexList = new List<int>();
            foreach (object model in (IEnumerable)items) {
                GameObject item;
                if (!bindingDictionary.TryGetValue(model, out item)) {
                    Debug.LogErrorFormat("Unknown item {0}", model);
                    continue;
                }
                int index = item.transform.GetSiblingIndex();
                indexList.Add(index);
            }
            return indexList;
        }

        private void SetItemIndex(IList items, List<int> indexList) {
            int index = 0;
            foreach (object model in (IEnumerable)items) {
                GameObject item;
                if (!bindingDictionary.TryGetValue(model, out item)) {
                    Debug.LogErrorFormat("Unknown item {0}", model);
                    continue;
                }
                // The nth found new model takes the nth recorded index. If old views sat at
                // siblings 3 and 5, two new models are moved to 3 and then to 5.
                int targetIndex = indexList[index++];
                item.transform.SetSiblingIndex(targetIndex);
            }
        }
        private void ReplaceItems(IList oldItems, IList newItems) {
            // Indices are read at once, before the removals are queued, while the old views still
            // exist.
            List<int> indexList = GetItemIndex(oldItems);
            RemoveItems(oldItems);

            AddItems(newItems);

            // Queued after the additions, so the new views exist by the time they are positioned.
            AsyncBindingController.Instance.RunAsync(this, () => SetItemIndex(newItems, indexList));
        }

        /// <summary>
        /// Each found model's view is placed at sibling 0, 1, 2 and so on, in NewItems order,
        /// ignoring the event's starting index. For example, a single moved item goes to sibling 0.
        /// </summary>
        private void MoveItems(IList newItems) {
            int index = 0;
            foreach (object model in (IEnumerable)newItems) {
                GameObject item;
                if (!bindingDictionary.TryGetValue(model, out item)) {
                    Debug.LogErrorFormat("Unknown item {0}", model);
                    continue;
                }
                item.transform.SetSiblingIndex(index++);
            }
        }
    }
}
