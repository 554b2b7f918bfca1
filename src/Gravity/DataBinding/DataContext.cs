/*
 * Holds the bindings registered by child views and binds them all to the current source. That
 * source is either one set explicitly or one looked up by name in BindingManager on each access.
 * Setting Source or a SourceChanged event for the watched name calls Rebind. Rebind binds every
 * binding to the current source, or unbinds them all when there is none.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Binds the bindings of the views below it to Source. While no Source is set, the source
    /// registered in BindingManager under sourceName is used, and the bindings follow it as it is
    /// added and removed.
    /// </summary>
    public class DataContext : MonoBehaviour, IDataContext
    {
        /// <summary>
        /// Used only while no explicit source is set.
        /// </summary>
        public string sourceName;

        private object source;
        private List<IBinding> bindings = new List<IBinding>();
        private BindingManager bindingManager;

        public object Source
        {
            get
            {
                // An explicit source wins; otherwise the name is looked up again on every read,
                // with no caching.
                if (source == null && !string.IsNullOrEmpty(sourceName) && BindingManager.Instance != null)
                {
                    return BindingManager.Instance.GetSource(sourceName);
                }
                return source;
            }
            set
            {
                source = value;
                // Setting null falls back to the named source, if there is one.
                Rebind();
            }
        }

        public bool IsBinded
        {
            get { return Source != null; }
        }

        private void Awake()
        {
            // The manager is captured once here. If it wakes after this context, name changes are
            // never heard.
            bindingManager = BindingManager.Instance;
            if (bindingManager != null)
            {
                bindingManager.SourceChanged += OnSourceChanged;
            }
        }

        private void OnDestroy()
        {
            if (bindingManager != null)
            {
                bindingManager.SourceChanged -= OnSourceChanged;
            }
        }

        public void AddBinding(IBinding binding)
        {
            if (binding == null)
            {
                return;
            }
            bindings.Add(binding);
            // A binding added while no source is known stays unbound until the next Rebind.
            var current = Source;
            if (current != null)
            {
                binding.Bind(current);
            }
        }

        public void AddBinding(IEnumerable<IBinding> bindings)
        {
            foreach (var binding in bindings)
            {
                AddBinding(binding);
            }
        }

        public void RemoveBinding(IBinding binding)
        {
            if (binding == null)
            {
                return;
            }
            bindings.Remove(binding);
            // Unbind runs even when the binding was not in the list.
            binding.Unbind();
        }

        public void RemoveBinding(IEnumerable<IBinding> bindings)
        {
            foreach (var binding in bindings)
            {
                RemoveBinding(binding);
            }
        }

        private void OnSourceChanged(string name)
        {
            // Name changes are ignored while an explicit source is set.
            if (source == null && name == sourceName)
            {
                Rebind();
            }
        }

        private void Rebind()
        {
            var current = Source;
            for (int ix = 0; ix < bindings.Count; ++ix)
            {
                if (current != null)
                {
                    // Binding.Bind unbinds first, so rebinding to the same source subscribes again
                    // and pushes the value anew.
                    bindings[ix].Bind(current);
                }
                else
                {
                    bindings[ix].Unbind();
                }
            }
        }
    }
}
