/*
 * Tracks a mission that has an intermediate level target and a final target, both checked against
 * the same counter with the same comparison. The counter, state and ID live on the wrapped
 * message. ReceiveEvent only folds the event value into the counter. Callers then read
 * CurrentLevelCompleted, which uses CurrentTargetValue, and Completed, which uses maxTargetValue.
 * They follow up with OnCurrentComplete or OnComplete, and each of these sets the message state to
 * Completed and raises its own event.
 */
using System;
using System.Reflection;

namespace Gravity.DOB
{
	public class LevelMission : ILevelObjective, IObjective
	{
		protected static readonly ILogger logger = new UnityLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// This level target is public and mutable, and a new value takes effect on the next
		/// CurrentLevelCompleted check. It is compared as a long against the int counter.
		/// </summary>
		public long CurrentTargetValue;
		KPICompleteFunction completeFunction;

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
		private long maxTargetValue;

		public LevelMission(IMissionMessage message, KPIType type, KPIValueOperation valueOperation, KPICompleteFunction completeFunction, long maxTargetValue, long currentTargetValue)
		{
			this.message = message;

			this.type = type;
			this.valueOperation = valueOperation;
			this.completeFunction = completeFunction;
			this.maxTargetValue = maxTargetValue;
			this.CurrentTargetValue = currentTargetValue;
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

		public event Action CurrentLevelMissionCompleted;
		public event Action MissionCompleted;

		public bool Completed
		{
			get
			{
				switch (completeFunction)
				{
					case KPICompleteFunction.Never:
						return false;
					case KPICompleteFunction.Less:
						return CurrentValue < maxTargetValue;
					case KPICompleteFunction.LessEqual:
						return CurrentValue <= maxTargetValue;
					case KPICompleteFunction.Greater:
						return CurrentValue > maxTargetValue;
					case KPICompleteFunction.GreaterEqual:
						return CurrentValue >= maxTargetValue;
					case KPICompleteFunction.Equal:
						return CurrentValue == maxTargetValue;
					case KPICompleteFunction.NotEqual:
						return CurrentValue != maxTargetValue;
					case KPICompleteFunction.Always:
						return true;
					default:
						logger.Error("Unsupported function {0}", completeFunction);
						return false;
				}
			}
		}
		public bool CurrentLevelCompleted
		{
			get
			{
				// Once the state is Completed, as OnCurrentComplete leaves it, this check stays
				// false whatever the counter holds, so the level event cannot fire again until the
				// state changes.
				if(State == MissionState.Completed)
					return false;

				// This uses the same comparison as Completed but against CurrentTargetValue. With
				// GreaterEqual, a level target of 5 and a final target of 20, a counter of 5
				// passes here while Completed stays false until the counter reaches 20.
				switch (completeFunction)
				{
					case KPICompleteFunction.Never:
						return false;
					case KPICompleteFunction.Less:
						return CurrentValue < CurrentTargetValue;
					case KPICompleteFunction.LessEqual:
						return CurrentValue <= CurrentTargetValue;
					case KPICompleteFunction.Greater:
						return CurrentValue > CurrentTargetValue;
					case KPICompleteFunction.GreaterEqual:
						return CurrentValue >= CurrentTargetValue;
					case KPICompleteFunction.Equal:
						return CurrentValue == CurrentTargetValue;
					case KPICompleteFunction.NotEqual:
						return CurrentValue != CurrentTargetValue;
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

			// Add accumulates, Overwrite replaces and Max keeps the largest value seen; any other
			// operation leaves the counter unchanged.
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

		/// <summary>
		/// Sets the same Completed state as OnComplete, which is what turns CurrentLevelCompleted
		/// off afterwards.
		/// </summary>
		public void OnCurrentComplete()
		{
			if (State != MissionState.Uncompleted)
				logger.Warn("Invalid mission state {0}", State);

			State = MissionState.Completed;
			if(CurrentLevelMissionCompleted != null)
				CurrentLevelMissionCompleted();
		}
		public void OnComplete()
		{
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
