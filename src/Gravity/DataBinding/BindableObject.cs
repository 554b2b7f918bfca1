using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Base of the plain (non-MonoBehaviour) binding sources: item models, managers and the like.
    /// </summary>
    public class BindableObject : INotifyPropertyChanged
    {
        private BindingEvent propertyChanged = new BindingEvent();

        public event Action<object, string> PropertyChanged
        {
            add { propertyChanged.Add(value); }
            remove { propertyChanged.Remove(value); }
        }

        /// <summary>
        /// Stores value and raises PropertyChanged only when it differs; the result tells which.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            propertyChanged.Invoke(this, propertyName);
        }

        /// <summary>
        /// Raises PropertyChanged once for every public property.
        /// </summary>
        protected void NotifyAllPropertiesChanged()
        {
            foreach (var info in GetType().GetProperties())
            {
                NotifyPropertyChanged(info.Name);
            }
        }
    }
}
