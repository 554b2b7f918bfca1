using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âø™∆Ù“≥√Ê¿‡–Õ(◊‘∂Ø…˙≥…)<br />
	/// 0, // None
	/// 1, // ShopGold
	/// 2, // ShopDiamond
	/// 3, // ShopHeart
	/// 4, // ShopPackage
	/// </summary>
	public enum OpenPageType : int
	{
		/// <summary>
		/// None is 0 and means no page to open; shop values start at 1.
		/// </summary>
		None = 0,
		ShopGold = 1,
		ShopDiamond = 2,
		ShopHeart = 3,
		ShopPackage = 4,
	}

}
