/*
 * Contracts for a data-binding layer. Sources raise property and collection change events, and
 * bindings attach with Bind and detach with Unbind. A data context groups bindings under one
 * Source. Collection views filter, sort and signal ViewChanged, factories create and release view
 * GameObjects, and converters map values both ways.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine;

namespace Gravity.DataBinding
{
    public interface IBinding
    {
        bool IsBinded { get; }
        void Bind(object source);
        void Unbind();
    }

    // interface that provides collection notification when changed
    public interface INotifyCollectionChanged
    {
        /// <summary>
        /// Inside Gravity.DataBinding, this interface is found before the same-named one that the
        /// System.Collections.Specialized using directive imports.
        /// </summary>
        event Action<object, NotifyCollectionChangedEventArgs> CollectionChanged;
    }

    public interface INotifyPropertyChanged
    {
        // used to notify that a property was changed
        event Action<object, string> PropertyChanged;
    }

    public interface ICommand
    {
        bool CanExecute();
        void Execute();
    }

    public interface ICollectionView
    {
        string Name { get; }
        int Count { get; }

        event Action ViewChanged;
        Predicate<object> Filter { get; set; }
        System.Func<object, object, int> Sort { get; set; }
        void Refresh();
    }

    public interface IDataContext
    {
        object Source { get; set; }
        bool IsBinded { get; }

        void AddBinding (IBinding binding);
        void AddBinding(IEnumerable<IBinding> bindings);

        void RemoveBinding(IBinding binding);
        void RemoveBinding(IEnumerable<IBinding> bindings);
    }

    public interface IValueConverter
    {
        object Convert(object value, System.Type targetType);

        object ConvertBack(object value, System.Type targetType);
    }

    public interface IViewFactory
    {
        GameObject CreateViewItem ();
        void ReleaseViewItem (GameObject view);
    }

    /// <summary>
    /// Has the same two methods as IViewFactory plus two more, but does not inherit IViewFactory.
    /// An implementation of one cannot be passed where the other is expected.
    /// </summary>
    public interface IDynamicViewFactory
    {
        GameObject CreateViewItem();
        void ReleaseViewItem(GameObject view);
        List<int> GetDynamicList();
        void RefreshView();
    }

    public enum NotifyCollectionChangedAction
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
        Move = 3,
        Reset = 4,
    }
}
