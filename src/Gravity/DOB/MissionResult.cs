using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Â√∂æŸ(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // InvalidMissionID
	/// 2, // UncompletedMission
	/// 3, // AlreadyClaimed
	/// 4, // AdsFailed
	/// 5, // NeedOnline
	/// </summary>
	public enum MissionResult : int
	{
		/// <summary>
		/// Success is 0, so a zero or default value reads as a successful claim; append new codes
		/// after NeedOnline to keep existing numbers stable.
		/// </summary>
		Success = 0,
		InvalidMissionID = 1,
		UncompletedMission = 2,
		AlreadyClaimed = 3,
		AdsFailed = 4,
		NeedOnline = 5,
	}

}
