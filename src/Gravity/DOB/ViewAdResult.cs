using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âπ„∏Ê≤•∑≈ΩÈπ˚(◊‘∂Ø…˙≥…)<br />
	/// 0, // Finished
	/// 1, // Skipped
	/// 2, // Failed
	/// 3, // NotReady
	/// 4, // AlreadyMaxViewCount
	/// 5, // AlreadyViewAd
	/// 6, // ViewAdOnce
	/// 7, // NetworkNotReachable
	/// </summary>
	public enum ViewAdResult : int
	{
		/// <summary>
		/// Finished is 0 rather than Success; every other value means the ad was not fully viewed.
		/// </summary>
		Finished = 0,
		Skipped = 1,
		Failed = 2,
		NotReady = 3,
		/// <summary>
		/// AlreadyMaxViewCount, AlreadyViewAd and ViewAdOnce are separate codes for different
		/// repeat-view limits.
		/// </summary>
		AlreadyMaxViewCount = 4,
		AlreadyViewAd = 5,
		ViewAdOnce = 6,
		NetworkNotReachable = 7,
	}

}
