/*
 * Result codes for a noticeboard request: zero is Success, one is InvalidChannelID.
 */
using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âπ´∏Ê∞Â¡ΩÍ∑Ω(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // InvalidChannelID
	/// </summary>
	public enum NoticeboardResult : int
	{
		Success = 0,
		InvalidChannelID = 1,
	}

}
