using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âø®∆¨¿Ò––…Ó∑¢∑µªÿΩ·π˚(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // AlreadyClaimed
	/// 2, // NoMonthCard
	/// 3, // NeedOnline
	/// 4, // Timeout
	/// </summary>
	public enum MonthCardRewardResult : int
	{
		/// <summary>
		/// AlreadyClaimed is 1 here but 3 in MissionResult, so result codes cannot be shared or
		/// compared across enums.
		/// </summary>
		Success = 0,
		AlreadyClaimed = 1,
		NoMonthCard = 2,
		NeedOnline = 3,
		Timeout = 4,
	}

}
