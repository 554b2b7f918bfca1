/*
 * Subscription categories, of which only None, value 0, is declared.
 */
using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âπ´∏Ê∞Â¡‡±Ì∫Õ∂Øª≠(◊‘∂Ø…˙≥…)<br />
	/// 0, // None
	/// </summary>
	public enum SubscriptionCategory : int
	{
		None = 0,
	}

}
