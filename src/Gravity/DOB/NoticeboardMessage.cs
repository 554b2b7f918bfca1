/*
 * Plain payload for a noticeboard entry: an enabled flag, a title, a content type and the content
 * text.
 */
using Lidgren.Network;

namespace Gravity.DOB
{
	public class NoticeboardMessage
	{
		public bool enabled;
		public string title;
		public NoticeboardContentType contentType;
		public string content;
	}

}
