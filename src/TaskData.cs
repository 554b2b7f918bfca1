/*
 * Holds one TaskModel per KPIType in a public dictionary.
 */
using Gravity.DOB;
using System.Collections.Generic;

public class TaskData
{
	public Dictionary<KPIType, TaskModel> taskDictionary;
}
