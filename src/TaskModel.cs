/*
 * Bindable description of a task tied to one KPIType: its name, icon, description, and whether
 * progress accumulates, each raising a change notification when set. The condition formatter
 * strings and the extra condition value are plain public fields with no notification.
 */
using Gravity.DOB;
using Gravity.DataBinding;

public class TaskModel : BindableObject
{
	private string taskName;

	private string iconName;

	private KPIType dataType;

	private bool progressAccumulable;

	private string taskDescription;

	public string conditionFormater;

	public string extraCondtionFormater;

	public float extraConditionValue;

	public string TaskName
	{
		get
		{
			return taskName;
		}
		set
		{
			SetProperty(ref taskName, value, "TaskName");
		}
	}

	public string IconName
	{
		get
		{
			return iconName;
		}
		set
		{
			SetProperty(ref iconName, value, "IconName");
		}
	}

	/// <summary>
	/// Internal, so only code in the same assembly can read or set the KPI kind.
	/// </summary>
	internal KPIType DataType
	{
		get
		{
			return dataType;
		}
		set
		{
			SetProperty(ref dataType, value, "DataType");
		}
	}

	public bool ProgressAccumulable
	{
		get
		{
			return progressAccumulable;
		}
		set
		{
			SetProperty(ref progressAccumulable, value, "ProgressAccumulable");
		}
	}

	public string TaskDescription
	{
		get
		{
			return taskDescription;
		}
		set
		{
			SetProperty(ref taskDescription, value, "TaskDescription");
		}
	}

	public TaskModel()
	{
	}
}
