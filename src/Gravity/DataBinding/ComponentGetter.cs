/*
 * Publishes a Component to the data context. The binding runs one way to source, so the
 * TargetComponent getter is read and written to sourcePath rather than the other way round. A
 * missing targetComponent only logs a warning, and the binding is still created.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gravity.DataBinding
{
	public class ComponentGetter : MonoBehaviour
	{
		public string sourcePath;
		public Component targetComponent;

		private Binding binding;
		private IDataContext dataContext;

		public Component TargetComponent
		{
			get { return targetComponent; }
		}

		private void Start()
		{
			if (targetComponent == null)
			{
				Debug.LogWarning("targetComponent is null", gameObject);
			}

			CreateBinding();
			dataContext = BindingUtility.FindDataContext(transform);
			if (dataContext == null)
			{
				Debug.LogError("Failed to find DataContext", gameObject);
				return;
			}
			dataContext.AddBinding(binding);
		}

		private void OnDestroy()
		{
			if (dataContext != null)
			{
				dataContext.RemoveBinding(binding);
			}
		}

		private void CreateBinding()
		{
			binding = new Binding(sourcePath, this, "TargetComponent", Binding.BindingMode.OneWayToSource);
		}
	}
}
