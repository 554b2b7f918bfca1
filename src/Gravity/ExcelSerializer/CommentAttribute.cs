using System;

namespace Gravity.ExcelSerializer
{
	/// <summary>
	/// A note for the column of a field in the spreadsheet.
	/// </summary>
	[AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field)]
	public class CommentAttribute : Attribute
	{
		private string comment;

		public CommentAttribute(string comment)
		{
			this.comment = comment;
		}

		public string Comment
		{
			get { return this.comment; }
		}
	}
}
