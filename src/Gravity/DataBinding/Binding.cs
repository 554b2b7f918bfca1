using System;
using System.Reflection;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Ties a property path on a source to a property of a target. OneWay pushes the source
    /// value to the target on Bind and whenever an object along the path raises PropertyChanged for
    /// its part of the path.
    /// OneWayToSource writes the target value to the source once, on Bind. UpdateSource and
    /// UpdateTarget push by hand in any mode.
    /// </summary>
    public class Binding : IBinding
    {
        public enum BindingMode
        {
            OneWay,
            OneWayToSource,
        }

        private string sourcePath;
        private string[] pathNames;
        private object target;
        private string targetPropertyName;
        private IValueConverter converter;
        private BindingMode mode;

        private object source;
        // observed[i] is the object whose property pathNames[i] is watched.
        private INotifyPropertyChanged[] observed;

        public Binding(string sourcePath, object target, string targetPropertyName)
            : this(sourcePath, target, targetPropertyName, null, BindingMode.OneWay)
        {
        }

        public Binding(string sourcePath, object target, string targetPropertyName, IValueConverter converter)
            : this(sourcePath, target, targetPropertyName, converter, BindingMode.OneWay)
        {
        }

        public Binding(string sourcePath, object target, string targetPropertyName, BindingMode mode)
            : this(sourcePath, target, targetPropertyName, null, mode)
        {
        }

        private Binding(string sourcePath, object target, string targetPropertyName, IValueConverter converter, BindingMode mode)
        {
            this.sourcePath = sourcePath;
            this.pathNames = sourcePath.Split('.');
            this.target = target;
            this.targetPropertyName = targetPropertyName;
            this.converter = converter;
            this.mode = mode;
            this.observed = new INotifyPropertyChanged[pathNames.Length];
        }

        public bool IsBinded
        {
            get { return source != null; }
        }

        public void Bind(object source)
        {
            if (IsBinded)
            {
                Unbind();
            }
            this.source = source;

            if (mode == BindingMode.OneWayToSource)
            {
                UpdateSource();
                return;
            }

            Observe(0, source);
            UpdateTarget();
        }

        public void Unbind()
        {
            if (!IsBinded)
            {
                return;
            }
            Observe(0, null);
            source = null;
        }

        /// <summary>
        /// Writes the source value, converted, to the target property.
        /// </summary>
        public void UpdateTarget()
        {
            object value = BindingUtility.GetPropertyValue(source, sourcePath);
            PropertyInfo info = target.GetType().GetProperty(targetPropertyName);
            if (converter != null)
            {
                value = converter.Convert(value, info.PropertyType);
            }
            info.SetValue(target, ChangeType(value, info.PropertyType), null);
        }

        /// <summary>
        /// Writes the target property value back to the source path; nothing while unbound or
        /// while an object before the last path segment is missing.
        /// </summary>
        public void UpdateSource()
        {
            if (!IsBinded)
            {
                return;
            }
            object value = target.GetType().GetProperty(targetPropertyName).GetValue(target, null);
            int last = sourcePath.LastIndexOf('.');
            object holder = last < 0 ? source : BindingUtility.GetPropertyValue(source, sourcePath.Substring(0, last));
            if (holder == null)
            {
                return;
            }
            PropertyInfo info = holder.GetType().GetProperty(pathNames[pathNames.Length - 1]);
            if (converter != null)
            {
                value = converter.ConvertBack(value, info.PropertyType);
            }
            info.SetValue(holder, ChangeType(value, info.PropertyType), null);
        }

        private static object ChangeType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value) || !(value is IConvertible) || !typeof(IConvertible).IsAssignableFrom(type))
            {
                return value;
            }
            return Convert.ChangeType(value, type);
        }

        // Watches the objects along the path from index on, starting with obj; null stops watching.
        private void Observe(int index, object obj)
        {
            for (int ix = index; ix < pathNames.Length; ++ix)
            {
                var notifier = obj as INotifyPropertyChanged;
                if (observed[ix] != notifier)
                {
                    if (observed[ix] != null)
                    {
                        observed[ix].PropertyChanged -= OnSourcePropertyChanged;
                    }
                    observed[ix] = notifier;
                    if (notifier != null)
                    {
                        notifier.PropertyChanged += OnSourcePropertyChanged;
                    }
                }
                obj = obj == null || ix == pathNames.Length - 1 ? null : BindingUtility.GetPropertyValue(obj, pathNames[ix]);
            }
        }

        private void OnSourcePropertyChanged(object sender, string propertyName)
        {
            for (int ix = 0; ix < pathNames.Length; ++ix)
            {
                if (observed[ix] == sender && pathNames[ix] == propertyName)
                {
                    if (ix + 1 < pathNames.Length)
                    {
                        Observe(ix + 1, BindingUtility.GetPropertyValue(sender, propertyName));
                    }
                    UpdateTarget();
                    return;
                }
            }
        }
    }
}
