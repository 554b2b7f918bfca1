/*
 * Declares attributes for message classes, fields and properties. Each one only stores its
 * constructor arguments and has no behaviour of its own. The classes marked
 * [MessageCodeGeneration(true, true)] in this document all derive from MarkableObject and raise
 * PropertyChanged from their setters.
 */
using System;

namespace Gravity
{
	[AttributeUsage(AttributeTargets.Class)]
	public class MessageCodeGenerationAttribute : Attribute
	{
		private bool notifyPropertyChangedEnabled;
		private bool markableEnabled;

		/// <summary>
		/// Both flags are optional: with no arguments, NotifyPropertyChangedEnabled is false and
		/// MarkableEnabled is true.
		/// </summary>
		public MessageCodeGenerationAttribute(bool notifyPropertyChangedEnabled = false, bool markableEnabled = true)
		{
			this.notifyPropertyChangedEnabled = notifyPropertyChangedEnabled;
			this.markableEnabled = markableEnabled;
		}

		public bool NotifyPropertyChangedEnabled
		{
			get { return this.notifyPropertyChangedEnabled; }
		}

		public bool MarkableEnabled
		{
			get { return this.markableEnabled; }
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class MessagePropertyTypeAttribute : Attribute
	{
		private Type propertyType;

		/// <summary>
		/// Stores a Type for a field or property, readable through PropertyType.
		/// </summary>
		public MessagePropertyTypeAttribute(Type type)
		{
			this.propertyType = type;
		}

		public Type PropertyType
		{
			get { return this.propertyType; }
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class MessageSerializableAttribute : Attribute
	{
		public MessageSerializableAttribute()
		{
			
		}
	}

	/// <summary>
	/// Allowed on properties only, unlike MessagePropertyTypeAttribute and
	/// MessageSerializableAttribute, which also accept fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class MessageIgnoreAttribute : Attribute
	{
		public MessageIgnoreAttribute()
		{
			
		}
	}
	
	
	[AttributeUsage(AttributeTargets.Property)]
	public class MarkablePropertyAttribute : Attribute
	{
		private string attributeName;
		
		/// <summary>
		/// Stores the given name, readable through AttributeName; this attribute may mark
		/// properties only.
		/// </summary>
		public MarkablePropertyAttribute(string attributeName)
		{
			this.attributeName = attributeName;
		}
		
		public string AttributeName
		{
			get { return this.attributeName; }
		}
	}
}
