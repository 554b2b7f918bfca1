/*
 * Result codes for a rank request: Success is zero, and each nonzero member names one rejected
 * input.
 */
using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âanalyticskeyevent(◊‘∂Ø…˙≥…)<br />
	/// 0, // Success
	/// 1, // InvalidScore
	/// 2, // InvalidRankIndex
	/// 3, // InvalidLevelScore
	/// 4, // InvalidLevelScoreMessage
	/// </summary>
	public enum RankResult : int
	{
		Success = 0,
		InvalidScore = 1,
		InvalidRankIndex = 2,
		InvalidLevelScore = 3,
		InvalidLevelScoreMessage = 4,
	}

}
