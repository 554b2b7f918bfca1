/*
 * Holds the active objectives and passes each KPI event to every one of them, then settles
 * completions after the pass. PostEvent fires level completions first, removes fully completed
 * objectives from the list, then calls their OnComplete and raises ObjectiveStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Gravity.DOB
{
	public class ObjectiveManager
	{
		static readonly ILogger logger = new UnityLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private List<IObjective> objectiveList;

		public ObjectiveManager()
		{
			objectiveList = new List<IObjective>();
		}

		public event Action ObjectiveStateChanged;

		public void Reset()
		{
			objectiveList.Clear();
		}

		public void AddObjective(IObjective mission)
		{
			objectiveList.Add(mission);
		}

		public void RemoveObjective(IObjective mission)
		{
			objectiveList.Remove(mission);
		}

		public IObjective FindWithTag(object tag)
		{
			// Compares by reference and returns the first match, or null if there is none.
			var result = objectiveList.Find(x => x.Tag == tag);
			return result;
		}

		public void PostEvent(KPIType type, int value)
		{
			List<IObjective> completedList = null;
			List<ILevelObjective> currentCompletedList = null;
			foreach (var mission in objectiveList)
			{
				mission.ReceiveEvent(type, value);

				if (mission.Completed)
				{
					if (completedList == null)
						completedList = new List<IObjective>();

					completedList.Add(mission);
				}
				if(mission is ILevelObjective)
				{
					ILevelObjective levelObjective = (mission as ILevelObjective);
					if(levelObjective.CurrentLevelCompleted)
					{
						if(currentCompletedList == null)
							currentCompletedList = new List<ILevelObjective>();
						currentCompletedList.Add(levelObjective);
					}
				}

			}

			if(currentCompletedList != null)
			{
				foreach(var mission in currentCompletedList)
				{
					mission.OnCurrentComplete();
				}
				currentCompletedList.Clear();
			}
			if (completedList != null)
			{
				// Removal waits until after the foreach, because changing a List while enumerating
				// it throws. It also happens before OnComplete, so handlers see the objective
				// already gone.
				foreach (var mission in completedList)
				{
					objectiveList.Remove(mission);
				}

				foreach (var mission in completedList)
				{
					mission.OnComplete();
				}

				completedList.Clear();

				// Raised only when at least one objective completed fully; level completions alone
				// do not raise it.
				if (ObjectiveStateChanged != null)
					ObjectiveStateChanged();
			}
		}
	}
}
