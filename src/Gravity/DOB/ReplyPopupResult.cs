using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“ÂπÿÕºµ≥ ˝¿¥◊‘”Œœ∑≤ﬂªÆµƒΩ·Õº(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // Failed
	/// 2, // AlreadyPay
	/// </summary>
	public enum ReplyPopupResult : int
	{
		/// <summary>
		/// AlreadyPay 2 is distinct from Failed 1, so a repeated payment is not reported as a plain
		/// failure.
		/// </summary>
		Success = 0,
		Failed = 1,
		AlreadyPay = 2,
	}

}
