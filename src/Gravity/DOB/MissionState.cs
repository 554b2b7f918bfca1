using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“ÂÃıº˛◊¥Ã¨(◊‘∂Ø…˙≥…)<br />
	/// 0, // Uncompleted
	/// 1, // Completed
	/// 2, // Claimed
	/// </summary>
	public enum MissionState : int
	{
		/// <summary>
		/// States run in order Uncompleted, Completed, Claimed; numeric values stay fixed because
		/// stored and sent data carry them.
		/// </summary>
		Uncompleted = 0,
		Completed = 1,
		Claimed = 2,
	}

}
