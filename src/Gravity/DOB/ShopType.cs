using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âπ´∏Ê∞Â¡‡±Ì∫Õ∂Øª≠(◊‘∂Ø…˙≥…)<br />
	/// 0, // NormalShop
	/// 1, // QuickPayment
	/// 2, // ConstantPackage
	/// </summary>
	public enum ShopType : int
	{
		/// <summary>
		/// NormalShop is 0, so an unset default means the normal shop.
		/// </summary>
		NormalShop = 0,
		QuickPayment = 1,
		ConstantPackage = 2,
	}

}
