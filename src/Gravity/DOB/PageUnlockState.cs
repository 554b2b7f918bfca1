using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Â“≥√Ê∂Øª≠◊¥Ã¨(◊‘∂Ø…˙≥…)<br />
	/// 0, // Lock
	/// 1, // NormalUnlock
	/// 2, // RemoveAdUnlock
	/// 3, // NormalUnlockDone
	/// 4, // RemoveAdUnlockDone
	/// </summary>
	public enum PageUnlockState : int
	{
		/// <summary>
		/// Each unlock path has a pending state and a matching Done state; NormalUnlock 1 pairs
		/// with NormalUnlockDone 3.
		/// </summary>
		Lock = 0,
		NormalUnlock = 1,
		RemoveAdUnlock = 2,
		NormalUnlockDone = 3,
		RemoveAdUnlockDone = 4,
	}

}
