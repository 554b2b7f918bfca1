/*
 * Drives a LayoutElement's size from a bound true/false value. Start creates a Binding from
 * sourcePath to the write-only IsEnabled property and registers it with the nearest data context.
 * Each value written through the binding picks one of two configured width/height pairs, and
 * OnDestroy unregisters the binding from the same context.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gravity.DataBinding
{
    public class LayoutSizeBinder : MonoBehaviour
    {
        public string sourcePath;

        public float trueSizeHeight;
        public float trueSizeWidth;
        public float falseSizeHeight;
        public float falseSizeWidth;

        private IBinding binding;
        private IDataContext dataContext;
        private LayoutElement layout;

        public bool IsEnabled
        {
            set
            {
                // Min and preferred sizes are written together, so the element never asks for less
                // than the size it prefers.
                if (value)
                {
                    layout.minHeight = trueSizeHeight;
                    layout.preferredHeight = trueSizeHeight;
                    layout.minWidth = trueSizeWidth;
                    layout.preferredWidth = trueSizeWidth;
                }
                else
                {
                    layout.minHeight = falseSizeHeight;
                    layout.preferredHeight = falseSizeHeight;
                    layout.minWidth = falseSizeWidth;
                    layout.preferredWidth = falseSizeWidth;
                }
            }
        }
        private void Start()
        {
            // The LayoutElement is fetched before the binding is registered, so the setter has a
            // target whenever the binding writes IsEnabled.
            layout = GetComponent<LayoutElement>();
            CreateBinding();

            dataContext = BindingUtility.FindDataContext(transform);
            if (dataContext == null)
            {
                Debug.LogError("Failed to find DataContext", this.gameObject);
            }
            else
            {
                dataContext.AddBinding(binding);
            }
        }

        private void OnDestroy()
        {
            // dataContext stays null when Start found none, so nothing is removed in that case.
            if (dataContext != null)
            {
                dataContext.RemoveBinding(binding);
            }
        }

        private void CreateBinding()
        {
            binding = new Binding(sourcePath, this, "IsEnabled");
        }
    }
}
