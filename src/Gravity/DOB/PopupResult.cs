using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âµ≥ ˝¡ΩÍ∑Ω(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // InvalidChannelID
	/// </summary>
	public enum PopupResult : int
	{
		/// <summary>
		/// Same numbers as NoticeboardResult but a separate type; do not cast between them.
		/// </summary>
		Success = 0,
		InvalidChannelID = 1,
	}

}
