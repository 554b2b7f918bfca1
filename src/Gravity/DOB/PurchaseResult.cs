using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âπ∫¬Ú µœ÷∑µªÿΩ·π˚(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // Failed
	/// </summary>
	public enum PurchaseResult : int
	{
		/// <summary>
		/// Success is 0; any nonzero value is treated as a failure code.
		/// </summary>
		Success = 0,
		Failed = 1,
	}

}
