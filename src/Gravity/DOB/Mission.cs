/*
 * Tracks a single-target mission: events of its KPI type change a counter kept on the wrapped
 * message, and Completed compares that counter with one fixed target. After Completed reports
 * true, the caller invokes OnComplete, which marks the message completed and raises
 * MissionCompleted.
 */
using System;
using System.Reflection;

namespace Gravity.DOB
{
	public class Mission : IObjective
	{
		static readonly ILogger logger = new UnityLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private IMissionMessage message;
		public int MissionID 
		{
			get
			{
				return message.MissionID;
			}
			set
			{
				message.MissionID = value;
			}
		}

		private KPIType type;
		private KPIValueOperation valueOperation;
		private KPICompleteFunction completeFunction;
		private int targetValue;

		public Mission(IMissionMessage message, KPIType type, KPIValueOperation valueOperation, KPICompleteFunction completeFunction, int targetValue)
		{
			this.message = message;

			this.type = type;
			this.valueOperation = valueOperation;
			this.completeFunction = completeFunction;
			this.targetValue = targetValue;
		}

		public MissionState State 
		{
			get
			{
				return message.State;
			}
			set
			{
				message.State = value;
			}
		}

		public int CurrentValue 
		{
			get
			{
				return message.CurrentValue;
			}
			set
			{
				message.CurrentValue = value;
			}
		}

		public object Tag
		{
			get
			{
				return message;
			}
		}

		/// <summary>
		/// The event takes no arguments, so a handler knows which mission finished only if it keeps
		/// its own reference to it.
		/// </summary>
		public event Action MissionCompleted; 

		public bool Completed
		{
			get
			{
				// Always completes on any check regardless of the counter, and Never keeps the
				// mission open. With Equal and Add, a counter that jumps past the target, for
				// example from 9 to 11 with a target of 10, does not complete.
				switch (completeFunction)
				{
					case KPICompleteFunction.Never:
						return false;
					case KPICompleteFunction.Less:
						return CurrentValue < targetValue;
					case KPICompleteFunction.LessEqual:
						return CurrentValue <= targetValue;
					case KPICompleteFunction.Greater:
						return CurrentValue > targetValue;
					case KPICompleteFunction.GreaterEqual:
						return CurrentValue >= targetValue;
					case KPICompleteFunction.Equal:
						return CurrentValue == targetValue;
					case KPICompleteFunction.NotEqual:
						return CurrentValue != targetValue;
					case KPICompleteFunction.Always:
						return true;
					default:
						logger.Error("Unsupported function {0}", completeFunction);
						return false;
				}
			}
		}

		#region IObjective impl

		public void ReceiveEvent(KPIType type, int value)
		{
			if (this.type != type)
				return;

			// Max example: with a counter of 4, events of 7 and then 3 leave it at 7.
			if (valueOperation == KPIValueOperation.Add)
			{
				CurrentValue += value;
			}
			else if (valueOperation == KPIValueOperation.Overwrite)
			{
				CurrentValue = value;
			}
			else if (valueOperation == KPIValueOperation.Max)
			{
				if (value > CurrentValue)
					CurrentValue = value;
			}
		}

		public void OnComplete()
		{
			// A mismatched state only produces a warning, and completion still proceeds.
			if (State != MissionState.Uncompleted)
				logger.Warn("Invalid mission state {0}", State);

			State = MissionState.Completed;

			if (MissionCompleted != null)
				MissionCompleted();

			logger.Info("Mission {0} completed", MissionID);
		}

		#endregion
	}
}
