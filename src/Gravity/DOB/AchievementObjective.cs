/*
 * Tracks one achievement as a counter that KPI events move, and completes it when a comparison
 * against a fixed target holds. Progress, state and ID all live on the wrapped message, so this
 * object holds only the rules: which KPI type it listens to, how an event value is folded in, and
 * which comparison counts as done. ReceiveEvent updates the value and reports a percentage to the
 * social controller. After Completed reports true, a caller calls OnComplete, which marks the
 * message completed and raises AchievementCompleted.
 */
using System;
using System.Reflection;

namespace Gravity.DOB
{
	public class AchievementObjective : IObjective
	{
		static readonly ILogger logger = new UnityLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private IAchievementMessage message;
		public string AchievementID 
		{
			get
			{
				return message.AchievementID;
			}
			set
			{
				message.AchievementID = value;
			}
		}

		private KPIType type;
		private KPIValueOperation valueOperation;
		private KPICompleteFunction completeFunction;
		private int targetValue;

		public AchievementObjective(IAchievementMessage message, KPIType type, KPIValueOperation valueOperation, KPICompleteFunction completeFunction, int targetValue)
		{
			this.message = message;

			this.type = type;
			this.valueOperation = valueOperation;
			this.completeFunction = completeFunction;
			this.targetValue = targetValue;
		}

		public AchievementState State 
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

		/// <summary>
		/// Returns the message itself, so a lookup by tag matches against this exact message
		/// reference.
		/// </summary>
		public object Tag
		{
			get
			{
				return message;
			}
		}

		public event Action<AchievementObjective> AchievementCompleted;

		public bool Completed
		{
			get
			{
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
					// An enum value with no case here logs an error and counts as not completed.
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

			// Float math gives an unclamped percentage: a target of 10 with a value of 7 gives 70,
			// and a value of 15 gives 150. A target of 0 yields infinity or NaN instead of
			// throwing.
			var progress = CurrentValue * 100f / targetValue;
			Gravity.Platform.SocialController.Instance.ReportProgress(AchievementID, progress);
		}

		public void OnComplete()
		{
			// A wrong prior state is only logged, and the state is still forced to Completed.
			if (State != AchievementState.Active)
				logger.Warn("Invalid achievement state {0}", State);
			
			State = AchievementState.Completed;

			if (AchievementCompleted != null)
				AchievementCompleted(this);

			logger.Info("Achievement {0} completed", AchievementID);
		}

		#endregion
	}
}
