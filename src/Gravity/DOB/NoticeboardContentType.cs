using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Âπ´∏Ê∞Â¡‡±Ì∫Õ∂Øª≠(◊‘∂Ø…˙≥…)<br />
	/// 0, // RichText
	/// 1, // Html
	/// 2, // URL
	/// </summary>
	public enum NoticeboardContentType : int
	{
		/// <summary>
		/// Selects how noticeboard content is interpreted: rich text, HTML markup, or a URL to
		/// load.
		/// </summary>
		RichText = 0,
		Html = 1,
		URL = 2,
	}

}
