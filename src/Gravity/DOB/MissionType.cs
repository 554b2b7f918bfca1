using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“ÂÃıº˛¿‡–Õ(◊‘∂Ø…˙≥…)<br />
	/// 0, // Storyline
	/// 1, // Level
	/// 2, // Daily
	/// 3, // Star
	/// 4, // Activity
	/// </summary>
	public enum MissionType : int
	{
		/// <summary>
		/// Each value is a fixed integer code; inserting or renumbering entries changes what
		/// existing data and messages mean.
		/// </summary>
		Storyline = 0,
		Level = 1,
		Daily = 2,
		Star = 3,
		Activity = 4,
	}

}
