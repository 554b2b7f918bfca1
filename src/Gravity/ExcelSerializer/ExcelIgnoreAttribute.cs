using System;

namespace Gravity.ExcelSerializer
{
	/// <summary>
	/// Leaves a property or field out of the spreadsheet.
	/// </summary>
	[AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field)]
	public class ExcelIgnoreAttribute : Attribute
	{
	}
}
