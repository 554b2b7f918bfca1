using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Â∑˛ŒÒ∆˜¥ÌŒÛ¬Î(◊‘∂Ø…˙≥…)<br />
	/// 0, // None
	/// 1, // InvalidSession
	/// </summary>
	public enum ServerError : int
	{
		/// <summary>
		/// None is 0, meaning no server error occurred.
		/// </summary>
		None = 0,
		InvalidSession = 1,
	}

}
