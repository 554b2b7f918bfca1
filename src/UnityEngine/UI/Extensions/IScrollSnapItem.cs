using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// This interface can be used on your items to handle overriding the states for Normal/Selected
    /// </summary>
    public interface IScrollSnapItem
    {
        /// <summary>
        /// Content is the RectTransform the scroll snap uses for this item.
        /// </summary>
        RectTransform Content { get; }
        void NormalState();
        void SelectedState();
    }
}
