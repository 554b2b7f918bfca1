using System;
using System.Collections.Generic;

namespace Gravity.DOB
{
    /// <summary>
    /// Keeps one dirty bit per field; Serialize sends the marked fields and clears the bits.
    /// Has no public members, since the save documents are written as JSON.
    /// </summary>
    public abstract class MarkableObject
    {
        protected int dirtyFlags;

        internal bool IsDirty
        {
            get { return dirtyFlags != 0; }
        }

        /// <summary>
        /// Stores the value and marks bit bitIndex if the value changed.
        /// </summary>
        protected void SetProperty<T>(ref T field, in T value, int bitIndex)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            dirtyFlags |= 1 << bitIndex;
        }

        /// <summary>
        /// Passes a changed value to the setter and marks the bit of its key.
        /// </summary>
        protected void SetProperty<T>(T current, T value, Action<T> setter, enumMessageKey key)
        {
            if (EqualityComparer<T>.Default.Equals(current, value))
            {
                return;
            }
            setter(value);
            dirtyFlags |= 1 << (int)key;
        }
    }
}
