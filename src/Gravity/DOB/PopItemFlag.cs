using System;

using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“ÂÕ∆ÀÕœÒ‘ˆœÚ±Í÷æŒª(◊‘∂Ø…˙≥…)<br />
	/// 0, // None
	/// 1, // ReadStoryA
	/// 2, // ReadStoryF
	/// 4, // UnlockBookB
	/// 8, // StoryILevel3
	/// </summary>
	[Flags]
	public enum PopItemFlag : int
	{
		/// <summary>
		/// Bit flags that combine by OR; ReadStoryA | UnlockBookB is 5. New entries need the next
		/// power of two, 16.
		/// </summary>
		None = 0,
		ReadStoryA = 1,
		ReadStoryF = 2,
		UnlockBookB = 4,
		StoryILevel3 = 8,
	}

}
