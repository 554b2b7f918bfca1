using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Keeps the binding sources by name. Adding or removing a name tells the data contexts that
    /// wait for it, so they bind or unbind at once.
    /// </summary>
    public class BindingManager : MonoBehaviour
    {
        public static BindingManager Instance { get; private set; }

        internal event Action<string> SourceChanged;

        private Dictionary<string, object> sources = new Dictionary<string, object>();

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void AddSource(object source, string name)
        {
            sources[name] = source;
            if (SourceChanged != null)
            {
                SourceChanged(name);
            }
        }

        /// <summary>
        /// Removes every name the source was added under.
        /// </summary>
        public void RemoveSource(object source)
        {
            var names = sources.Where(pair => pair.Value == source).Select(pair => pair.Key).ToList();
            foreach (var name in names)
            {
                sources.Remove(name);
                if (SourceChanged != null)
                {
                    SourceChanged(name);
                }
            }
        }

        public object GetSource(string name)
        {
            object source;
            sources.TryGetValue(name, out source);
            return source;
        }
    }
}
