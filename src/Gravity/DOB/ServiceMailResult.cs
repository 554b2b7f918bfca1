using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âµ≥ ˝¡ΩÍ∑Ω(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // InvalidMessage
	/// 2, // InvalidContent
	/// </summary>
	public enum ServiceMailResult : int
	{
		/// <summary>
		/// Success is 0; the two nonzero codes name which part of the mail was rejected.
		/// </summary>
		Success = 0,
		InvalidMessage = 1,
		InvalidContent = 2,
	}

}
