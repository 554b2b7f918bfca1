/*
 * Small shared helpers: GUID creation, a cryptographic random int, reading and writing properties
 * by dotted path through reflection, method lookup and swapping two values.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using UnityEngine;

namespace Gravity
{
	public static class Utility
	{
		public static Guid GenerateGuid()
		{
			return Guid.NewGuid();
		}

		public static string GenerateGuidString()
		{
			return Guid.NewGuid().ToString();
		}

		public static int GenerateRandomInt32()
		{
			byte[] b = new byte[4];
			// A new provider per call; the four random bytes become any int, negative values and
			// zero included.
			var rng = new RNGCryptoServiceProvider();
			rng.GetBytes(b);
			int key = BitConverter.ToInt32(b, 0);
			return key;
		}

		/// <summary>
		/// Walks a dotted path such as "A.B" by looking up A on the type, then B on A's declared
		/// type; returns null as soon as a segment is missing.
		/// </summary>
		public static PropertyInfo FindProperty(Type type, string propertyName)
		{
			var names = propertyName.Split('.');
			PropertyInfo info = null;
			foreach (var name in names)
			{
				info = type.GetProperty(name);
				if (info == null)
				{
					return null;
				}
				type = info.PropertyType;
			}
			return info;
		}

		/// <summary>
		/// Intermediate nulls do not stop the walk: later segments are still checked against
		/// declared types and null is returned; a missing segment throws ArgumentException.
		/// </summary>
		public static object GetPropertyValue(object obj, string propertyName)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj is null");
			}
			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentNullException("propertyName is null");
			}

			var names = propertyName.Split('.');
			object target = obj;
			Type type = obj.GetType();

			foreach (var name in names)
			{
				var info = type.GetProperty(name);
				if (info == null)
				{
					throw new ArgumentException(string.Format("Failed to find property {0} in {1}", propertyName, obj));
				}
				if (target != null)
				{
					target = info.GetValue(target, null);
				}
				type = info.PropertyType;
			}

			return target;
		}

		public static bool SetPropertyValue(object obj, string propertyName, object value)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj is null");
			}
			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentNullException("propertyName is null");
			}

			var names = propertyName.Split('.');
			Type type = obj.GetType();
			object target = obj;
			// After the loop this holds the object owning the last segment; for "A.B" it is obj.A,
			// on which B is set.
			object parent = null;
			PropertyInfo info = null;

			foreach (var name in names)
			{
				info = type.GetProperty(name);
				if (info == null)
				{
					throw new ArgumentException(string.Format("Failed to find property {0} in {1}",
						propertyName, obj));
				}
				parent = target;
				if (target != null)
				{
					target = info.GetValue(target, null);
				}
				type = info.PropertyType;
			}

			// An intermediate property was null, so there is nothing to set the value on.
			if (parent == null)
			{
				return false;
			}
			info.SetValue(parent, value, null);
			return true;
		}

		/// <summary>
		/// Finds public and non-public instance methods only; static methods are not matched.
		/// </summary>
		public static MethodInfo GetMethod(Type type, string name)
		{
			return type.GetMethod(name,
				BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		}

		public static void Swap<T>(ref T lhs, ref T rhs)
		{
			T tmp = lhs;
			lhs = rhs;
			rhs = tmp;
		}
	}
}
