using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âπ÷ŒÔ¥Ô∑µªÿΩ·π˚(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // NotEnoughGold
	/// 2, // NotEnoughDiamond
	/// 3, // Fail
	/// </summary>
	public enum ReviveResult : int
	{
		/// <summary>
		/// The two currency shortfalls get separate codes; Fail 3 covers every other failure.
		/// </summary>
		Success = 0,
		NotEnoughGold = 1,
		NotEnoughDiamond = 2,
		Fail = 3,
	}

}
