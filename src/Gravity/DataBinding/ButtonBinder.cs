/*
 * Connects a Button to an ICommand taken from the data context. Update keeps the button
 * interactable only while the command can execute, and a click runs the command after checking
 * CanExecute again. Until a command arrives, the button keeps its own interactable state and
 * clicks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gravity.DataBinding
{
	[RequireComponent(typeof(Button))]
	public class ButtonBinder : MonoBehaviour
	{
		public string sourcePath;

		private Button button;
		private IBinding binding;
		private IDataContext dataContext;

		private ICommand command;

		public ICommand Command
		{
			set
			{
				command = value;
			}
		}

		private void Start()
		{
			button = GetComponent<Button>();
			button.onClick.AddListener(OnButtonClick);

			binding = new Binding(sourcePath, this, "Command");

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
			// The button is still null when Start never ran.
			if (button != null)
			{
				button.onClick.RemoveListener(OnButtonClick);
			}

			if (dataContext != null)
			{
				dataContext.RemoveBinding(binding);
			}
		}

		private void Update()
		{
			if (command != null)
			{
				button.interactable = command.CanExecute();
			}
		}

		private void OnButtonClick()
		{
			// Checked again because CanExecute may have changed since the last Update.
			if (command != null && command.CanExecute())
			{
				command.Execute();
			}
		}
	}
}
