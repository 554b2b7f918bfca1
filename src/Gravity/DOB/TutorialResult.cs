using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“ÂΩ÷ ¬Ω≥…Ùƒ£ Ω(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// </summary>
	public enum TutorialResult : int
	{
		/// <summary>
		/// Success is the only code, so this result never reports failure.
		/// </summary>
		Success = 0,
	}

}
