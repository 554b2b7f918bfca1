/*
 * Three message-type IDs with explicit, non-sequential values. Declaration order differs from
 * numeric order, since 62343 precedes 62151.
 */
using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Â∑˛ŒÒ∆˜¬Á¬Á¬Á¬Á∑˛ŒÒ¿‡–Õ(◊‘∂Ø…˙≥…)<br />
	/// 13126, // AdminRPC0
	/// 62343, // AdminRPC1
	/// 62151, // AdminRPC2
	/// </summary>
	public enum ServerNetworkAdminServiceMsgType : int
	{
		AdminRPC0 = 13126,
		AdminRPC1 = 62343,
		AdminRPC2 = 62151,
	}

}
