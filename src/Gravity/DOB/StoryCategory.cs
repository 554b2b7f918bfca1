using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// 0, // Left
	/// 1, // Right
	/// </summary>
	public enum StoryCategory : int
	{
		/// <summary>
		/// Left is 0, so an unset default means Left.
		/// </summary>
		Left = 0,
		Right = 1,
	}

}
