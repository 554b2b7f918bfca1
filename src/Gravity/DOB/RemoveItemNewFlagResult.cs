using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“ÂRemoveItemNewFlag(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // InvalidID
	/// 2, // InvalidType
	/// </summary>
	public enum RemoveItemNewFlagResult : int
	{
		/// <summary>
		/// Success is 0; InvalidID and InvalidType report which input of the request was rejected.
		/// </summary>
		Success = 0,
		InvalidID = 1,
		InvalidType = 2,
	}

}
