/*
 * Binds a bool at sourcePath to IsEnabled. For true, every trueTargets object is activated and
 * every falseTargets object deactivated; false does the reverse. The binding is added to the
 * nearest data context in Start and removed in OnDestroy.
 */
using UnityEngine;

namespace Gravity.DataBinding
{
	public class BoolValueBinder : MonoBehaviour
	{
		public string sourcePath;
		public GameObject[] trueTargets;
		public GameObject[] falseTargets;

		private IBinding binding;
		private IDataContext dataContext;

		private void Start()
		{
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

		public bool IsEnabled
		{
			set
			{
				// A null array throws here; an empty array is simply skipped.
				foreach (GameObject go in trueTargets)
				{
					go.SetActive(value);
				}

				foreach (GameObject go in falseTargets)
				{
					go.SetActive(!value);
				}
			}
		}

		private void CreateBinding()
		{
			binding = new Binding(sourcePath, this, "IsEnabled");
		}
	}
}
