/*
 * Marked obsolete as an error, so any reference to the type in code fails to compile. It binds a
 * bool to IsEnabled, which toggles every object in targets, or this object itself when targets is
 * empty.
 */
using System;
using UnityEngine;

namespace Gravity.DataBinding
{
	[Obsolete("Use BoolValueBinder instead.", true)]
	public class ControlEnableBinder : MonoBehaviour
	{
		public string sourcePath;
		public GameObject[] targets;

		private IBinding binding;
		private IDataContext dataContext;

		private void Start()
		{
			CreateBinding();
			dataContext = BindingUtility.FindDataContext(transform);
			if (dataContext == null)
			{
				Debug.LogError("Failed to find DataContext");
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
				// For example, with no targets, false deactivates this object, and this binder
				// will not turn it back on while it is inactive.
				if (targets.Length == 0)
				{
					gameObject.SetActive(value);
				}
				else
				{
					foreach (var go in targets)
					{
						go.SetActive(value);
					}
				}
			}
		}

		private void CreateBinding()
		{
			binding = new Binding(sourcePath, this, "IsEnabled");
		}
	}
}
