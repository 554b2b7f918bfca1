using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“‚≥Ë◊”(◊‘∂Ø…˙≥…)<br />
	/// 0, // None
	/// 1, // Pet_A
	/// 2, // Pet_B
	/// 3, // Pet_C
	/// 4, // Pet_D
	/// 5, // Pet_E
	/// </summary>
	public enum PetEnum : int
	{
		/// <summary>
		/// None is 0, so a default or unset value means no pet selected.
		/// </summary>
		None = 0,
		Pet_A = 1,
		Pet_B = 2,
		Pet_C = 3,
		Pet_D = 4,
		Pet_E = 5,
	}

}
