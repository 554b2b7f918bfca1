/*
 * Connects a SwipePanel on the same GameObject to two commands bound from the nearest data
 * context. Left and right swipes execute their command when it can execute, and each frame the
 * panel's button states follow CanExecute. Bindings are built before the context lookup, added to
 * the context in Start and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Gravity.DataBinding
{
	public class SwipeBinder : MonoBehaviour
	{
		/// <summary>
		/// An empty path creates no binding, so that direction's command stays null and its swipes
		/// and button state are ignored.
		/// </summary>
		public string sourcePathLeft;
		public string sourcePathRight;

		private SwipePanel swipe;
		private IDataContext dataContext;
		private List<IBinding> bindings;

		private ICommand leftCommand;
		private ICommand rightCommand;

		public ICommand RightCommand
		{
			set { rightCommand = value; }
		}

		public ICommand LeftCommand
		{
			set { leftCommand = value; }
		}

		void Start()
		{
			// Swipe events are subscribed here even when no data context is found below.
			CreateBinding();

			// Find data context
			dataContext = BindingUtility.FindDataContext(transform);
			if(dataContext == null)
			{
				Debug.LogError("Failed to find data context");
				return;
			}
			dataContext.AddBinding(bindings);
		}

		void OnDestroy()
		{
			if(dataContext != null)
			{
				dataContext.RemoveBinding(bindings);
			}

		}

		void Update()
		{
			if(leftCommand != null)
			{
				swipe.UpdateLeftButtonState(leftCommand.CanExecute());
			}
			if(rightCommand != null)
			{
				swipe.UpdateRightButtonState(rightCommand.CanExecute());
			}
		}

		void CreateBinding()
		{
			swipe = GetComponent<SwipePanel>();
			bindings = new List<IBinding>();

			swipe.RightSwipeDone += OnRightSwipeDone;
			swipe.LeftSwipeDone += OnLeftSwipeDone;
			
			if(!string.IsNullOrEmpty(sourcePathLeft))
			{
				bindings.Add(new Binding(sourcePathLeft, this, "LeftCommand"));
			}

			if(!string.IsNullOrEmpty(sourcePathRight))
			{
				bindings.Add(new Binding(sourcePathRight, this, "RightCommand"));
			}
		}

		void OnRightSwipeDone()
		{
			if(rightCommand != null && rightCommand.CanExecute())
			{
				rightCommand.Execute();
			}
		}

		void OnLeftSwipeDone()
		{
			if(leftCommand != null && leftCommand.CanExecute())
			{
				leftCommand.Execute();
			}
		}
	}
}
