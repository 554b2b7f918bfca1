/*
 * Attaches a display name string to a field or property; the attribute only stores the name and
 * exposes it through DisplayName.
 */
using System;

namespace Gravity.ExcelSerializer
{
	[AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field)]
	public class DisplayNameAttribute : Attribute
	{
		private string displayName;

		public DisplayNameAttribute(string displayName)
		{
			this.displayName = displayName;
		}

		public string DisplayName
		{
			get { return this.displayName; }
		}
	}
}
