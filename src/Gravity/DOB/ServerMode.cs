using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Â∑˛ŒÒ∆˜¿‡–Õ(◊‘∂Ø…˙≥…)<br />
	/// 0, // RemoteServer
	/// 1, // LocalServer
	/// </summary>
	public enum ServerMode : int
	{
		/// <summary>
		/// RemoteServer is 0, so an unset default selects the remote server.
		/// </summary>
		RemoteServer = 0,
		LocalServer = 1,
	}

}
