/*
 * Pushes a data-context value into one Animator parameter. Start chooses a setter by
 * parameterType, binds sourcePath to it and registers with the nearest data context. The bool, int
 * and float setters do not touch the Animator directly. Each stores a closure in pendingAction,
 * which Update runs once the Animator is initialized, so only the latest value is applied. Trigger
 * mode instead subscribes to a bound UnityEvent<bool>, which sets or resets the trigger
 * immediately when possible.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

namespace Gravity.DataBinding
{
	public class AnimatorBinder : MonoBehaviour
	{
		public enum ParameterType
		{
			Bool,
			Int,
			Float,
			Trigger
		}

		public string sourcePath;

		public ParameterType parameterType;
		public string parameterName;

		public Animator animator;

		#region Runtime

		/// <summary>
		/// Holds a single deferred call; a new value replaces one that has not yet been applied.
		/// </summary>
		private Action pendingAction;

		private UnityEvent<bool> triggerEvent;

		/// <summary>
		/// The last bool received, kept so OnEnable can apply it again.
		/// </summary>
		private bool cachedFlag;

		#endregion

		#region Setter

		public bool BoolValue
		{
			set
			{
				this.cachedFlag = value;
				this.pendingAction = delegate
				{
					this.animator.SetBool(this.parameterName, value);
				};
			}
		}

		public int IntValue
		{
			set
			{
				this.pendingAction = delegate
				{
					this.animator.SetInteger(this.parameterName, value);
				};
			}
		}

		public float FloatValue
		{
			set
			{
				this.pendingAction = delegate
				{
					this.animator.SetFloat(this.parameterName, value);
				};
			}
		}

		/// <summary>
		/// Moves the subscription from the previous event to the new one; assigning null, as
		/// OnDestroy does, only unsubscribes.
		/// </summary>
		public UnityEvent<bool> TriggerEvent
		{
			set
			{
				if (triggerEvent != null)
				{
					triggerEvent.RemoveListener(this.SetTrigger);
				}

				if (value != null)
				{
					value.AddListener(this.SetTrigger);
				}

				triggerEvent = value;
			}
		}

		#endregion

		private IBinding binding;
		private IDataContext dataContext;

		#region Lifecycle

		void Start()
		{
			if (animator == null)
			{
				animator = GetComponent<Animator>();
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

		void Update()
		{
			// The queued action runs once and is then cleared, so later frames do nothing until a
			// new value arrives.
			if (this.pendingAction != null && animator.isInitialized)
			{
				this.pendingAction();
				this.pendingAction = null;
			}
		}

		void OnEnable()
		{
			// OnEnable runs before Start, when dataContext is still null, so the first enable does
			// nothing. Later enables queue the cached bool unless another value is already
			// pending.
			if (this.dataContext == null)
			{
				return;
			}

			if (this.parameterType == ParameterType.Bool)
			{
				if (this.pendingAction == null)
				{
					this.pendingAction = delegate
					{
						this.animator.SetBool(this.parameterName, this.cachedFlag);
					};
				}
			}
		}

		void OnDestroy()
		{
			this.pendingAction = null;
			this.TriggerEvent = null;

			if (dataContext != null)
			{
				dataContext.RemoveBinding(binding);
			}
		}

		#endregion

		#region SetValue

		private void CreateBinding()
		{
			switch (parameterType)
			{
				case ParameterType.Bool:
					binding = new Binding(sourcePath, this, "BoolValue");
					break;
				case ParameterType.Int:
					binding = new Binding(sourcePath, this, "IntValue");
					break;
				case ParameterType.Float:
					binding = new Binding(sourcePath, this, "FloatValue");
					break;
				case ParameterType.Trigger:
					binding = new Binding(sourcePath, this, "TriggerEvent");
					break;
				default:
					throw new ApplicationException("Unknown parameter type");
			}
		}

		/// <summary>
		/// True sets the trigger and false resets it. When the Animator is not yet initialized, the
		/// call is queued instead and replaces any value already queued.
		/// </summary>
		private void SetTrigger(bool value)
		{
			if (value)
			{
				if (this.animator.isInitialized)
				{
					this.animator.SetTrigger(this.parameterName);
				}
				else
				{
					this.pendingAction = delegate
					{
						this.animator.SetTrigger(this.parameterName);
					};
				}
			}
			else
			{
				if (this.animator.isInitialized)
				{
					this.animator.ResetTrigger(this.parameterName);
				}
				else
				{
					this.pendingAction = delegate
					{
						this.animator.ResetTrigger(this.parameterName);
					};
				}
			}
		}

		#endregion
	}
}
