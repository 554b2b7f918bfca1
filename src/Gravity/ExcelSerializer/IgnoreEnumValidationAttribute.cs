using System;

namespace Gravity.ExcelSerializer
{
	/// <summary>
	/// Skips the check of this enum's cells against its member names on spreadsheet import.
	/// </summary>
	[AttributeUsageAttribute(AttributeTargets.Enum)]
	public class IgnoreEnumValidationAttribute : Attribute
	{
	}
}
