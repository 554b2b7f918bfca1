using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âƒ‹¡ø÷µ¿‡–Õ(◊‘∂Ø…˙≥…)<br />
	/// 0, // Hint
	/// 1, // Step
	/// 2, // Still
	/// </summary>
	public enum PowerUpType : int
	{
		/// <summary>
		/// Hint is 0, so an unset value defaults to Hint rather than to a none value.
		/// </summary>
		Hint = 0,
		Step = 1,
		Still = 2,
	}

}
