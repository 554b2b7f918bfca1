using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“ÂÕÊº“—°‘Ò◊÷∂Œ∑µªÿΩ·π˚(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // InvalidInstanceID
	/// 2, // InvalidSlot
	/// 3, // InvalidWeapon
	/// 4, // FeatureLocked
	/// 5, // AlreadySelected
	/// </summary>
	public enum SelectionResult : int
	{
		/// <summary>
		/// Success is 0; the codes 1 to 5 name which part of a selection request was rejected.
		/// </summary>
		Success = 0,
		InvalidInstanceID = 1,
		InvalidSlot = 2,
		InvalidWeapon = 3,
		FeatureLocked = 4,
		AlreadySelected = 5,
	}

}
