using System;
using UnityEngine;

namespace Gravity.DataBinding
{
    public static class BindingUtility
    {
        /// <summary>
        /// The nearest IDataContext on transform or one of its parents, or null.
        /// </summary>
        public static IDataContext FindDataContext(Transform transform)
        {
            for (var current = transform; current != null; current = current.parent)
            {
                var dataContext = current.GetComponent<IDataContext>();
                if (dataContext != null)
                {
                    return dataContext;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a dotted property path; null when the source is null or a property is missing.
        /// </summary>
        public static object GetPropertyValue(object source, string path)
        {
            try
            {
                return Utility.GetPropertyValue(source, path);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
