using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âπ∫¬Ú∂©‘ƒµ¿æﬂ∑¢∑µªÿΩ·π˚(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // InvalidID
	/// 2, // Failed
	/// 3, // AlreadySubscribe
	/// 4, // ExpireSubscribe
	/// </summary>
	public enum SubscriptionResult : int
	{
		/// <summary>
		/// Success is 0; AlreadySubscribe and ExpireSubscribe separate subscription states from a
		/// plain failure.
		/// </summary>
		Success = 0,
		InvalidID = 1,
		Failed = 2,
		AlreadySubscribe = 3,
		ExpireSubscribe = 4,
	}

}
