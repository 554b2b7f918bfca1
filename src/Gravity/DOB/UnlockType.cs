using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“ÂΩ‚À¯¿‡–Õ(◊‘∂Ø…˙≥…)<br />
	/// 0, // Normal
	/// 1, // PlayAd
	/// </summary>
	public enum UnlockType : int
	{
		/// <summary>
		/// Normal is 0, so an unset default means a normal unlock with no ad.
		/// </summary>
		Normal = 0,
		PlayAd = 1,
	}

}
