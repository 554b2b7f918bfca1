using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“ÂœµÕ≥ ¬º˛¿‡–Õ(◊‘∂Ø…˙≥…)<br />
	/// 0, // ForceLogout
	/// </summary>
	public enum SystemEventType : int
	{
		/// <summary>
		/// ForceLogout is 0, so an unset default reads as a force logout event.
		/// </summary>
		ForceLogout = 0,
	}

}
